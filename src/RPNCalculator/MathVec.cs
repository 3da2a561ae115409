/*
 * Lays out a horizontal list of boxes separated by ", " atoms, such as a function's argument list.
 * Its value is supplied by the caller, not computed from its entries, and MultiVarFunction returns
 * that stored value whatever the input. PrePaint measures every child, aligns them on a shared
 * centroid line, and places them left to right with padding between them. LHS and RHS give the
 * first and last child.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IrrationalNumber;

using static RPNCalculator.StackBox;

namespace RPNCalculator
{
  public class MathVec : MathValue
  {
    #region Base Class Methods

    public override MathValue Clone(DrawProps draw)
    {
      var newChildren = this.Child.Where(child => child is MathValue).Select(child => (child as MathValue).Clone(draw)).ToArray();
      return new MathVec(newChildren, Value, draw);
    }

    public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
    {
      var newChildren = this.Child.Where(child => child is MathValue).Select(child => (child as MathValue).CloneReplace(oldValues, newValue, draw)).ToArray();
      return new MathVec(newChildren, Value, draw);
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

    public override bool UsesVariable(string id)
    {
      foreach (var box in Child)
      {
        if (box is MathValue val && val.UsesVariable(id))
        {
          return true;
        }
      }
      return false;
    }

    public override bool UsesVariable(string[] id)
    {
      foreach (var box in Child)
      {
        if (box is MathValue val && val.UsesVariable(id))
        {
          return true;
        }
      }
      return false;
    }

    #endregion

    public MathVec(MathBox[] values, Irrational value, DrawProps draw) : base(value, draw)
    {
      // An empty list gets a single narrow-space atom so there is always a first child; Child[0]
      // and the Max calls in PrePaint depend on this.
      if (values.Length == 0)
      {
        Child.Add(new MathStringAtom("\u2005", draw));
      }
      else
      {
        Child.Add(values[0]);
      }

      // For values a, b, c the children become a, ", ", b, ", ", c.
      for (int i = 1; i < values.GetLength(0); i++)
      {
        Child.Add(new MathStringAtom(", ", draw));
        Child.Add(values[i]);
      }
    }

    public override PointF LocalCentroid
    {
      // The vertical position of the centroid follows the first child.
      get { return new PointF(LocalMiddle.X, Child[0].Centroid.Y); }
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

      // The height is the tallest extent above the centroid plus the tallest extent below it.
      // Example: above-heights of 10 and 6 with below-heights of 4 and 8 give 10 + 8 = 18.
      var above = Child.Max(child => child.HeightTopCentroid);
      var below = Child.Max(child => child.HeightBottomCentroid);
      float maxsz = above + below;
      // Adds each child's width plus padding, then removes the one trailing padding. Example:
      // three children of width 5 with padding 2 give 5+2+5+2+5 = 19.
      float wid = Child.Sum(child => child.Width + LocalPadding) - LocalPadding;

      LocalUpperLeft = new PointF(0, 0);
      LocalLowerRight = new PointF(wid, maxsz);
      Dirty = false;

      {
        // Each child is placed so its left centroid sits at y = above, which lines up every
        // centroid on one height.
        var temp = new PointF(0, above); //current upper left
        foreach (MathBox child in this.Child)
        {
          child.Translate(child.CentroidLeft, temp);
          temp.X = child.Right + LocalPadding;
        }
      }
    }

    public override MathBoxArray Explode()
    {
      var box = new MathBoxArray(this);
      foreach (MathBox value in Child)
      {
        // Children that do not explode to a MathValue are skipped.
        if (!(value.InternalExplode() is MathValue math))
        {
          continue;
        }
        // Scales both axes by the inverse of the transform's first element, which undoes a uniform
        // scale on the exploded item.
        math.TransformScale(1 / math.Transform.Elements[0], 1 / math.Transform.Elements[0]);
        box.Add(math);
      }
      return box;
    }
  }
}
