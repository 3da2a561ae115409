/*
 * Stacks boxes vertically from top to bottom. Its value is supplied by the caller, and
 * MultiVarFunction returns that value for any input. LHS and RHS give the top and bottom entries.
 * PrePaint measures each child, sizes the box to the widest child and the summed heights with a
 * gap of twice the padding between neighbours, and places the children left-aligned in order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IrrationalNumber;

using static RPNCalculator.StackBox;

namespace RPNCalculator
{
  public class MathVerticalVec : MathValue
  {
    #region Base Class Methods

    public override MathValue Clone(DrawProps draw)
    {
      var newChildren = this.Child.Where(child => child is MathValue).Select(child => (child as MathValue).Clone(draw)).ToArray();
      return new MathVerticalVec(newChildren, Value, draw);
    }

    public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
    {
      var newChildren = this.Child.Where(child => child is MathValue).Select(child => (child as MathValue).CloneReplace(oldValues, newValue, draw)).ToArray();
      return new MathVerticalVec(newChildren, Value, draw);
    }

    public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
    {
      return input => Value;
    }

    public override int Priority
    {
      get
      {
        return PriorityNone;
      }
    }

    public virtual MathValue LHS { get { return (Child.First() as MathValue); } }
    public virtual MathValue RHS { get { return (Child.Last() as MathValue); } }

    #endregion

    public MathVerticalVec(MathBox[] values, Irrational value, DrawProps draw) : base(value, draw)
    {
      // values[0] is read directly, so the array must contain at least one element.
      Child.Add(values[0]);

      for (int i = 1; i < values.GetLength(0); i++)
      {
        Child.Add(values[i]);
      }
    }

    public override void PrePaint(BoxGraphics g)
    {
      if (!Dirty)
      {
        return;
      }

      foreach (MathBox child in this.Child)
      {
        child.PrePaint(g);
      }

      var hei = Child[0].Height;
      var wid = Child[0].Width;
      for (int i = 1; i < Child.Count; i++)
      {
        // Example: two children of heights 10 and 12 with padding 3 give 10 + 12 + 6 = 28.
        hei += Child[i].Height + LocalPadding * 2;
        wid = Math.Max(wid, Child[i].Width);
      }

      LocalUpperLeft = new PointF(0, 0);
      LocalLowerRight = new PointF(wid, hei);
      Dirty = false;

      var temp = new PointF(0, 0); //current left
      foreach (MathBox child in this.Child)
      {
        child.Translate(child.UpperLeft, temp);
        // Each child starts twice the padding below the bottom of the previous one, which matches
        // the gap counted in the height sum.
        temp.Y = child.Bottom + LocalPadding * 2;
      }
    }
  }
}
