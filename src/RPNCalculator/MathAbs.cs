using System;
using System.Collections.Generic;
using System.Drawing;

using IrrationalNumber;

namespace RPNCalculator
{
    /// <summary>The Math abs function</summary>
    public class MathAbs : MathValue
    {
        MathValue _lhs;

        /// <summary>Public constructor Clone</summary>
        public override MathValue Clone(DrawProps draw)
        {
            return new MathAbs(_lhs.Clone(draw), draw);
        }

        /// <summary>Create a new object where all instances of variables in the dictionary are replaced by their values</summary>
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathAbs(_lhs.CloneReplace(oldValues, newValue, draw), draw);
        }

        /// <summary>Evaluate function for multiple variable input</summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return input => _lhs.MultiVarFunction(variableId)(input).Abs();
        }

        /// <summary>Math priority constant</summary>
        public override int Priority
        {
            // The bars already group the operand, so this node reports the same priority as
            // parentheses.
            get { return PriorityParentheses; }
        }

        /// <summary>Public constructor</summary>
        public MathAbs(MathValue lhs, DrawProps draw)
            : base(lhs.Value.Abs(), draw)
        {
            _lhs = lhs;
            // Added as a child so LocalPaintChildren draws it.
            Child.Add(_lhs);
        }

        /// <summary>The local centroid in the middle of the brackets</summary>
        public override PointF LocalCentroid
        {
            get { return _lhs.Centroid; }
        }

        /// <summary>During this phase call all PrePaint() functions. Never call Paint() functions here!
        ///  1) Call PrePaint() for all child boxes
        ///  2) Calculate your UpperLeft and LowerRight coordinates from the child's coordinates
        ///  3) Calculate your BLOBCentroid from the child's BLOBCentroid
        ///IMPORTANT: Code in here should perform the same way if called multiple times</summary>
        public override void PrePaint(BoxGraphics g)
        {
            if (!Dirty)
                return;

            _lhs.PrePaint(g);

            // The box is the operand plus its padding on every side.
            float h = _lhs.Height +_lhs.Padding * 2;
            float w = _lhs.Width + _lhs.Padding * 2;

            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = new PointF(w, h);
            Dirty = false;

            // Runs after the bounds are set, because LocalMiddle depends on LocalLowerRight.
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
            // The bars sit at the box edges and span its full height.
            g.DrawLine(_draw.ForePen, LocalRight, LocalTop, LocalRight, LocalBottom);

            PopMatrix(g);
        }

        /// <summary>Stack Action</summary>
        public static StackBox.StackAction Action = (s =>
        {
            // Check for required parameters on stack, recover if not present
            if (!s.EnsureParameters(1))
                return;

            // A missing operand was already handled by EnsureParameters, which returns early.
            MathValue equation = new MathAbs(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps);
            MathValue result = new MathResult(equation.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(equation, result));
        });
    }
}
