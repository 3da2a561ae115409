/*
 * Builds a bitwise-nand node from two integer-valued stack entries and shows it as "lhs nand rhs".
 * The constructor computes the value with Nand on the operand values. MultiVarFunction recomputes
 * it for each input so the solver can use the node. It shares the and priority. The action pops
 * the right operand and then the left, adds parentheses by priority, and pushes the node with its
 * integer result.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

using static RPNCalculator.StackBox;

namespace RPNCalculator
{
  public sealed class MathNand : MathTriple
  {
    #region Base Class Methods

    public override MathValue Clone(DrawProps draw)
    {
      return new MathNand(LHS.Clone(draw), RHS.Clone(draw), draw);
    }

    public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
    {
      return new MathNand(LHS.CloneReplace(oldValues, newValue, draw), RHS.CloneReplace(oldValues, newValue, draw), draw);
    }

    public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
    {
      return input => LHS.MultiVarFunction(variableId)(input).Nand(RHS.MultiVarFunction(variableId)(input));
    }


    public override int Priority
    {
      get
      {
        return PriorityAnd;
      }
    }

    #endregion

    public MathNand(MathValue lhs, MathValue rhs, DrawProps draw)
      : base(lhs, new MathStringAtom("nand", draw), rhs, lhs.Value.Nand(rhs.Value), draw)
    {

    }

    public static StackAction Action = new StackAction(s =>
    {
      if (!s.EnsureParameters(2, x => x.Value is IIrrationalInt64)) { return; }

      var rhs = s.Pop().Equation.StripDisplay();
      var lhs = s.Pop(false).Equation.StripDisplay();
      if (lhs.Priority < PriorityAnd)
      {
        lhs = new MathParen(lhs, EquationDrawProps);
      }
      // The right side is wrapped even at equal priority because nand is not associative: a nand
      // (b nand c) differs from (a nand b) nand c.
      if (rhs.Priority <= PriorityAnd)
      {
        rhs = new MathParen(rhs, EquationDrawProps);
      }
      var nand = new MathNand(lhs, rhs, EquationDrawProps);
      var res = new MathResult((IIrrationalInt64)nand.Value, s, ResultsDrawProps);
      s.Push(new StackItem(nand, res));
    });
  }
}
