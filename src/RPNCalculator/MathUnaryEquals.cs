/*
 * Builds the node shown as "=" followed by an expression; its value, variable function and
 * selection all come from that expression alone. It ignores any variables and any replacement,
 * always acting as a constant equal to the operand's Value. Clicks are tested only against the
 * second child's bounds, and setting Selected marks only the operand.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using IrrationalNumber;

namespace RPNCalculator
{
    //EQUATION NODE CLASSES
    public sealed class MathUnaryEquals : MathDouble
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathUnaryEquals(RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            // Replacement is ignored, so the copy is a plain clone even when the replaced value
            // occurs inside the operand.
            return this.Clone(draw);
        }

        public MathUnaryEquals(MathValue rhs, DrawProps draw)
            : base(new MathStringAtom("=", draw), rhs, rhs.Value, draw)
        {
        }

        public override int Priority
        {
            get { return PriorityNone; }
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return x => Value;
        }

        public override bool MouseClick(PointF pt, float tolerance)
        {
            // Widens the second child's bounds by the tolerance on each side before testing the
            // point.
            if (pt.X - tolerance <= Child[1].Right && pt.X + tolerance >= Child[1].Left
                && pt.Y - tolerance <= Child[1].Bottom && pt.Y + tolerance >= Child[1].Top)
            {
                // Converts the point into the child's local coordinates through the inverse of its
                // transform before delegating.
                if (Child[1].MouseClick(Child[1].Transform.InvertTransformPoint(pt), tolerance))
                    return true;
            }
            return false;
        }

        public override bool Selected
        {
            get { return base.Selected; }
            // Forwards the selection to the operand only, while the getter still reports
            // base.Selected.
            set { _rhs.Selected = value; }
        }
    }
}
