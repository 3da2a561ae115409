/*
 * Represents a double integral of an integrand over an inner and an outer variable, each with its
 * own start and stop expressions. compute_integral is the static numeric routine: it nests
 * MathIntegral's single-variable integral, evaluating the inner bounds separately for every outer
 * value. When used as a function of variables, the node returns its stored value as a constant.
 * Painting and mouse handling work on the two child boxes kept by the base class. Deserialization
 * rebuilds the node by running MathIntegral's stack action.
 */
namespace RPNCalculator
{
    using IrrationalNumber;

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Xml;

    public sealed partial class MathDoubleIntegral : MathFunction1P
    {
        /// <summary>
        /// The integrand; compute_integral passes it the inner variable's value at index 0 and the
        /// outer one at index 1.
        /// </summary>
        MathValue _function;

        /// <summary>
        /// Inner integration variable and its bounds; the bounds are functions of the outer
        /// variable when compute_integral evaluates them.
        /// </summary>
        MathVariable _innerVariable;
        MathValue _innerStart;
        MathValue _innerStop;

        /// <summary>
        /// Outer integration variable and its bounds, which compute_integral receives as plain
        /// numbers.
        /// </summary>
        MathVariable _outerVariable;
        MathValue _outerStart;
        MathValue _outerStop;

        public override MathValue Clone(DrawProps draw)
        {
            // Every part is cloned with the new draw properties and the stored Value is passed on
            // unchanged.
            return new MathDoubleIntegral(_function.Clone(draw), _innerVariable.Clone(draw) as MathVariable, _innerStart.Clone(draw), _innerStop.Clone(draw),
                                          _outerVariable.Clone(draw) as MathVariable, _outerStart.Clone(draw), _outerStop.Clone(draw),
                                          Value, draw);
        }

        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            // Replacement is applied only to the four bound expressions. The integrand and both
            // variables are plain clones, and no stored value is passed to this overload.
            return new MathDoubleIntegral(_function.Clone(draw), _innerVariable.Clone(draw) as MathVariable, _innerStart.CloneReplace(oldValues, newValue, draw), _innerStop.CloneReplace(oldValues, newValue, draw),
                                          _outerVariable.Clone(draw) as MathVariable, _outerStart.CloneReplace(oldValues, newValue, draw), _outerStop.CloneReplace(oldValues, newValue, draw), draw);
        }

        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            Func<Irrational[], Irrational> ret = (Irrational[] input) =>
            {
                // The value depends on outside variables only through the bounds. So if any bound
                // uses a requested variable, the node cannot act as a constant and the lambda
                // returns NaN.
                if (_innerStart.UsesVariable(variableId) || _innerStop.UsesVariable(variableId) ||
                    _outerStart.UsesVariable(variableId) || _outerStop.UsesVariable(variableId))
                {
                    return Irrational.NaN;
                }

                // Otherwise the lambda ignores its input and returns the stored value.
                return Value;
            };

            return ret;
        }

        public override bool UsesFunctions()
        {
            return true;
        }

        public static Irrational compute_integral(Func<Irrational[], Irrational> function, Func<Irrational, Irrational> innerStart, Func<Irrational, Irrational> innerStop, Irrational outerStart, Irrational outerStop)
        {
            // The outer and the inner integration both receive this same value as their last
            // argument.
            const double multiplier = 1e-8;

            // The outer integral runs over y. For each y, its integrand evaluates the inner bounds
            // at that y and integrates over x between them, so the inner limits can vary with y.
            MathIntegral.IntegralComputer computer = new MathIntegral.IntegralComputer((Irrational y) =>
            {
                Irrational lhs = innerStart(y);
                Irrational rhs = innerStop(y);

                return MathIntegral.compute_integral((Irrational x) => function(new Irrational[] { x, y }), lhs, rhs, multiplier);
            }, outerStart, outerStop, multiplier);

            return computer.Result();
        }

        /// <summary>
        /// Exploding yields three kinds of pieces. First comes a single integral whose body is the
        /// integrand, over the inner variable and its bounds. The outer variable and the exploded
        /// outer bounds follow as separate pieces.
        /// </summary>
        public override MathBoxArray Explode()
        {
            // ∫ⅆxⅆy

            MathBoxArray ret = new MathBoxArray(this)
            {
                new MathIntegral((_function.InternalExplode() as MathValue).Clone(),
                    _innerVariable, _innerStart, _innerStop, _draw),

                (_outerVariable.InternalExplode() as MathValue).Clone(),
                _outerStart.InternalExplode(),
                _outerStop.InternalExplode(),
            };

            return ret;
        }

        public override void PrePaint(BoxGraphics g)
        {
            // Layout is recomputed only when the node is marked dirty; otherwise the previous size
            // and placement stand.
            if (!Dirty)
            {
                return;
            }

            // Both children are measured before their sizes are combined below.
            _lhs.PrePaint(g);
            _rhs.PrePaint(g);

            // The left child is drawn at twice its size, and this scale is applied before its
            // width and centroid heights are read.
            _lhs.TransformScale(2, 2);

            // Height is the larger extent above the centroid plus the larger extent below it, so
            // both children fit when aligned on one centroid line.
            float heightTop = Box.Max(_lhs.HeightTopCentroid, _rhs.HeightTopCentroid);
            float heightBottom = Box.Max(_lhs.HeightBottomCentroid, _rhs.HeightBottomCentroid);
            float height = heightTop + heightBottom;

            float width = _lhs.Width + _rhs.Width + LocalPadding;

            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = new PointF(width, height);

            Dirty = false;

            // The left child's left centroid is pinned to the left edge and the right child's
            // right centroid to the right edge, both at height heightTop.
            _lhs.Translate(_lhs.CentroidLeft, new PointF(LocalLeft, heightTop));
            _rhs.Translate(_rhs.CentroidRight, new PointF(LocalRight, heightTop));
        }

        public override bool UsesVariable(string id)
        {
            // When the id is one of the integration variables, the integrand's use of it is bound
            // by the integral, so only the four bounds are checked.
            if (_innerVariable.ID == id || _outerVariable.ID == id)
            {
                return _innerStart.UsesVariable(id) || _innerStop.UsesVariable(id) || _outerStart.UsesVariable(id) || _outerStop.UsesVariable(id);
            }

            return base.UsesVariable(id);
        }

        public static void Deserialize(StackBox s, XmlNode x)
        {
            // The XML node is not read; the node is rebuilt by running MathIntegral's stack action
            // on the given stack.
            MathIntegral.Action.Invoke(s);
        }

        /// <summary>
        /// Only the right child is searched for a click, with the point mapped into its local
        /// coordinates first.
        /// </summary>
        public override bool MacroMouseClick(PointF pt)
        {
            // ∫ⅆxⅆy

            if (RHS.Bounds.Contains(pt) && ChildMacroMouseClick(RHS, RHS.Transform.InvertTransformPoint(pt)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Descends through parentheses to their first child. For a vector, child 0 is searched one
        /// level deeper, while children 4 and 6 receive the click directly. Each step maps the
        /// point into the child's coordinates before testing further.
        /// </summary>
        bool ChildMacroMouseClick(MathBox box, PointF pt)
        {
            if (box is MathParen)
            {
                MathBox item = (box as MathParen)?.Child[0];
                if (item?.Bounds.Contains(pt) == true)
                {
                    if (item.Bounds.Contains(pt))
                    {
                        if (ChildMacroMouseClick(item, item.Transform.InvertTransformPoint(pt)))
                        {
                            return true;
                        }
                    }
                }
            }
            else if (box is MathVec)
            {
                MathVec vec = box as MathVec;

                MathBox item = vec?.Child[0];
                if (item != null)
                {
                    if (item.Bounds.Contains(pt))
                    {
                        if (GrandchildMacroMouseClick(item, item.Transform.InvertTransformPoint(pt)))
                        {
                            return true;
                        }
                    }
                }

                MathBox start = vec?.Child[4];
                if (start != null)
                {
                    if (start.Bounds.Contains(pt))
                    {
                        if (start.MacroMouseClick(start.Transform.InvertTransformPoint(pt)))
                        {
                            return true;
                        }
                    }
                }

                MathBox stop = vec?.Child[6];
                if (stop != null)
                {
                    if (stop.Bounds.Contains(pt))
                    {
                        if (stop.MacroMouseClick(stop.Transform.InvertTransformPoint(pt)))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same walk as ChildMacroMouseClick, except that a vector's child 0 is not searched, only
        /// children 4 and 6.
        /// </summary>
        bool GrandchildMacroMouseClick(MathBox box, PointF pt)
        {
            if (box is MathParen)
            {
                MathBox item = (box as MathParen)?.Child[0];
                if (item?.Bounds.Contains(pt) == true)
                {
                    if (item.Bounds.Contains(pt))
                    {
                        if (GrandchildMacroMouseClick(item, item.Transform.InvertTransformPoint(pt))) 
                        {
                            return true;
                        }
                    }
                }
            }
            else if (box is MathVec)
            {
                MathVec vec = box as MathVec;

                MathBox start = vec?.Child[4];
                if (start != null)
                {
                    if (start.Bounds.Contains(pt))
                    {
                        if (start.MacroMouseClick(start.Transform.InvertTransformPoint(pt)))
                        {
                            return true;
                        }
                    }
                }

                MathBox stop = vec?.Child[6];
                if (stop != null)
                {
                    if (stop.Bounds.Contains(pt))
                    {
                        if (stop.MacroMouseClick(stop.Transform.InvertTransformPoint(pt)))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
