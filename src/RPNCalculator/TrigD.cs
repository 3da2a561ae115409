/*
 * Defines expression nodes for tangent, cotangent and their inverses in degree and radian form,
 * plus hyperbolic tangent and its inverse. Each node computes its Irrational value eagerly in the
 * constructor. Each follows one pattern: Clone and CloneReplace rebuild the same node type around
 * a copied child. MultiVarFunction composes the child's evaluator with the matching Irrational
 * operation. A static Action pops one stack item, wraps its stripped equation in MathParen, and
 * pushes the new equation paired with a MathResult of its value. The radian tangent and cotangent
 * actions hand angles in DMS form to the degree actions instead.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
  #region ====Math Function Implementations====

  /// <summary>
  /// Inverse tangent giving degrees; the base receives the function name together with the "-1" and
  /// "deg" marks.
  /// </summary>
  public sealed class MathATanD : MathFunctionSuperSub1P
  {
    public override MathValue Clone(DrawProps draw)
    {
      return new MathATanD(LHS.Clone(draw), draw);
    }

    public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
    {
      return new MathATanD(LHS.CloneReplace(oldValues, newValue, draw), draw);
    }

    public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
    {
      // The child's evaluator is requested inside the lambda, so each call of the returned
      // function walks the child tree again before applying Atan_d.
      return (input) => LHS.MultiVarFunction(variableId)(input).Atan_d();
    }

    /// <summary>
    /// The value is taken from lhs.Value once, at construction, so the node keeps that value
    /// afterwards.
    /// </summary>
    public MathATanD(MathValue lhs, DrawProps draw) : base("tan", "-1", "deg", lhs, lhs.Value.Atan_d(), draw)
    {
    }

    public static StackBox.StackAction Action = (s) => {
      // When EnsureParameters reports fewer than one operand, the action returns before popping
      // anything.
      if (!s.EnsureParameters(1))
        return;
      // The popped equation is stripped of display state and parenthesised; the value computed
      // here is reused for the MathResult shown as the answer.
      MathValue mv = new MathATanD(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
      MathValue res = new MathResult(mv.Value, StackBox.ResultsDrawProps);
      s.Push(new StackItem(mv, res));
    };
  }

  public sealed class MathTanR : MathFunction1P
  {
    public override MathValue Clone(DrawProps draw)
    {
      return new MathTanR(LHS.Clone(draw), draw);
    }

    public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
    {
      return new MathTanR(LHS.CloneReplace(oldValues, newValue, draw), draw);
    }

    public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
    {
      return (input) => LHS.MultiVarFunction(variableId)(input).Tan();
    }

    public MathTanR(MathValue lhs, DrawProps draw) : base("tan", lhs, lhs.Value.Tan(), draw)
    {
    }

    public static StackBox.StackAction Action = (s) => {
      if (!s.EnsureParameters(1))
        return;
      // Peek leaves the item in place, so a DMS angle reaches MathTanD.Action on an unchanged
      // stack and is treated as degrees rather than radians.
      if (s.Peek.Equation is MathDMS)
      {
        MathTanD.Action(s);
        return;
      }
      MathValue mv = new MathTanR(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
      MathValue res = new MathResult(mv.Value, StackBox.ResultsDrawProps);
      s.Push(new StackItem(mv, res));
    };
  }

  /// <summary>
  /// Radian inverse tangent; unlike the degree form, its base gets only the "-1" mark.
  /// </summary>
  public sealed class MathATanR : MathFunctionSuper1P
  {
    public override MathValue Clone(DrawProps draw)
    {
      return new MathATanR(LHS.Clone(draw), draw);
    }

    public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
    {
      return new MathATanR(LHS.CloneReplace(oldValues, newValue, draw), draw);
    }

    public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
    {
      return (input) => LHS.MultiVarFunction(variableId)(input).Atan();
    }

    public MathATanR(MathValue lhs, DrawProps draw) : base("tan", "-1", lhs, lhs.Value.Atan(), draw)
    {
    }

    public static StackBox.StackAction Action = (s) => {
      if (!s.EnsureParameters(1))
        return;
      MathValue mv = new MathATanR(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
      MathValue res = new MathResult(mv.Value, StackBox.ResultsDrawProps);
      s.Push(new StackItem(mv, res));
    };
  }

  public sealed class MathCotD : MathFunctionSub1P
  {
    public override MathValue Clone(DrawProps draw)
    {
      return new MathCotD(LHS.Clone(draw), draw);
    }

    public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
    {
      return new MathCotD(LHS.CloneReplace(oldValues, newValue, draw), draw);
    }

    public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
    {
      // Cotangent is taken as the reciprocal of the tangent. For 45, Tan_d gives 1 and Invert
      // gives 1.
      return (input) => LHS.MultiVarFunction(variableId)(input).Tan_d().Invert();
    }

    /// <summary>
    /// The "deg" mark is dropped when the parenthesised argument is already a degree symbol or DMS
    /// node, so the unit is not shown twice.
    /// </summary>
    public MathCotD(MathValue lhs, DrawProps draw) : base("cot", ((lhs is MathParen) && (lhs.Child[0] is MathDegreesSymbol || lhs.Child[0] is MathDMS)) ? "" : "deg", lhs, lhs.Value.Tan_d().Invert(), draw)
    {
    }

    public static StackBox.StackAction Action = (s) => {
      if (!s.EnsureParameters(1))
        return;
      // Unlike the other actions here, the argument is passed through MathDegreesSymbol.Create
      // before wrapping, so it can carry the degree mark that the constructor check looks for.
      MathValue mv = new MathCotD(new MathParen(MathDegreesSymbol.Create(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
      MathValue res = new MathResult(mv.Value, StackBox.ResultsDrawProps);
      s.Push(new StackItem(mv, res));
    };
  }

  public sealed class MathACotD : MathFunctionSuperSub1P
  {
    public override MathValue Clone(DrawProps draw)
    {
      return new MathACotD(LHS.Clone(draw), draw);
    }

    public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
    {
      return new MathACotD(LHS.CloneReplace(oldValues, newValue, draw), draw);
    }

    public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
    {
      // Inverse cotangent is the arctangent of the reciprocal: input 2 becomes 0.5, and Atan_d
      // gives about 26.565 degrees.
      return (input) => LHS.MultiVarFunction(variableId)(input).Invert().Atan_d();
    }

    public MathACotD(MathValue lhs, DrawProps draw) : base("cot", "-1", "deg", lhs, lhs.Value.Invert().Atan_d(), draw)
    {
    }

    public static StackBox.StackAction Action = (s) => {
      if (!s.EnsureParameters(1))
        return;
      MathValue mv = new MathACotD(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
      MathValue res = new MathResult(mv.Value, StackBox.ResultsDrawProps);
      s.Push(new StackItem(mv, res));
    };
  }

  public sealed class MathCotR : MathFunction1P
  {
    public override MathValue Clone(DrawProps draw)
    {
      return new MathCotR(LHS.Clone(draw), draw);
    }

    public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
    {
      return new MathCotR(LHS.CloneReplace(oldValues, newValue, draw), draw);
    }

    public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
    {
      return (input) => LHS.MultiVarFunction(variableId)(input).Tan().Invert();
    }

    public MathCotR(MathValue lhs, DrawProps draw) : base("cot", lhs, lhs.Value.Tan().Invert(), draw)
    {
    }

    public static StackBox.StackAction Action = (s) => {
      if (!s.EnsureParameters(1))
        return;

      // Same DMS redirect as the radian tangent: such an angle goes to MathCotD.Action with the
      // stack left as it was.
      if(s.Peek.Equation is MathDMS)
      {
        MathCotD.Action(s);
        return;
      }
      MathValue mv = new MathCotR(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
      MathValue res = new MathResult(mv.Value, StackBox.ResultsDrawProps);
      s.Push(new StackItem(mv, res));
    };
  }

  /// <summary>
  /// Radian inverse cotangent, carrying only the "-1" mark like the radian inverse tangent.
  /// </summary>
  public sealed class MathACotR : MathFunctionSuper1P
  {
    public override MathValue Clone(DrawProps draw)
    {
      return new MathACotR(LHS.Clone(draw), draw);
    }

    public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
    {
      return new MathACotR(LHS.CloneReplace(oldValues, newValue, draw), draw);
    }

    public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
    {
      // For input 1, Invert gives 1 and Atan gives about 0.7854 radians, a quarter of pi.
      return (input) => LHS.MultiVarFunction(variableId)(input).Invert().Atan();
    }

    public MathACotR(MathValue lhs, DrawProps draw) : base("cot", "-1", lhs, lhs.Value.Invert().Atan(), draw)
    {
    }

    public static StackBox.StackAction Action = (s) => {
      if (!s.EnsureParameters(1))
        return;
      MathValue mv = new MathACotR(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
      MathValue res = new MathResult(mv.Value, StackBox.ResultsDrawProps);
      s.Push(new StackItem(mv, res));
    };
  }

  /// <summary>
  /// Hyperbolic tangent node, shown with its plain function name and no marks.
  /// </summary>
  public sealed class MathTanh : MathFunction1P
  {
    public override MathValue Clone(DrawProps draw)
    {
      return new MathTanh(LHS.Clone(draw), draw);
    }

    public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
    {
      return new MathTanh(LHS.CloneReplace(oldValues, newValue, draw), draw);
    }

    public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
    {
      // There is no degree or radian variant and no DMS redirect; the value comes straight from
      // Irrational.Tanh.
      return (input) => LHS.MultiVarFunction(variableId)(input).Tanh();
    }

    public MathTanh(MathValue lhs, DrawProps draw) : base("tanh", lhs, lhs.Value.Tanh(), draw)
    {
    }

    public static StackBox.StackAction Action = (s) => {
      if (!s.EnsureParameters(1))
        return;
      MathValue mv = new MathTanh(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
      MathValue res = new MathResult(mv.Value, StackBox.ResultsDrawProps);
      s.Push(new StackItem(mv, res));
    };
  }

  /// <summary>
  /// Inverse hyperbolic tangent, marked with "-1" like the other inverses.
  /// </summary>
  public sealed class MathATanh : MathFunctionSuper1P
  {
    public override MathValue Clone(DrawProps draw)
    {
      return new MathATanh(LHS.Clone(draw), draw);
    }

    public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
    {
      return new MathATanh(LHS.CloneReplace(oldValues, newValue, draw), draw);
    }

    public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
    {
      return (input) => LHS.MultiVarFunction(variableId)(input).Atanh();
    }

    public MathATanh(MathValue lhs, DrawProps draw) : base("tanh", "-1", lhs, lhs.Value.Atanh(), draw)
    {
    }

    public static StackBox.StackAction Action = (s) => {
      if (!s.EnsureParameters(1))
        return;
      // The same pop, wrap and push sequence as the other actions: the equation node and its
      // result are paired in one StackItem.
      MathValue mv = new MathATanh(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
      MathValue res = new MathResult(mv.Value, StackBox.ResultsDrawProps);
      s.Push(new StackItem(mv, res));
    };
  }

  #endregion
}
