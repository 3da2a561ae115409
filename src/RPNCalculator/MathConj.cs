using System;
using System.Collections.Generic;
using System.Drawing;

using IrrationalNumber;

namespace RPNCalculator
{
    /// <summary>The Math conj function</summary>
    public sealed class MathConj : MathFunction1P
    {
        /// <summary>Public constructor Clone</summary>
        public override MathValue Clone(DrawProps draw)
        {
            return new MathConj(LHS.Clone(draw), draw);
        }

        /// <summary>Create a new object where all instances of variables in the dictionary are replaced by their values</summary>
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathConj(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>Evaluate function for multiple variable input</summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return input => LHS.MultiVarFunction(variableId)(input).Conjugate();
        }

        /// <summary>Public constructor</summary>
        public MathConj(MathValue lhs, DrawProps draw)
            : base("conj", lhs, lhs.Value.Conjugate(), draw)
        {
        }

        /// <summary>Stack Action</summary>
        public static StackBox.StackAction Action = (s =>
        {
            // Check for required parameters on stack, recover if not present
            if (!s.EnsureParameters(1))
                return;

            MathValue operand = s.Pop().Equation.StripDisplay();
            // Applying conj to a conj takes the first exploded child instead of nesting a second
            // conj, since conjugating twice gives back the operand.
            if (operand is MathConj)
            {
                MathValue equation = (MathValue)operand.Explode()[0];
                MathValue result = new MathResult(equation.Value, s, StackBox.ResultsDrawProps);

                s.Push(new StackItem(equation, result));
            }
            else
            {
                // The operand is always put in parentheses, so the display reads as a function
                // call.
                MathValue equation = new MathConj(new MathParen(operand, StackBox.EquationDrawProps), StackBox.EquationDrawProps);
                MathValue result = new MathResult(equation.Value, StackBox.ResultsDrawProps);

                s.Push(new StackItem(equation, result));
            }
        });
    }

    /// <summary>The Math real function</summary>
    public sealed class MathReal : MathFunction1P
    {
        /// <summary>Public constructor Clone</summary>
        public override MathValue Clone(DrawProps draw)
        {
            return new MathReal(LHS.Clone(draw), draw);
        }

        /// <summary>Create a new object where all instances of variables in the dictionary are replaced by their values</summary>
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathReal(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>Evaluate function for multiple variable input</summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // The real part of the operand's value for the given inputs.
            return input => LHS.MultiVarFunction(variableId)(input).real;
        }

        /// <summary>Public constructor</summary>
        public MathReal(MathValue lhs, DrawProps draw)
            : base("real", lhs, lhs.Value.real, draw)
        {
        }

        /// <summary>Stack Action</summary>
        public static StackBox.StackAction Action = (s =>
        {
            // Check for required parameters on stack, recover if not present
            if (!s.EnsureParameters(1))
                return;

            MathValue equation = new MathReal(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue result = new MathResult(equation.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(equation, result));
        });
    }

    /// <summary>The Math imag function</summary>
    public sealed class MathImag : MathFunction1P
    {
        /// <summary>Public constructor Clone</summary>
        public override MathValue Clone(DrawProps draw)
        {
            return new MathImag(LHS.Clone(draw), draw);
        }

        /// <summary>Create a new object where all instances of variables in the dictionary are replaced by their values</summary>
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathImag(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>Evaluate function for multiple variable input</summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // The imaginary part of the operand's value for the given inputs.
            return input => LHS.MultiVarFunction(variableId)(input).imaginary;
        }

        /// <summary>Public constructor</summary>
        public MathImag(MathValue lhs, DrawProps draw)
            : base("imag", lhs, lhs.Value.imaginary, draw)
        {
        }

        /// <summary>Stack Action</summary>
        public static StackBox.StackAction Action = (s =>
        {
            // Check for required parameters on stack, recover if not present
            if (!s.EnsureParameters(1))
                return;

            MathValue equation = new MathImag(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue result = new MathResult(equation.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(equation, result));
        });
    }

    /// <summary>The Math mag function</summary>
    public class MathMag : MathValue
    {
        /// <summary>
        /// The operand is drawn between the two magnitude bars.
        /// </summary>
        MathValue _lhs;

        /// <summary>Public constructor Clone</summary>
        public override MathValue Clone(DrawProps draw)
        {
            return new MathMag(_lhs.Clone(draw), draw);
        }

        /// <summary>Create a new object where all instances of variables in the dictionary are replaced by their values</summary>
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathMag(_lhs.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>Evaluate function for multiple variable input</summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return input => _lhs.MultiVarFunction(variableId)(input).Magnitude();
        }

        /// <summary>Math priority constant</summary>
        public override int Priority
        {
            // The bars group their contents like brackets, so the node reports parenthesis
            // priority and other operators do not wrap it again.
            get { return PriorityParentheses; }
        }

        /// <summary>Public constructor</summary>
        public MathMag(MathValue lhs, DrawProps draw)
            : base(lhs.Value.Magnitude(), draw)
        {
            _lhs = lhs;
            // Added as a child so painting and explode include the operand.
            Child.Add(_lhs);
        }

        /// <summary>The local centroid in the middle of the brackets</summary>
        public override PointF LocalCentroid
        {
            // The centroid follows the operand, so the node lines up with its neighbours as the
            // operand would.
            get { return _lhs.Centroid; }
        }

        /// <summary>During this phase call all PrePaint() functions. Never call Paint() functions here!
        ///  1) Call PrePaint() for all child boxes
        ///  2) Calculate your UpperLeft and LowerRight coordinates from the child's coordinates
        ///  3) Calculate your BLOBCentroid from the child's BLOBCentroid
        ///IMPORTANT: Code in here should perform the same way if called multiple times</summary>
        public override void PrePaint(BoxGraphics g)
        {
            // Layout is recomputed only when something changed; repeated calls give the same
            // result.
            if (!Dirty)
                return;

            _lhs.PrePaint(g);

            // The box is the operand plus padding on each side. For example a 20×10 operand with
            // padding 3 gives 26×16.
            float h = _lhs.Height + _lhs.Padding * 2;
            float w = _lhs.Width + _lhs.Padding * 2;

            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = new PointF(w, h);
            Dirty = false;

            // Moves the operand so it sits centred between the bars.
            _lhs.Translate(_lhs.Middle, LocalMiddle);
        }

        /// <summary>During this phase you can call PushMatrix() and PopMatrix() zero or more times 
        /// and call any Paint() functions for your child boxes or draw directly on the BoxGraphics.
        /// IMPORTANT: Do not call any PrePaint() functions here.</summary>
        public override void Paint(BoxGraphics g)
        {
            PushMatrix(g);

            LocalPaintHighlight(g);

            LocalPaintChildren(g);

            // Brackets
            g.DrawLine(_draw.ForePen, LocalLeft, LocalTop, LocalLeft, LocalBottom);
            // Each bar runs the full height of the box, at its left and right edges.
            g.DrawLine(_draw.ForePen, LocalRight, LocalTop, LocalRight, LocalBottom);

            PopMatrix(g);
        }

        /// <summary>Stack Action</summary>
        public static StackBox.StackAction Action = (s =>
        {
            // Check for required parameters on stack, recover if not present
            if (!s.EnsureParameters(1))
                return;

            // No MathParen is added, since the bars already delimit the operand.
            MathValue equation = new MathMag(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps);
            MathValue result = new MathResult(equation.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(equation, result));
        });
    }

    /// <summary>The Math phase function</summary>
    public sealed class MathPhase : MathFunction1P
    {
        /// <summary>Public constructor Clone</summary>
        public override MathValue Clone(DrawProps draw)
        {
            return new MathPhase(LHS.Clone(draw), draw);
        }

        /// <summary>Create a new object where all instances of variables in the dictionary are replaced by their values</summary>
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathPhase(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>Evaluate function for multiple variable input</summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return input => LHS.MultiVarFunction(variableId)(input).Phase();
        }

        /// <summary>Public constructor</summary>
        public MathPhase(MathValue lhs, DrawProps draw)
            : base("phase", lhs, lhs.Value.Phase(), draw)
        {
        }

        /// <summary>Stack Action</summary>
        public static StackBox.StackAction Action = (s =>
        {
            // Check for required parameters on stack, recover if not present
            if (!s.EnsureParameters(1))
                return;

            MathValue equation = new MathPhase(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue result = new MathResult(equation.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(equation, result));
        });
    }

    /// <summary>The Math phaseD function</summary>
    public sealed class MathPhaseD : MathFunctionSub1P
    {
        /// <summary>Public constructor Clone</summary>
        public override MathValue Clone(DrawProps draw)
        {
            return new MathPhaseD(LHS.Clone(draw), draw);
        }

        /// <summary>Create a new object where all instances of variables in the dictionary are replaced by their values</summary>
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathPhaseD(LHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>Evaluate function for multiple variable input</summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            // Dividing by π/180 turns the phase from radians into degrees; for example π/2 gives
            // 90.
            return input => LHS.MultiVarFunction(variableId)(input).Phase() / IrrationalPI.Create(1, 180);
        }

        /// <summary>Public constructor</summary>
        public MathPhaseD(MathValue lhs, DrawProps draw)
            : base("phase", "deg", lhs, lhs.Value.Phase() / IrrationalPI.Create(1, 180), draw)
        {
        }

        /// <summary>Stack Action</summary>
        public static StackBox.StackAction Action = (s =>
        {
            // Check for required parameters on stack, recover if not present
            if (!s.EnsureParameters(1))
                return;

            MathValue equation = new MathPhaseD(new MathParen(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
            MathValue result = new MathResult(equation.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(equation, result));
        });
    }
}
