/*
 * Marks a value with a degree sign without changing it: the node pairs its operand with a "°"
 * string atom, reports the operand's value as its own, and MultiVarFunction returns the operand's
 * result unchanged. Create adds the mark only to MathAtom operands, which is what lets the degree
 * trig constructors drop their "deg" label. When exploded, only the operand's box is emitted.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathDegreesSymbol : MathDouble
    {
        #region Overrides

        public override MathValue Clone(DrawProps draw)
        {
            return new MathDegreesSymbol(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathDegreesSymbol(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return input => LHS.MultiVarFunction(variableId)(input);
        }

        #endregion

        public MathDegreesSymbol(MathValue lhs, DrawProps draw) :
            base(lhs, new MathStringAtom("°", draw), lhs.Value, draw)
        {
        }

        /// <summary>
        /// The priority of the degrees symbol.
        /// </summary>
        public override int Priority
        {
            get { return PriorityConstant; }
        }

        /// <summary>
        /// Any non-atom, such as a compound expression, is returned as is, so the caller gets
        /// either a marked atom or the original value.
        /// </summary>
        public static MathValue Create(MathValue lhs, DrawProps draw)
        {
            if (lhs is MathAtom)
            {
                return new MathDegreesSymbol((MathAtom)lhs, draw);
            }
            else
                return lhs;
        }

        public override MathBoxArray Explode()
        {
            MathBoxArray list = new MathBoxArray(this);

            MathBox item = _lhs.InternalExplode();
            if (item != null)
            {
                // Passes 1 / Elements[0] for both axes; if Elements[0] is 2, both factors are 0.5.
                item.TransformScale(1 / item.Transform.Elements[0], 1 / item.Transform.Elements[0]);
                list.Add(item);
            }

            return list;
        }

        public override MathBox InternalExplode()
        {
            return _lhs.InternalExplode();
        }
    }
}
