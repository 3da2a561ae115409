/*
 * Wraps a single expression in drawn parentheses; the stack actions insert it when an operand
 * binds more loosely than its operator. The value and variable function pass straight through from
 * the wrapped node. PrePaint sizes the box with an indent proportional to the child's height and
 * centres the child. Paint then draws two arcs in that margin, and exploding the node returns the
 * child's exploded form, so the parentheses vanish.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using IrrationalNumber;

namespace RPNCalculator
{
    public class MathParen : MathValue
    {
        MathBox _lhs;

        public override MathValue Clone(DrawProps draw)
        {
            return new MathParen(((MathValue)_lhs).Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathParen(((MathValue)_lhs).CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return x => ((MathValue)_lhs).MultiVarFunction(variableId)(x);
        }

        public override int Priority
        {
            get { return PriorityParentheses; }
        }

        public MathParen(MathValue lhs, DrawProps draw)
            : base(lhs.Value, draw)
        {
            _lhs = lhs;
            Child.Add(_lhs);
        }

        public override PointF LocalCentroid
        {
            get { return _lhs.Centroid; }
        }

        public override void PrePaint(BoxGraphics g)
        {
            if (!this.Dirty)
                return;

            _lhs.PrePaint(g);

            // An indent of 15% of the child's height goes on every side; a child 20 tall gives a
            // box 26 tall and 6 wider.
            float indent = _lhs.Height * 0.15f;
            float height = _lhs.Height + indent * 2;
            float width = _lhs.Width + indent * 2;

            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = new PointF(width, height);

            this.Dirty = false;

            _lhs.Translate(_lhs.Middle, this.LocalMiddle);
        }

        public override void Paint(BoxGraphics g)
        {
            // If LocalWidth is the width set in PrePaint, the extra width is 0.3 times the child
            // height, so each arc box is 0.75 times that height wide (15 for a child 20 tall).
            float indentX = (LocalWidth - _lhs.Width) * 2.5f;
            float x1 = 0f;
            float x2 = LocalWidth - indentX;
            float height = LocalHeight * 1.1f;
            float y = LocalMiddle.Y - height / 2;

            // The arcs stop 25° short of vertical at each end: the left arc runs from 115° through
            // 130°, and the right arc from 65° through −130°.
            int sweep = 25;
            int leftSweepStart = 90 + sweep;
            int leftSweepMove = 180 - sweep * 2;
            int rightSweepStart = 90 - sweep;
            int rightSweepMove = -180 + sweep * 2;

            this.PushMatrix(g);
            LocalPaintHighlight(g);
            this.LocalPaintChildren(g);
            g.DrawArc(_draw.ForePen, x1, y, indentX, height, leftSweepStart, leftSweepMove);
            g.DrawArc(_draw.ForePen, x2, y, indentX, height, rightSweepStart, rightSweepMove);
            this.PopMatrix(g);
        }

        /// <summary>
        /// Returns the child's exploded form, which is how BetterNegate implementations drop
        /// parentheses.
        /// </summary>
        public override MathBox InternalExplode()
        {
            return _lhs.InternalExplode();
        }
    }
}
