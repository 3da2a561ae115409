/*
 * Represents the n-th prime, drawn as a "p" with the argument as subscript. The argument itself is
 * kept in _value and returned for both LHS and RHS. The displayed subscript is the argument when
 * it is an atom or variable; otherwise it is a string atom made from its text. compute_prime reads
 * the answer from Irrational.primes by a one-based index. The Action checks that the index is in
 * range before popping.
 */
namespace RPNCalculator
{
    using IrrationalNumber;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class MathPrime : MathSub
    {
        /// <summary>
        /// The original argument, used for cloning, evaluation and explosion regardless of how the
        /// subscript is drawn.
        /// </summary>
        MathValue _value;

        public override MathValue Clone(DrawProps draw)
        {
            return new MathPrime(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathPrime(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            Func<Irrational[], Irrational> ret = (Irrational[] input) =>
            {
                return compute_prime(LHS.MultiVarFunction(variableId)(input));
            };

            return ret;
        }

        public override MathValue LHS => _value;
        public override MathValue RHS => _value;

        public MathPrime(MathValue lhs, DrawProps draw)
            : base(new MathStringAtom("p", draw),
                   (lhs as MathAtom) ?? (lhs as MathVariable) ?? new MathStringAtom(lhs.ToString(), draw),
                   0.5f, compute_prime(lhs.Value), draw)
        {
            _value = lhs;
        }

        public override MathBoxArray Explode()
        {
            MathBoxArray ret = new MathBoxArray(this);


            MathBox box = _value.InternalExplode();
            if (box != null)
            {
                // Undoes the horizontal scale of the argument's transform on both axes so the
                // exploded argument appears at unscaled size.
                box.TransformScale(1 / box.Transform.Elements[0], 1 / box.Transform.Elements[0]);

                ret.Add(box);
            }
            return ret;
        }

        public static IrrationalNumber.Irrational compute_prime(IrrationalNumber.Irrational value)
        {
            if (!(value is IrrationalInteger))
            {
                return Irrational.NaN;
            }

            long integer = (value as IrrationalInteger).integer;

            // Zero and negative indices have no prime and give NaN.
            if (integer < 1)
            {
                return Irrational.NaN;
            }

            // An index beyond the table's length gives NaN instead of reading out of range.
            if (integer > Irrational.primes.Count())
            {
                return Irrational.NaN;
            }

            // The index is one-based, so n = 1 reads the table's first entry.
            return IrrationalInteger.Create(Irrational.primes[integer - 1]);
        }

        public override int Priority => PriorityConstant;

        public static StackBox.StackAction Action = stack =>
        {
            // Accepts only integer values from 1 to the table's length, the same range
            // compute_prime can answer.
            if (!stack.EnsureParameters((MathValue x) => x.Value is IrrationalInteger && x.Value.approximate >= 1 && x.Value.approximate <= Irrational.primes.Count()))
            {
                return;
            }

            MathValue lhs = new MathPrime(stack.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps);
            MathValue rhs = new MathResult(lhs.Value, StackBox.ResultsDrawProps);

            stack.Push(new StackItem(lhs, rhs));
        };
    }
}
