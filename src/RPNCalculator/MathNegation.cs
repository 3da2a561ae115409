/*
 * Implements the negate key and the unary minus node. While digits are being typed, negation edits
 * the console text: it takes the two's complement at the current bit width in binary and hex
 * modes, and otherwise flips an exponent or leading sign. With an empty console it pops the top
 * item and negates it through Make. Make first asks the operand for a simpler negated form, such
 * as removing a double negation, and only then builds a MathNegation.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    /// <summary>
    /// The minus sign atom is held as the left child and the negated expression as RHS.
    /// </summary>
    public sealed class MathNegation : MathDouble
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathNegation(RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathNegation(RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>
        /// Returns the cached negated Value when the operand uses none of the variables.
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            if (!RHS.UsesVariable(variableId))
                return x => Value;

            return x => -RHS.MultiVarFunction(variableId)(x);
        }

        public override int Priority
        {
            get { return PriorityMultiplyDivide; }
        }

        /// <summary>
        /// The parameter becomes the right child; the sign atom takes the left slot.
        /// </summary>
        public MathNegation(MathValue lhs, DrawProps draw)
            : base(new MathStringAtom("-", draw), lhs, lhs.Value.Negate(), draw)
        {
        }

        /// <summary>
        /// Exposes only the operand, rescaled the same way MathMultiplyConstant.Explode rescales
        /// its child; the minus sign is not included.
        /// </summary>
        public override MathBoxArray Explode()
        {
            MathBoxArray parts = new MathBoxArray(this);
            MathBox rhs = _rhs.InternalExplode();
            if (rhs != null)
            {
                rhs.TransformScale(1.0f / rhs.Transform.Elements[0], 1.0f / rhs.Transform.Elements[0]);
                parts.Add(rhs);
            }
            return parts;
        }

        /// <summary>
        /// Negating −x yields x; a parenthesized operand explodes to its inner node, so the
        /// parentheses disappear as well.
        /// </summary>
        public override MathValue BetterNegate()
        {
            return (MathValue)RHS.InternalExplode();
        }

        public override MathValue BetterUnNegate()
        {
            return this.BetterNegate();
        }

        /// <summary>
        /// Pushes the inversion inside when the operand supports it, so −(1/x) becomes −x through
        /// Make.
        /// </summary>
        public override MathValue BetterInvert()
        {
            MathValue betterRHS = RHS.BetterInvert();
            if (betterRHS != null)
            {
                return Make(betterRHS);
            }
            return base.BetterInvert();
        }

        /// <summary>
        /// Operands binding more loosely than multiplication are wrapped, so negating a + b shows
        /// −(a + b).
        /// </summary>
        public static MathValue Make(MathValue lhs)
        {
            MathValue better = lhs.BetterNegate();
            if (better != null)
                return better;
            if (lhs.Priority < PriorityMultiplyDivide)
                lhs = new MathParen(lhs, StackBox.EquationDrawProps);
            return new MathNegation(lhs, StackBox.EquationDrawProps);
        }

        public static StackBox.StackAction Action = delegate(StackBox s)
        {
            // Non-empty console text means a number is still being typed, so the text is edited
            // instead of the stack.
            if (s.Console.Text.Length > 0)
            {
                if (s.ModeBase == 2)
                {
                    try
                    {
                        // Uses two's complement within the mode's width. In 8-bit binary, 00000011
                        // reads as 3, its negation −3 is cast to byte 253, and the text becomes
                        // 11111101.
                        if (s.ModeBits == 8)
                            s.Console.Text = Convert.ToString((byte)-Convert.ToSByte(s.Console.Text, s.ModeBase), s.ModeBase);
                        if (s.ModeBits == 16)
                            s.Console.Text = Convert.ToString((Int32)(UInt16)(-Convert.ToInt16(s.Console.Text, s.ModeBase)), s.ModeBase);
                        if (s.ModeBits == 32)
                            s.Console.Text = Convert.ToString((Int64)(UInt32)(-Convert.ToInt32(s.Console.Text, s.ModeBase)), s.ModeBase);
                        if (s.ModeBits == 64)
                            s.Console.Text = Convert.ToString(-Convert.ToInt64(s.Console.Text, s.ModeBase), s.ModeBase);
                    }
                    catch (Exception)
                    {
                        // Text that does not parse in this base or width only beeps and leaves the
                        // console unchanged.
                        StackBox.Beep();
                    }
                }
                else
                    if (s.ModeBase == 16)
                    {
                        try
                        {
                            if (s.ModeBits == 8)
                                s.Console.Text = Convert.ToString((byte)-Convert.ToSByte(s.Console.Text, s.ModeBase), s.ModeBase).ToUpper();
                            if (s.ModeBits == 16)
                                s.Console.Text = Convert.ToString((Int32)(UInt16)(-Convert.ToInt16(s.Console.Text, s.ModeBase)), s.ModeBase).ToUpper();
                            if (s.ModeBits == 32)
                                s.Console.Text = Convert.ToString((Int64)(UInt32)(-Convert.ToInt32(s.Console.Text, s.ModeBase)), s.ModeBase).ToUpper();
                            if (s.ModeBits == 64)
                                s.Console.Text = Convert.ToString(-Convert.ToInt64(s.Console.Text, s.ModeBase), s.ModeBase).ToUpper();
                        }
                        catch (Exception)
                        {
                            StackBox.Beep();
                            return;
                        }
                    }
                    else
                    {
                        // When an exponent is present, its sign is toggled and the mantissa is
                        // left alone: 1.5E3 becomes 1.5E-3, 1.5E+3 becomes 1.5E-3, and 1.5E-3
                        // becomes 1.5E3.
                        if (s.Console.Text.Contains("E-"))
                        {
                            s.Console.Text = s.Console.Text.Replace("E-", "E");
                        }
                        else if (s.Console.Text.Contains("E+"))
                        {
                            s.Console.Text = s.Console.Text.Replace("E+", "E-");
                        }
                        else if (s.Console.Text.Contains("E"))
                        {
                            s.Console.Text = s.Console.Text.Replace("E", "E-");
                        }
                        else if (s.Console.Text.StartsWith("-"))
                            s.Console.Text = s.Console.Text.TrimStart('-');
                        else
                            s.Console.Text = "-" + s.Console.Text;
                    }
            }
            else
            {
                // Needs one stack item, which is negated and pushed back with a freshly computed
                // result.
                if (!s.EnsureParameters(1))
                    return;
                MathValue value = MathNegation.Make(s.Pop().Equation.StripDisplay());
                MathValue results = new MathResult(value.Value, s, StackBox.ResultsDrawProps);
                s.Push(new StackItem(value, results));
            }
        };
    }
}
