using IrrationalNumber;

namespace RPNCalculator
{
  /// <summary>One-argument function "name(arg)": Child[0] is the name, Child[1] the argument.</summary>
  public abstract class MathFunction1P : MathDouble
  {
    public override int Priority
    {
      get
      {
        return PriorityFunction;
      }
    }

    /// <summary>
    /// The argument is the second child, after the name. Returning base.RHS lets subclasses read it
    /// as LHS.
    /// </summary>
    public override MathValue LHS { get { return base.RHS; } }

    public MathFunction1P(string name, MathValue lhs, Irrational value, DrawProps draw)
      : base(new MathStringAtom(name, draw), lhs, value, draw) { }
    public MathFunction1P(MathStringAtom name, MathValue lhs, Irrational value, DrawProps draw)
      : base(name, lhs, value, draw) { }

    /// <summary>The argument only: a name (a MathConstant with a subscript) is not a part to push or serialize.</summary>
    public override MathBoxArray Explode()
    {
      MathBoxArray parts = new MathBoxArray(this);
      MathBox arg = _rhs.InternalExplode();
      if (arg != null)
      {
        // The argument is drawn scaled inside the function box. This restores it to its normal
        // size before it is added as a part.
        arg.TransformScale(1f / arg.Transform.Elements[0], 1f / arg.Transform.Elements[0]);
        parts.Add(arg);
      }
      return parts;
    }
  }
}
