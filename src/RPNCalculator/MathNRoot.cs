/*
 * Represents an n-th root, with the degree in LHS and the radicand in RHS, valued as the radicand
 * raised to the inverse of the degree; MathCubeRoot fixes the degree at 3. PrePaint lays out the
 * radical sign and a scaled-down degree display, and Paint recomputes the same measurements to
 * draw three strokes, so the two must stay in step. CloneReplace keeps the root form only while
 * the degree stays an integer or a constant, and otherwise rewrites the root as a power with an
 * inverted exponent. The stack Action builds a root directly for integer or variable degrees and
 * otherwise chains the reciprocal and power actions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using IrrationalNumber;

namespace RPNCalculator
{
    public class MathNRoot: MathDouble
    {
        public override MathValue Clone(DrawProps draw)
        {
            return new MathNRoot(LHS.Clone(draw), RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            MathValue xLHS = LHS.CloneReplace(oldValues, newValue, draw);

            // If lhs is a constant it needs to be not inverted
            if (xLHS.Value is IrrationalInteger || xLHS is MathConstant)
                return new MathNRoot(xLHS, RHS.CloneReplace(oldValues, newValue, draw), draw);

            // A degree n that is not an integer turns the root into a power with exponent 1/n,
            // built through MathDivInvert.Make so its reciprocal and negation simplifications
            // apply; these wrappers use the equation draw props rather than the draw argument.
            xLHS = MathDivInvert.Make(xLHS);
            MathValue xRHS = RHS.CloneReplace(oldValues, newValue, draw);
            // A radicand that binds no tighter than a root is parenthesised so it stays whole
            // inside the power.
            if (xRHS.Priority <= (int) Priorities.Root)
                xRHS = new MathParen(xRHS, StackBox.EquationDrawProps);
       	    // If the equation is something like a^-b we MUST get rid of the attached negaive signs
            else if (xRHS is MathAtom && xRHS.Value < Irrational.Zero)
                xRHS = new MathParen(xRHS, StackBox.EquationDrawProps);

            return new MathPower(xRHS, xLHS, draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(String[] variableId)
        {
            // Each side is classified by whether it reads any of the given variables, so constant
            // parts are evaluated once rather than on every call.
            bool lhsConst = !LHS.UsesVariable(variableId);
            bool rhsConst = !RHS.UsesVariable(variableId);

            // With no variables on either side, the cached Value is returned for every input.
            if (lhsConst && rhsConst)
                return (input) => Value;
            if (lhsConst)
            {
            	// The inverse degree is computed once, outside the returned closure.
            	Irrational Linv = LHS.Value.Invert();
                return (input) => RHS.MultiVarFunction(variableId)(input).Pow(Linv);
            }
            if (rhsConst)
                return (input) => RHS.Value.Pow(LHS.MultiVarFunction(variableId)(input).Invert());


            return (input) => RHS.MultiVarFunction(variableId)(input).Pow(LHS.MultiVarFunction(variableId)(input).Invert());
        }
    		public override int Priority
        {
            get
            {
                return (int)Priorities.Root;
            }
        }
  		
  		/// <summary>
  		/// Drawn in place of the degree: the degree node itself when it is a MathAtom or
  		/// MathVariable, otherwise a new atom showing the degree's value with its ToString text.
  		/// </summary>
  		private MathValue _lhsDisp;

        public MathNRoot(MathValue lhs, MathValue rhs, DrawProps draw)
            : base(lhs, rhs, rhs.Value.Pow(lhs.Value.Invert()), draw)
        {
            _lhsDisp = _lhs as MathAtom ?? (MathValue)(_lhs as MathVariable) ?? new MathAtom(lhs.Value, lhs.ToString(), draw);
        }

  		/// <summary>
  		/// The centroid follows the radicand, so a root lines up with its neighbours by its
  		/// contents, not by the raised degree.
  		/// </summary>
  		public override PointF LocalCentroid { get { return _rhs.Centroid; } }

        /*
        	    radical
            ----
           /
 degree  /  radicand

         */
        public override void PrePaint(BoxGraphics g)
        {
            if (!Dirty)
                return;

            _lhsDisp.PrePaint(g);
            _lhs.PrePaint(g);
            _rhs.PrePaint(g);

            // The degree display is shrunk to 0.67 before its height and width enter the
            // measurements below.
            _lhsDisp.TransformScale(0.67f, 0.67f);
            
            float xTop = 0;
            float xLeft = 0;

            float xLPad2 = LocalPadding * 2;

            // xTick is the horizontal run of the sign's short lower stroke, twice LocalPadding.
            float xTick = xLPad2;

            // xTop adds headroom only when the raised degree plus its padding would rise above the
            // radicand's box; otherwise it is 0.
            xTop = Math.Max(_lhsDisp.Height + _lhsDisp.Padding + xLPad2 - (_rhs.Height + LocalPadding + _draw.ForePen.Width), 0);
            // Example: degree width 10, degree padding 2 and LocalPadding 3 give xTick 6 and xLeft
            // = max(12 - 6, 0) = 6 of extra room on the left.
            xLeft = Math.Max(_lhsDisp.Width + _lhsDisp.Padding - xTick, 0);

            float xHei = _rhs.Height + LocalPadding + _draw.ForePen.Width + xTop;
            float xWid = _rhs.Width + LocalPadding * 2 + _draw.ForePen.Width + xTick + xLeft;

            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = new PointF(xWid, xHei);

            Dirty = false;

            // The degree's lower right corner is placed just left of the rising stroke and above
            // where the tick starts.
            _lhsDisp.Translate(_lhsDisp.LowerRight, new PointF(xLeft + xTick - _lhsDisp.Padding, xHei - xLPad2 - _lhsDisp.Padding));
            // The radicand is right-aligned to the box, leaving the left side free for the sign.
            _rhs.Translate(_rhs.LowerRight, new PointF(LocalRight - LocalPadding, LocalBottom));
        }

        public override void Paint(BoxGraphics g)
        {
            PushMatrix(g);

            float xTop = 0;
            float xLeft = 0;

            float xLPad2 = LocalPadding * 2;

            float xTick = xLPad2;

            // These measurements repeat PrePaint's exactly; a change to one formula must be made
            // in both places or the strokes will miss the laid-out children.
            xTop = Math.Max(_lhsDisp.Height + _lhsDisp.Padding + xLPad2 - (_rhs.Height + LocalPadding + _draw.ForePen.Width), 0);
            xLeft = Math.Max(_lhsDisp.Width + _lhsDisp.Padding - xTick, 0);

            float xHei = _rhs.Height + LocalPadding + _draw.ForePen.Width + xTop;
            float xWid = _rhs.Width + LocalPadding * 2 + _draw.ForePen.Width + xTick + xLeft;

            // xLC starts the tick two paddings above the bottom, xBC is its lowest point, xUC tops
            // the rising stroke and xUR ends the overbar at the full width.
            PointF xLC = new PointF(xLeft, xHei - xLPad2);
            PointF xBC = new PointF(xLeft + xTick, xHei);

            PointF xUC = new PointF(xLeft + xTick, xTop);
            PointF xUR = new PointF(xWid, xTop);

            LocalPaintHighlight(g);
            _lhsDisp.Paint(g);
            _rhs.Paint(g);

            // The strokes run down the tick to the bottom, up to the top, then across over the
            // radicand.
            g.DrawLine(_draw.ForePen, xLC, xBC);
            g.DrawLine(_draw.ForePen, xBC, xUC);
            g.DrawLine(_draw.ForePen, xUC, xUR);

            PopMatrix(g);
        }

        public override MathBoxArray Explode()
        {
            MathBoxArray parts = new MathBoxArray(this);
            // The radicand is added before the degree, and each box is reset to unit scale using
            // its x scale factor.
            MathBox xRHS = _rhs.InternalExplode();
            if (xRHS != null)
            {
                xRHS.TransformScale(1 / xRHS.Transform.Elements[0], 1 / xRHS.Transform.Elements[0]);
                parts.Add(xRHS);
            }
            MathBox xLHS = _lhs.InternalExplode();
            if (xLHS != null)
            {
                xLHS.TransformScale(1 / xLHS.Transform.Elements[0], 1 / xLHS.Transform.Elements[0]);
                parts.Add(xLHS);
            }
            return parts;
        }

        public override MathValue BetterInvert()
        {
            // A negated degree is dropped, so inverting the root of degree -n gives the root of
            // degree n over the same radicand.
            MathValue unNegated = LHS.BetterUnNegate();
            if (unNegated != null)
                return new MathNRoot(unNegated, RHS, _draw);

            return base.BetterInvert();
        }

        public override bool MacroMouseClick(PointF pt)
        {
            // The degree forwards clicks only when it is an atom; after that the radicand is
            // tried.
            if (LHS is MathAtom && LHS.Bounds.Contains(pt))
                if (LHS.MacroMouseClick(LHS.Transform.InvertTransformPoint(pt)))
                    return true;

            if (RHS.Bounds.Contains(pt))
                if (RHS.MacroMouseClick(RHS.Transform.InvertTransformPoint(pt)))
                    return true;

            return false;
        }

        public static StackBox.StackAction Action = (s) =>
        {
            if (!s.EnsureParameters(2))
                return;

            // The top of the stack is the degree: integer or variable degrees keep the root form,
            // with the degree popped first and the radicand second.
            if (s.Peek.Equation.Value is IrrationalInteger || s.Peek.Equation is MathVariable)
            {
                MathValue xLHS = s.Pop().Equation.StripDisplay();
                MathValue xRHS = s.Pop(false).Equation.StripDisplay();

                MathValue xEq = new MathNRoot(xLHS, xRHS, StackBox.EquationDrawProps);
                MathValue xRt = new MathResult(xEq.Value, StackBox.ResultsDrawProps);

                s.Push(new StackItem(xEq, xRt));
            }
            else
            {
                // Other degrees are computed by inverting the top item and then running the power
                // action on the two items; LastX is then set back to the degree item that was on
                // top before both actions ran.
                StackItem xLast = s.Peek;

                MathDivInvert.Action(s);
                MathPower.Action(s);

                s.LastX = xLast;
            }
        };
    }

    /// <summary>
    /// The degree is a fixed atom 3 that Clone and CloneReplace rebuild through the constructor,
    /// while Explode and MacroMouseClick work on the radicand only.
    /// </summary>
    public sealed class MathCubeRoot: MathNRoot
    {  
        public override MathValue Clone(DrawProps draw)
        {
            return new MathCubeRoot(RHS.Clone(draw), draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathCubeRoot(RHS.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override MathValue LHS
        {
            get
            {
                return base.LHS;
            }
        }

        /// <summary>
        /// The single operand is the radicand, passed to the base class as rhs.
        /// </summary>
        public MathCubeRoot(MathValue lhs, DrawProps draw) : base(new MathAtom(3, draw), lhs, draw) {}

        public override MathBoxArray Explode()
        {
            MathBoxArray parts = new MathBoxArray(this);
            MathBox xRHS = _rhs.InternalExplode();
            if (xRHS != null)
            {
                xRHS.TransformScale(1 / xRHS.Transform.Elements[0], 1 / xRHS.Transform.Elements[0]);
                parts.Add(xRHS);
            }
            return parts;
        }
    
        public override bool MacroMouseClick(PointF pt)
        {
            if (RHS.Bounds.Contains(pt))
                if (RHS.MacroMouseClick(RHS.Transform.InvertTransformPoint(pt)))
                    return true;
            return false;
        }

        /// <summary>
        /// Hides MathNRoot.Action and needs one stack item instead of two.
        /// </summary>
        public new static StackBox.StackAction Action = (s) =>
        {
            if (!s.EnsureParameters(1))
                return;

            MathValue xEq = new MathCubeRoot(s.Pop().Equation.StripDisplay(), StackBox.EquationDrawProps); 
            MathValue xRt = new MathResult(xEq.Value, StackBox.ResultsDrawProps);

            s.Push(new StackItem(xEq, xRt));
        };
    }
}
