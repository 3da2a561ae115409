/*
 * Base class for two-argument functions drawn as a name followed by "(lhs, rhs)". The two
 * arguments are placed in a pair inside a paren, and that paren becomes the base class's right
 * side. LHS and RHS are overridden to reach through the paren and pair, so subclasses see the two
 * arguments rather than the name and the bracket. The Super, Sub and SuperSub variants only
 * replace the plain name atom with a constant that carries a superscript, a subscript or both.
 */
using IrrationalNumber;

namespace RPNCalculator
{
  public abstract class MathFunction2P : MathDouble
  {
    public override int Priority
    {
      get
      {
        return PriorityFunction;
      }
    }

    /// <summary>
    /// This relies on the paren's first child being the MathPair built in the constructor; base.RHS
    /// is the paren itself.
    /// </summary>
    public override MathValue LHS { get { return ((MathPair)base.RHS.Child[0]).LHS; } }
    public override MathValue RHS { get { return ((MathPair)base.RHS.Child[0]).RHS; } }

    public MathFunction2P(string name, MathValue lhs, MathValue rhs, Irrational value, DrawProps draw)
      : base(new MathStringAtom(name, draw),
        new MathParen(new MathPair(lhs, rhs, value, draw), draw), value, draw) { }
    public MathFunction2P(MathStringAtom name, MathValue lhs, MathValue rhs, Irrational value, DrawProps draw)
      : base(name, new MathParen(new MathPair(lhs, rhs, value, draw), draw), value, draw) { }

    public override MathBoxArray Explode()
    {
      // Explodes the paren to reach the pair, then explodes the pair, so the result contains the
      // arguments rather than the bracket.
      return _rhs.Explode()[0].Explode();
    }
  }

  #region MathFunctionSuper2P

  public abstract class MathFunctionSuper2P : MathFunction2P
  {
    public MathFunctionSuper2P(string name, string super, MathValue lhs, MathValue rhs, Irrational value, DrawProps draw)
      : base(new MathConstant(name, super, "", "", Irrational.Zero, draw),
        lhs, rhs, value, draw) { }
  }
  #endregion

  #region MathFunctionSub2P

  public abstract class MathFunctionSub2P : MathFunction2P
  {
    public MathFunctionSub2P(string name, string sub, MathValue lhs, MathValue rhs, Irrational value, DrawProps draw)
      : base(new MathConstant(name, "", sub, "", Irrational.Zero, draw),
        lhs, rhs, value, draw) { }
  }
  #endregion

  #region MathFunctionSuperSub2P

  public abstract class MathFunctionSuperSub2P : MathFunction2P
  {
    public MathFunctionSuperSub2P(string name, string super, string sub, MathValue lhs, MathValue rhs, Irrational value, DrawProps draw)
      : base(new MathConstant(name, super, sub, "", Irrational.Zero, draw),
        lhs, rhs, value, draw) { }
  }
  #endregion
}
