/*
 * Builds reciprocal expressions in two visual forms. MathDivInvert draws 1 over its operand as a
 * stacked fraction, and MathPowInvert draws the operand with a superscript -1; both hold the
 * operand's inverted value. Each static Make first asks the operand for a simpler inverse through
 * BetterInvert, then pulls a leading negation outside through BetterUnNegate, and only otherwise
 * wraps the operand. The Action delegates pop one stack item, run Make on its stripped equation
 * and push the new equation with its computed result. Explode and MacroMouseClick work on the
 * operand alone, never on the fixed 1 or -1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using IrrationalNumber;

namespace RPNCalculator
{
    /// <summary>
    /// The operand sits in RHS, beneath a fixed numerator atom 1, so RHS and _rhs always refer to
    /// the denominator.
    /// </summary>
    public sealed class MathDivInvert: MathDouble
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathDivInvert(RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathDivInvert(RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(String[] variableId)
        {
            return (input) => RHS.MultiVarFunction(variableId)(input).Invert();
        }

  		public override int Priority
        {
            get
            {
                return PriorityMultiplyDivide;
            }
  		}

        /// <summary>
        /// The parameter named lhs becomes the base class's right-hand side, and the node's value
        /// is computed once here from the operand's value.
        /// </summary>
        public MathDivInvert(MathValue lhs, DrawProps draw): base(new MathAtom(1, draw), lhs, lhs.Value.Invert(), draw) {}
  		
  		/// <summary>
  		/// The centroid's y lies halfway through the gap below the numerator, which is where Paint
  		/// draws the fraction bar, so nodes aligned on centroids line up with the bar.
  		/// </summary>
  		public override PointF LocalCentroid { get { return new PointF(_lhs.Centroid.X, this._lhs.Bottom + LocalPadding / 2 + _draw.ForePen.Width / 2); } }

  		public override void PrePaint(BoxGraphics g)
        {
            if (!Dirty)
                return;

            // Children are laid out first because their heights and widths feed this node's box.
            _lhs.PrePaint(g);
            _rhs.PrePaint(g);

            float lhsDim = _lhs.Height + LocalPadding / 2;
            float rhsDim = _rhs.Height + LocalPadding / 2;

            // Example: numerator height 10, denominator height 14, LocalPadding 4 and pen width 1
            // give 12 + 16 + 1 = 29.
            float height = lhsDim + rhsDim + _draw.ForePen.Width;
            float width = Box.Max(_lhs.Width, _rhs.Width) + LocalPadding * 2;
            float middle = width / 2;

            LocalUpperLeft = new PointF(0,0);
            LocalLowerRight = new PointF(width, height);

            // The numerator is pinned to the top centre and the denominator to the bottom centre,
            // leaving the pen-width gap between them for the bar.
            _lhs.Translate(_lhs.UpperMiddle, new PointF(middle, 0));
            _rhs.Translate(_rhs.LowerMiddle, new PointF(middle, height));

            Dirty = false;
        }

        public override void Paint(BoxGraphics g)
        {
            PushMatrix(g);
            LocalPaintHighlight(g);
            LocalPaintChildren(g);
            g.DrawLine(_draw.ForePen, LocalCentroidLeft, LocalCentroidRight);
            PopMatrix(g);
        }

        public override MathBoxArray Explode()
        {
            MathBoxArray boxes = new MathBoxArray(this);
            MathBox rhsBox = _rhs.InternalExplode();
            if (rhsBox != null)
            {
                // Elements[0] is the matrix's x scale; scaling by its reciprocal on both axes
                // returns the denominator box to unit size before it is exposed on its own.
                rhsBox.TransformScale(1 / rhsBox.Transform.Elements[0], 1 / rhsBox.Transform.Elements[0]);
                boxes.Add(rhsBox);
            }
            return boxes;
        }

        public static MathValue Make(MathValue lhs)
        {
            // A node that is already a reciprocal returns its operand, so 1/(1/x) collapses to x.
            MathValue better = lhs.BetterInvert();
            if (better != null)
                return better;
            better = lhs.BetterUnNegate();
            // A negated operand yields -(1/x) rather than 1/(-x).
            if (better != null)
                return MathNegation.Make(new MathDivInvert(better, StackBox.EquationDrawProps));
            return new MathDivInvert(lhs, StackBox.EquationDrawProps);
        }

        public override MathValue BetterInvert()
        {
            return RHS;
        }

        public override bool MacroMouseClick(PointF pt)
        {
            // The point is mapped into the operand's local coordinates before the click is
            // forwarded.
            if (RHS.Bounds.Contains(pt))
                if (RHS.MacroMouseClick(RHS.Transform.InvertTransformPoint(pt)))
                    return true;
            return false;
        }

        public static StackBox.StackAction Action = (s) =>
        {
            if (!s.EnsureParameters(1))
                return;

            MathValue equation = MathDivInvert.Make(s.Pop().Equation.StripDisplay());

            MathValue results;
            // Results whose value is an IIrrationalInt64 use the MathResult constructor that also
            // receives the stack; any other value is built from the value alone.
            if (equation.Value is IIrrationalInt64)
                results = new MathResult((IIrrationalInt64)equation.Value, s, StackBox.ResultsDrawProps);
            else
                results = new MathResult(equation.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(equation, results));
        };
    }

    /// <summary>
    /// The base is held in LHS, and a fixed exponent atom -1 is drawn at 0.67 scale.
    /// </summary>
    public sealed class MathPowInvert: MathSuper
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathPowInvert(LHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            MathValue lhs = LHS.CloneReplace(oldValues, newValue, draw);
            // After substitution, a parenthesised base whose inner node binds tighter than a power
            // has its parentheses dropped, unless the first replaced value is a MathVariable.
            if (lhs is MathParen && !(oldValues[0] is MathVariable))
                if (lhs.Child[0] as MathValue != null && ((MathValue)lhs.Child[0]).Priority > PriorityPower)
                    lhs = (MathValue)lhs.Child[0];
            // Any base that binds no tighter than a power is parenthesised, so x+1 inverts as
            // (x+1)^-1.
            if (lhs.Priority <= PriorityPower)
                lhs = new MathParen(lhs, draw);
            return new MathPowInvert(lhs, draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(String[] variableId)
        {
            return (input) => LHS.MultiVarFunction(variableId)(input).Invert();
        }
    
    		public override int Priority
        {
            get
            {
                return PriorityPower;
            }
  		}

        public MathPowInvert(MathValue lhs, DrawProps draw) : base(lhs, new MathAtom(-1, draw), 0.67f, lhs.Value.Invert(), draw) { }

        public override MathBoxArray Explode()
        {
            MathBoxArray boxes = new MathBoxArray(this);
            MathBox lhsBox = _lhs.InternalExplode();
            if (lhsBox != null)
            {
                lhsBox.TransformScale(1 / lhsBox.Transform.Elements[0], 1 / lhsBox.Transform.Elements[0]);
                boxes.Add(lhsBox);
            }
            return boxes;
        }

        public static MathValue Make(MathValue lhs)
        {
            MathValue ret = lhs.BetterInvert();
            if (ret != null)
                return ret;

            ret = lhs.BetterUnNegate();
            if (ret != null)
            {
                // The un-negated base gets the same parenthesis rule before it is inverted and
                // negated again, giving -(x^-1).
                if (ret.Priority <= PriorityPower)
                    ret = new MathParen(ret, StackBox.EquationDrawProps);
                ret = new MathPowInvert(ret, StackBox.EquationDrawProps);
                ret = MathNegation.Make(ret);
                return ret;
            }

            if (lhs.Priority <= PriorityPower)
                lhs = new MathParen(lhs, StackBox.EquationDrawProps);
            ret = new MathPowInvert(lhs, StackBox.EquationDrawProps);
            return ret;
        }

        public override MathValue BetterInvert()
        {
            return LHS;
        }

        public override bool MacroMouseClick(PointF pt)
        {
            if (LHS.Bounds.Contains(pt))
                if (LHS.MacroMouseClick(LHS.Transform.InvertTransformPoint(pt)))
                    return true;
            return false;
        }

       public static StackBox.StackAction Action = (s) =>
        {
            if (!s.EnsureParameters(1))
                return;

            MathValue equation = MathPowInvert.Make(s.Pop().Equation.StripDisplay());
            // Unlike MathDivInvert.Action, the stack-taking MathResult constructor is used for
            // every value.
            MathValue results = new MathResult(equation.Value, s, StackBox.ResultsDrawProps);

            s.Push(new StackItem(equation, results));
        };
    }
}
