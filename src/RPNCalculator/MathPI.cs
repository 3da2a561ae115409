/*
 * Defines π and e as constant nodes with no operands. Each keeps its Irrational value from
 * construction, returns it unchanged from MultiVarFunction and ignores the replacement list in
 * CloneReplace. Serialize writes only the element name, since the type alone fixes the value. Each
 * Action builds the constant and runs the stack action that ActionMaker returns for it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathPI : MathConstant
    {
        public override MathValue Clone(DrawProps draw) { return new MathPI(draw); }
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) { return Clone(draw); }
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return delegate (Irrational[] input) { return Value; };
        }

        /// <summary>
        /// The three null arguments and the IrrationalPI value go to the MathConstant base, so the
        /// value stays in IrrationalPI form rather than as a double.
        /// </summary>
        public MathPI(DrawProps draw) : base("π", null, null, null, IrrationalPI.Create(1, 1), draw) { }
        public override void Serialize(XmlWriter x)
        {
            x.WriteStartElement(this.GetType().FullName);
            x.WriteEndElement();
        }

        public static StackBox.StackAction Action = delegate (StackBox s) {
            MathConstant newEquation = new MathPI(StackBox.EquationDrawProps);
            newEquation.ActionMaker()(s);
        };
    }

    public sealed class MathE : MathConstant
    {
        public override MathValue Clone(DrawProps draw) { return new MathE(draw); }
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw) { return Clone(draw); }
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return delegate (Irrational[] input) { return Value; };
        }

        public MathE(DrawProps draw) : base("e", null, null, null, IrrationalExp.Create(1, 1, 1, 1), draw) { }
        public override void Serialize(XmlWriter x)
        {
            x.WriteStartElement(this.GetType().FullName);
            x.WriteEndElement();
        }

        public static StackBox.StackAction Action = delegate (StackBox s) {
            MathConstant newEquation = new MathE(StackBox.EquationDrawProps);
            newEquation.ActionMaker()(s);
        };
    }
}
