/*
 * Evaluates definite integrals for the RPN calculator and builds, lays out and edits integral
 * expressions on the stack. IntegralComputer runs adaptive quadrature as a tree of tasks.
 * Initialize maps infinite bounds onto finite ranges with x → 1/x and splits around bad points.
 * The TaskCreator methods then bisect each range until the coarse and refined estimates agree
 * within tolerance, using Milne's open rule wherever an end value is not finite. Every parent task
 * blocks on its children's Result and adds them, and any task returns its current estimate once
 * TimeoutTimer reports the time is exceeded. The static Action pops bounds, a variable and an
 * integrand, and pushes either a MathIntegral or a MathDoubleIntegral with its evaluated result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using IrrationalNumber;
using System.Threading.Tasks;

namespace RPNCalculator
{
    public sealed partial class MathIntegral : MathFunction1P
    {
        /// <summary>
        /// Integrand, lower and upper bound, in the order the constructors take them; Explode emits
        /// them in the same order with the variable second.
        /// </summary>
        private MathValue _function, _start, _stop;
        /// <summary>
        /// Bound variable of the integrand; its appearances inside _function do not count as free
        /// uses (see UsesVariable).
        /// </summary>
        private MathVariable _variable;

        /// <summary>
        /// Carries the current Value into the clone along with deep copies of all four parts.
        /// </summary>
        public override MathValue Clone(DrawProps draw)
        {
            return new MathIntegral(_function.Clone(draw), (_variable.Clone(draw)) as MathVariable, _start.Clone(draw), _stop.Clone(draw), Value, draw);
        }

        /// <summary>
        /// Substitution reaches only the bounds, because the integrand's variable is bound by the
        /// integral and must keep its meaning; no Value is passed, unlike Clone.
        /// </summary>
        public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
        {
            return new MathIntegral(
                _function.Clone(draw),
                (_variable.Clone(draw)) as MathVariable,
                _start.CloneReplace(oldValues, newValue, draw),
                _stop.CloneReplace(oldValues, newValue, draw),
                draw);
        }

        /// <summary>
        /// The input array is ignored: the integral is a constant Value unless a bound depends on
        /// one of the given variables, in which case the stored value cannot follow them and NaN is
        /// returned.
        /// </summary>
        public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
        {
            return (input) =>
            {
                return (_start.UsesVariable(variableId) || _stop.UsesVariable(variableId)) ? Irrational.NaN : Value;
            };
        }

        public override bool UsesFunctions()
        {
            return true;
        }

        /// <summary>
        /// Uses a default relative tolerance of 1e-15 of the running estimate.
        /// </summary>
        public static Irrational compute_integral(Func<Irrational, Irrational> function, Irrational start, Irrational stop)
        {
            return compute_integral(function, start, stop, 1e-15);
        }

        public static Irrational compute_integral(Func<Irrational, Irrational> function, Irrational start, Irrational stop, double tolScale)
        {
            // The constructor already starts the task tree, so Result only waits for it.
            IntegralComputer computer = new IntegralComputer(function, start, stop, tolScale);
            return computer.Result();
        }

        /// <summary>
        /// Each instance owns one root task built and started in its constructor; all nested tasks
        /// are created unstarted and started by their parent task.
        /// </summary>
        public class IntegralComputer
        {
            private IrrationalTask _computation;
            /// <summary>
            /// Tasks whose depth is a multiple of this value (15, 30, ...) are created with the
            /// dontInline flag, which maps to PreferFairness.
            /// </summary>
            private const uint inlineDepth = 15;

            class IrrationalTask : Task<Irrational>
            {
                /// <summary>
                /// dontInline selects TaskCreationOptions.PreferFairness; otherwise no options are
                /// set.
                /// </summary>
                public IrrationalTask(Func<Irrational> func, bool dontInline) : base(func, dontInline ? TaskCreationOptions.PreferFairness : TaskCreationOptions.None) { }

                public IrrationalTask(Func<Irrational> func) : base(func) { }
            }

            /// <summary>
            /// Constants are built once per computer and shared by every task in its tree.
            /// </summary>
            Irrational two = IrrationalApproximate.Create(2);
            Irrational three = IrrationalApproximate.Create(3);
            Irrational four = IrrationalApproximate.Create(4);
            Irrational six = IrrationalApproximate.Create(6);
            Irrational fifteen = IrrationalApproximate.Create(15);

            public IntegralComputer(Func<Irrational, Irrational> function, Irrational start, Irrational stop, double tolScale)
            {
                // Depth 0 here lets Initialize allow up to four nested transforms or splits before
                // giving up with NaN.
                _computation = Initialize(function, start, stop, tolScale, 0);
                _computation.Start();
            }

            IrrationalTask Initialize(Func<Irrational, Irrational> function, Irrational start, Irrational stop, double tolScale, uint depth)
            {
                // Caps Initialize recursion: an input still needing a transform or split after
                // depth 3 yields NaN instead of recursing further.
                if (start.IsNaN() || stop.IsNaN() || depth > 3)
                {
                    return ConstCreator(Irrational.NaN);
                }

                if (start == stop)
                {
                    return ConstCreator(Irrational.Zero);
                }

                // Substituting x = 1/t gives ∫ f(1/t)/t² dt with the limits inverted, e.g. (-∞,
                // -2] becomes [-0.5, 0]; the |bound| ≥ 1 test keeps x = 0 out of the original
                // range, so the new range is finite and inside [-1, 1].
                if (start.IsNegativeInfinity() && stop <= Irrational.NegativeOne)
                {
                    return Initialize((x) => function(x.Invert()) / x.Pow(two), stop.Invert(), start.Invert(), tolScale, depth + 1);
                }

                // Same substitution for [start, +∞) with start ≥ 1, e.g. [1, +∞) becomes [0, 1];
                // the t = 0 end is usually non-finite and takes the Milne path below.
                if (stop.IsPositiveInfinity() && start >= Irrational.One)
                {
                    return Initialize((x) => function(x.Invert()) / x.Pow(two), stop.Invert(), start.Invert(), tolScale, depth + 1);
                }

                // Reversed-direction variant; the identical formula holds because swapping both
                // limits keeps the sign.
                if (stop.IsNegativeInfinity() && start <= Irrational.NegativeOne)
                {
                    return Initialize((x) => function(x.Invert()) / x.Pow(two), stop.Invert(), start.Invert(), tolScale, depth + 1);
                }

                if (start.IsPositiveInfinity() && stop >= Irrational.One)
                {
                    return Initialize((x) => function(x.Invert()) / x.Pow(two), stop.Invert(), start.Invert(), tolScale, depth + 1);
                }

                // An infinite end whose other bound lies on the wrong side of ±1 is split at -1 so
                // the infinite piece can use the substitution above. For (-∞, +∞) this gives [-∞,
                // -1] at depth 1, and [-1, +∞] splits again at 1 at depth 2.
                if (start.IsNegativeInfinity())
                {
                    IrrationalTask task1 = Initialize(function, start, Irrational.NegativeOne, tolScale, depth + 1);
                    IrrationalTask task2 = Initialize(function, Irrational.NegativeOne, stop, tolScale, depth + 1);

                    // The wrapper starts its children only when it runs itself, because Initialize
                    // returns unstarted tasks and each must be started exactly once.
                    return new IrrationalTask(() =>
                    {
                        task1.Start();
                        task2.Start();

                        return task1.Result + task2.Result;
                    });
                }

                if (stop.IsPositiveInfinity())
                {
                    IrrationalTask task1 = Initialize(function, start, Irrational.One, tolScale, depth + 1);
                    IrrationalTask task2 = Initialize(function, Irrational.One, stop, tolScale, depth + 1);

                    return new IrrationalTask(() =>
                    {
                        task1.Start();
                        task2.Start();

                        return task1.Result + task2.Result;
                    });
                }

                if (stop.IsNegativeInfinity())
                {
                    IrrationalTask task1 = Initialize(function, start, Irrational.NegativeOne, tolScale, depth + 1);
                    IrrationalTask task2 = Initialize(function, Irrational.NegativeOne, stop, tolScale, depth + 1);

                    return new IrrationalTask(() =>
                    {
                        task1.Start();
                        task2.Start();

                        return task1.Result + task2.Result;
                    });
                }

                if (start.IsPositiveInfinity())
                {
                    IrrationalTask task1 = Initialize(function, start, Irrational.One, tolScale, depth + 1);
                    IrrationalTask task2 = Initialize(function, Irrational.One, stop, tolScale, depth + 1);

                    return new IrrationalTask(() =>
                    {
                        task1.Start();
                        task2.Start();

                        return task1.Result + task2.Result;
                    });
                }

                // Any remaining non-finite bound that none of the cases above handles gives NaN.
                if (!start.IsFinite() || !stop.IsFinite())
                {
                    return ConstCreator(Irrational.NaN);
                }

                // Only the midpoint uses approximated bounds; fa and fb are evaluated at the exact
                // start and stop.
                Irrational a = start.ToApproximate();
                Irrational b = stop.ToApproximate();
                Irrational m = (a + b) / two;

                Irrational fa = function(start);
                Irrational fb = function(stop);
                Irrational fm = function(m);

                // A non-finite midpoint value is split around until depth 3, after which that
                // value itself (infinite or NaN) becomes the result.
                if (!fm.IsFinite())
                {
                    if (depth >= 3)
                    {
                        return ConstCreator(fm);
                    }

                    IrrationalTask task1 = Initialize(function, start, m, tolScale, depth + 1);
                    IrrationalTask task2 = Initialize(function, m, stop, tolScale, depth + 1);

                    return new IrrationalTask(() =>
                    {
                        task1.Start();
                        task2.Start();

                        return task1.Result + task2.Result;
                    });
                }

                // With f(a) unusable, the first estimate is Milne's open rule over the whole
                // range, which samples only the quarter points and midpoint.
                if (!fa.IsFinite())
                {
                    Irrational am = (a + m) / two;
                    Irrational mb = (m + b) / two;
                    Irrational fam = function(am);
                    Irrational fmb = function(mb);

                    Irrational Milnem = Milne(b - a, fam, fmb, fm);
                    Irrational tolm = (Milnem * IrrationalApproximate.Create(tolScale)).Abs();

                    if (!fb.IsFinite())
                    {
                        // Passes the true midpoint, unlike the one-sided cases, which pass a
                        // quarter point as their split point.
                        return TaskCreatorNoFANoFB(function, a, b, m, fm, Milnem, tolm, tolScale, 1);
                    }

                    // Here am, the point one quarter of the way from a, becomes the split point m
                    // of TaskCreatorNoFA, so the piece touching the bad end shrinks by four each
                    // level.
                    return TaskCreatorNoFA(function, a, b, am, fb, fam, Milnem, tolm, tolScale, 1);
                }

                if (!fb.IsFinite())
                {
                    Irrational am = (a + m) / two;
                    Irrational mb = (m + b) / two;
                    Irrational fam = function(am);
                    Irrational fmb = function(mb);

                    Irrational Milnem = Milne(b - a, fam, fmb, fm);
                    Irrational tolm = (Milnem * IrrationalApproximate.Create(tolScale)).Abs();

                    // Mirror case: mb, three quarters of the way, becomes the split point, leaving
                    // the bad end in the short right piece.
                    return TaskCreatorNoFB(function, a, b, mb, fa, fmb, Milnem, tolm, tolScale, 1);
                }

                Irrational S = Simpson(b - a, fa, fb, fm);
                // The tolerance is relative: |S|·tolScale, e.g. S = 2 with the default scale gives
                // 2e-15.
                Irrational tol = (S * IrrationalApproximate.Create(tolScale)).Abs();
                return TaskCreator(function, a, b, m, fa, fb, fm, S, tol, tolScale, 1);
            }

            /// <summary>
            /// Blocks until the root task finishes, which in turn waits on every descendant through
            /// their Result calls.
            /// </summary>
            public Irrational Result()
            {
                return _computation.Result;
            }

            /// <summary>
            /// Closed three-point rule: (b−a)/6·(f(a)+4f(m)+f(b)); for x² on [0, 2] it gives
            /// (2/6)(0+4+4) = 8/3, exact for cubics.
            /// </summary>
            private Irrational Simpson(Irrational range, Irrational fa, Irrational fb, Irrational fm)
            {
                return (range / six) * (fa + four * fm + fb);
            }

            /// <summary>
            /// Open three-point rule using the quarter points and midpoint, never the ends; for x²
            /// on [0, 4]: (4/3)(2·1 − 4 + 2·9) = 64/3, exact.
            /// </summary>
            private Irrational Milne(Irrational range, Irrational fam, Irrational fmb, Irrational fm)
            {
                return (range / three) * (two * fam - fm + two * fmb);
            }

            /// <summary>
            /// Wraps an already known value in an unstarted task, so callers start it like any
            /// other node.
            /// </summary>
            IrrationalTask ConstCreator(Irrational constant)
            {
                return new IrrationalTask(() => { return constant; }, true);
            }

            /// <summary>
            /// Adaptive Simpson step on [a, b] with m its midpoint and Sm the coarse estimate; the
            /// task created here is unstarted and its parent starts it.
            /// </summary>
            IrrationalTask TaskCreator(Func<Irrational, Irrational> function, Irrational a, Irrational b, Irrational m, Irrational fa, Irrational fb, Irrational fm, Irrational Sm, Irrational tol, double tolScale, uint depth)
            {
                return new IrrationalTask(() =>
                {
                    // Returning the coarse estimate once TimeoutTimer reports the time is exceeded
                    // stops the tree from splitting further; Action then marks the result as of
                    // questionable accuracy.
                    if (TimeoutTimer.TimeExceeded(10)) return Sm;
                    if (!Sm.IsFinite()) return Sm;

                    Irrational am = (a + m) / two;
                    // A midpoint equal to an end means the interval can no longer be bisected in
                    // the number representation. A nonzero rounded estimate is then multiplied by
                    // positive infinity, and one rounding to zero gives zero.
                    if (am == a || am == m)
                    {
                        if (Sm.Round() != Irrational.Zero) return Sm * Irrational.PositiveInfinity;
                        return Irrational.Zero;
                    }
                    Irrational mb = (m + b) / two;
                    if (mb == m || mb == b)
                    {
                        if (Sm.Round() != Irrational.Zero) return Sm * Irrational.PositiveInfinity;
                        return Irrational.Zero;
                    }

                    Irrational fam = function(am);
                    Irrational fmb = function(mb);

                    Irrational Slm = Simpson(m - a, fa, fm, fam);
                    Irrational Srm = Simpson(b - m, fm, fb, fmb);
                    Irrational S = Slm + Srm;
                    // Tolerance never shrinks below what the parent handed down: it is the larger
                    // of that value and the relative |S|·tolScale.
                    tol = ((S * IrrationalApproximate.Create(tolScale)).Abs()).Max(tol);

                    // For Simpson the refined estimate's error is about |Sm − S|/15; when that is
                    // within tol, the mean of the coarse and refined estimates is accepted.
                    if (((Sm - S).Abs() / fifteen - tol).approximate <= 0)
                    {
                        return ((Sm + S) / two);
                    }

                    // Each half gets half the tolerance so the two halves' errors together stay
                    // within tol; both children run before this task blocks on their results.
                    IrrationalTask lhs = TaskCreator(function, a, m, am, fa, fm, fam, Slm, tol / two, tolScale, depth + 1);
                    lhs.Start();

                    IrrationalTask rhs = TaskCreator(function, m, b, mb, fm, fb, fmb, Srm, tol / two, tolScale, depth + 1);
                    rhs.Start();

                    return lhs.Result + rhs.Result;
                }, depth % inlineDepth == 0);
            }

            /// <summary>
            /// Here m is not the midpoint but the point one quarter of the way from a, where f(a)
            /// is not finite. [a, m] is estimated with Milne's rule and [m, b] with Simpson.
            /// </summary>
            IrrationalTask TaskCreatorNoFA(Func<Irrational, Irrational> function, Irrational a, Irrational b, Irrational m, Irrational fb, Irrational fm, Irrational Sm, Irrational tol, double tolScale, uint depth)
            {
                return new IrrationalTask(() =>
                {
                    if (TimeoutTimer.TimeExceeded(10)) return Sm;
                    if (!Sm.IsFinite()) return Sm;

                    Irrational am = (a + m) / two;
                    // The same bisection-exhaustion checks as in TaskCreator apply, plus two more
                    // for the extra quarter points of [a, m] that Milne needs.
                    if (am == a || am == m)
                    {
                        if (Sm.Round() != Irrational.Zero) return Sm * Irrational.PositiveInfinity;
                        return Irrational.Zero;
                    }
                    Irrational mb = (m + b) / two;
                    if (mb == m || mb == b)
                    {
                        if (Sm.Round() != Irrational.Zero) return Sm * Irrational.PositiveInfinity;
                        return Irrational.Zero;
                    }

                    Irrational fam = function(am);
                    Irrational fmb = function(mb);

                    Irrational a_quarter = (a + am) / two;
                    if (a_quarter == a || a_quarter == am)
                    {
                        if (Sm.Round() != Irrational.Zero) return Sm * Irrational.PositiveInfinity;
                        return Irrational.Zero;
                    }
                    Irrational am_quarter = (am + m) / two;
                    if (am_quarter == am || am_quarter == m)
                    {
                        if (Sm.Round() != Irrational.Zero) return Sm * Irrational.PositiveInfinity;
                        return Irrational.Zero;
                    }

                    Irrational fa_quarter = function(a_quarter);
                    Irrational fam_quarter = function(am_quarter);

                    // Milne over [a, m] samples its quarter, three-quarter and mid points, so the
                    // non-finite f(a) is never used.
                    Irrational Slm = Milne(m - a, fa_quarter, fam_quarter, fam);
                    Irrational Srm = Simpson(b - m, fm, fb, fmb);
                    Irrational S = (Slm + Srm);
                    tol = ((S * IrrationalApproximate.Create(tolScale)).Abs()).Max(tol);

                    // Unlike TaskCreator, the raw difference is compared with tol here, without
                    // the division by fifteen.
                    if (((Sm - S).Abs() - tol).approximate <= 0)
                    {
                        return ((Sm + S) / two);
                    }

                    // The regular right part continues as plain Simpson with half the tolerance;
                    // the left part keeps the bad end, gets twice the tolerance and uses its own
                    // quarter point as the next split.
                    IrrationalTask rhs = TaskCreator(function, m, b, mb, fm, fb, fmb, Srm, tol / two, tolScale, depth + 1);
                    rhs.Start();

                    IrrationalTask lhs = TaskCreatorNoFA(function, a, m, a_quarter, fm, fa_quarter, Slm, tol * two, tolScale, depth + 1);
                    lhs.Start();

                    return lhs.Result + rhs.Result;
                }, depth % inlineDepth == 0);
            }

            /// <summary>
            /// Mirror of TaskCreatorNoFA: m is three quarters of the way to b, where f(b) is not
            /// finite. [a, m] uses Simpson and the short piece [m, b] uses Milne.
            /// </summary>
            IrrationalTask TaskCreatorNoFB(Func<Irrational, Irrational> function, Irrational a, Irrational b, Irrational m, Irrational fa, Irrational fm, Irrational Sm, Irrational tol, double tolScale, uint depth)
            {
                return new IrrationalTask(() =>
                {
                    if (TimeoutTimer.TimeExceeded(10)) return Sm;
                    if (!Sm.IsFinite()) return Sm;

                    Irrational am = (a + m) / two;
                    if (am == a || am == m)
                    {
                        if (Sm.Round() != Irrational.Zero) return Sm * Irrational.PositiveInfinity;
                        return Irrational.Zero;
                    }
                    Irrational mb = (m + b) / two;
                    if (mb == m || mb == b)
                    {
                        if (Sm.Round() != Irrational.Zero) return Sm * Irrational.PositiveInfinity;
                        return Irrational.Zero;
                    }

                    Irrational fam = function(am);
                    Irrational fmb = function(mb);

                    Irrational m_quarter = (m + mb) / two;
                    if (m_quarter == m || m_quarter == mb)
                    {
                        if (Sm.Round() != Irrational.Zero) return Sm * Irrational.PositiveInfinity;
                        return Irrational.Zero;
                    }
                    Irrational mb_quarter = (mb + b) / two;
                    if (mb_quarter == mb || mb_quarter == b)
                    {
                        if (Sm.Round() != Irrational.Zero) return Sm * Irrational.PositiveInfinity;
                        return Irrational.Zero;
                    }

                    Irrational fm_quarter = function(m_quarter);
                    Irrational fmb_quarter = function(mb_quarter);

                    Irrational Slm = Simpson(m - a, fa, fm, fam);
                    // Milne on [m, b] samples the quarter and three-quarter points of that piece
                    // and its midpoint mb, never b itself.
                    Irrational Srm = Milne(b - m, fm_quarter, fmb_quarter, fmb);
                    Irrational S = (Slm + Srm);
                    tol = ((S * IrrationalApproximate.Create(tolScale)).Abs()).Max(tol);

                    if (((Sm - S).Abs() - tol).approximate <= 0)
                    {
                        return ((Sm + S) / two);
                    }

                    IrrationalTask lhs = TaskCreator(function, a, m, am, fa, fm, fam, Slm, tol / two, tolScale, depth + 1);
                    lhs.Start();

                    // The right child passes mb_quarter, three quarters of the way across [m, b],
                    // as its split point, and the interval next to b keeps shrinking.
                    IrrationalTask rhs = TaskCreatorNoFB(function, m, b, mb_quarter, fm, fmb_quarter, Srm, tol * two, tolScale, depth + 1);
                    rhs.Start();

                    return lhs.Result + rhs.Result;
                }, depth % inlineDepth == 0);
            }

            /// <summary>
            /// Both end values are non-finite and m is the true midpoint, whose value was checked
            /// finite. Each half is estimated with Milne's rule and its children become one-sided
            /// NoFA and NoFB tasks.
            /// </summary>
            IrrationalTask TaskCreatorNoFANoFB(Func<Irrational, Irrational> function, Irrational a, Irrational b, Irrational m, Irrational fm, Irrational Sm, Irrational tol, double tolScale, uint depth)
            {
                return new IrrationalTask(() =>
                {
                    if (TimeoutTimer.TimeExceeded(10)) return Sm;
                    if (!Sm.IsFinite()) return Sm;

                    Irrational am = (a + m) / two;
                    if (am == a || am == m)
                    {
                        if (Sm.Round() != Irrational.Zero) return Sm * Irrational.PositiveInfinity;
                        return Irrational.Zero;
                    }
                    Irrational mb = (m + b) / two;
                    if (mb == m || mb == b)
                    {
                        if (Sm.Round() != Irrational.Zero) return Sm * Irrational.PositiveInfinity;
                        return Irrational.Zero;
                    }

                    Irrational fam = function(am);
                    Irrational fmb = function(mb);


                    Irrational a_q1 = (a + am) / two;
                    if (a_q1 == a || a_q1 == am)
                    {
                        if (Sm.Round() != Irrational.Zero) return Sm * Irrational.PositiveInfinity;
                        return Irrational.Zero;
                    }
                    Irrational am_q1 = (am + m) / two;
                    if (am_q1 == am || am_q1 == m)
                    {
                        if (Sm.Round() != Irrational.Zero) return Sm * Irrational.PositiveInfinity;
                        return Irrational.Zero;
                    }

                    Irrational fa_q1 = function(a_q1);
                    Irrational fam_q1 = function(am_q1);

                    Irrational m_q1 = (m + mb) / two;
                    if (m_q1 == m || m_q1 == mb)
                    {
                        if (Sm.Round() != Irrational.Zero) return Sm * Irrational.PositiveInfinity;
                        return Irrational.Zero;
                    }
                    Irrational mb_q1 = (mb + b) / two;
                    if (mb_q1 == mb || mb_q1 == b)
                    {
                        if (Sm.Round() != Irrational.Zero) return Sm * Irrational.PositiveInfinity;
                        return Irrational.Zero;
                    }

                    Irrational fm_q1 = function(m_q1);
                    Irrational fmb_q1 = function(mb_q1);

                    Irrational Slm = Milne(m - a, fa_q1, fam_q1, fam);
                    Irrational Srm = Milne(b - m, fm_q1, fmb_q1, fmb);
                    Irrational S = (Slm + Srm);
                    tol = ((S * IrrationalApproximate.Create(tolScale)).Abs()).Max(tol);

                    // This variant divides the difference by fifteen, as TaskCreator does.
                    if (((Sm - S).Abs() / fifteen - tol).approximate <= 0)
                    {
                        return ((Sm + S) / two);
                    }

                    // fm, known finite, becomes the good end value for both one-sided children,
                    // each of which takes twice the tolerance.
                    IrrationalTask lhs = TaskCreatorNoFA(function, a, m, a_q1, fm, fa_q1, Slm, tol * two, tolScale, depth + 1);
                    lhs.Start();

                    IrrationalTask rhs = TaskCreatorNoFB(function, m, b, mb_q1, fm, fmb_q1, Srm, tol * two, tolScale, depth + 1);
                    rhs.Start();

                    return lhs.Result + rhs.Result;
                }, depth % inlineDepth == 0);
            }
        }

        /// <summary>
        /// The order is integrand, variable, start, stop; Action relies on these indexes
        /// (eq[0]..eq[3], peek[0], peek[1]).
        /// </summary>
        public override MathBoxArray Explode()
        {
            MathBoxArray mba = new MathBoxArray(this);
            mba.Add(((_function.InternalExplode()) as MathValue).Clone());
            mba.Add(((_variable.InternalExplode()) as MathValue).Clone());
            mba.Add(_start.InternalExplode());
            mba.Add(_stop.InternalExplode());
            return mba;
        }

        /// <summary>
        /// Lays out _lhs scaled by two on the left and _rhs on the right, both aligned on a common
        /// centroid line at heightTop. The work is skipped unless Dirty is set.
        /// </summary>
        public override void PrePaint(BoxGraphics g)
        {
            if (!Dirty)
                return;

            _lhs.PrePaint(g);
            _rhs.PrePaint(g);
            _lhs.TransformScale(2, 2);

            float lhsHeightTop = _lhs.HeightTopCentroid;
            float rhsHeightTop = _rhs.HeightTopCentroid;
            float heightTop = Max(lhsHeightTop, rhsHeightTop);

            float lhsHeightBottom = _lhs.HeightBottomCentroid;
            float rhsHeightBottom = _rhs.HeightBottomCentroid;
            float heightBottom = Max(lhsHeightBottom, rhsHeightBottom);

            // Height covers the taller part above and the taller part below the shared centroid
            // line.
            float totalHeight = heightTop + heightBottom;

            float width = _lhs.Width + _rhs.Width + LocalPadding;

            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = new PointF(width, totalHeight);

            Dirty = false;

            // Translation happens after the box's own corners are set, so LocalLeft and LocalRight
            // refer to the new bounds.
            _lhs.Translate(_lhs.CentroidLeft, new PointF(LocalLeft, heightTop));
            _rhs.Translate(_rhs.CentroidRight, new PointF(LocalRight, heightTop));
        }

        /// <summary>
        /// For the integration variable, only the bounds can make the expression depend on it; any
        /// other id is handled by the base class.
        /// </summary>
        public override bool UsesVariable(string id)
        {
            if (_variable.ID == id)
                return _start.UsesVariable(id) || _stop.UsesVariable(id);
            return base.UsesVariable(id);
        }

        /// <summary>
        /// Only clicks inside RHS are considered, converted into RHS's local coordinates with the
        /// inverse transform.
        /// </summary>
        public override bool MacroMouseClick(PointF pt)
        {
            if (RHS.Bounds.Contains(pt))
                if (ChildMacroMouseClick(RHS, RHS.Transform.InvertTransformPoint(pt)))
                    return true;
            return false;
        }

        /// <summary>
        /// Descends through MathParen wrappers to their single child. For a MathVec, only the
        /// children at index 4 and 6 are tested, through their own MacroMouseClick.
        /// </summary>
        private bool ChildMacroMouseClick(MathBox box, PointF pt)
        {
            MathBox child;

            if (box is MathParen)
            {
                child = (box as MathParen).Child[0];

                if (child?.Bounds.Contains(pt) == true)
                    if (child.Bounds.Contains(pt))
                        if (ChildMacroMouseClick(child, child.Transform.InvertTransformPoint(pt)))
                            return true;
            }
            else if (box is MathVec)
            {
                child = (box as MathVec)?.Child[4];

                if (child != null && child.Bounds.Contains(pt))
                    if (child.MacroMouseClick(child.Transform.InvertTransformPoint(pt)))
                        return true;

                child = (box as MathVec)?.Child[6];

                if (child != null && child.Bounds.Contains(pt))
                    if (child.MacroMouseClick(child.Transform.InvertTransformPoint(pt)))
                        return true;
            }
            return false;
        }

        /// <summary>
        /// The branches are tried in order. An existing integral as the fourth item makes a double
        /// integral. A plain function makes a single integral. One of the listed expression types
        /// under two bounds becomes the integrand, taking its function and variable from that type.
        /// </summary>
        public static StackBox.StackAction Action = (s) =>
        {
            if (s.EnsureParameters((x) => !x.UsesFunctions(), (y) => !y.UsesFunctions(), (z) => z is MathVariable, (t) => t is MathIntegral, /*strict: */ true))
            {
                // Pops take stop first, then start, variable and the existing integral.
                MathValue stop = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());
                MathValue start = MathVariable.StripVariables(s.Pop(false).Equation.StripDisplay());
                MathVariable variable = s.Pop(false).Equation.StripDisplay() as MathVariable;
                MathBoxArray eq = s.Pop(false).Equation.StripDisplay().Explode();
                MathValue func = eq[0] as MathValue;
                // Indexes follow Explode: 0 integrand, 1 inner variable, 2 and 3 inner bounds.
                MathValue y_start = eq[2] as MathValue, y_stop = eq[3] as MathValue;

                List<string> start_vars = MathVariable.FindVariables(y_start);
                List<string> stop_vars = MathVariable.FindVariables(y_stop);

                // An inner bound depending on one variable other than the new outer variable has
                // it stripped; a bound using the outer variable keeps it, so inner limits can vary
                // with the outer variable.
                if (start_vars.Count == 1)
                    if (start_vars[0] != variable.ID)
                        y_start = MathVariable.StripVariables(y_start);
                if (stop_vars.Count == 1)
                    if (stop_vars[0] != variable.ID)
                        y_stop = MathVariable.StripVariables(y_stop);

                MathValue eqt = new MathDoubleIntegral(func, eq[1] as MathVariable, y_start, y_stop, variable, start, stop, StackBox.EquationDrawProps);
                // The accuracy note appears when the timeout that cut the task tree short has been
                // reached.
                MathValue val = new MathResult(eqt.Value, ((TimeoutTimer.TimeExceeded()) ? "(questionable accuracy)" : null), StackBox.ResultsDrawProps);
                s.Push(new StackItem(eqt, val));
            }
            else if (s.EnsureParameters((x) => !x.UsesFunctions(), (y) => !y.UsesFunctions(), (z) => z is MathVariable, (t) => !t.UsesFunctions(), /*strict:*/ true))
            {
                MathValue stop = s.Pop().Equation.StripDisplay();
                MathValue start = s.Pop(false).Equation.StripDisplay();
                MathVariable variable = s.Pop(false).Equation.StripDisplay() as MathVariable;

                List<string> start_vars = MathVariable.FindVariables(start);
                List<string> stop_vars = MathVariable.FindVariables(stop);

                // Bound variables are stripped when either bound uses several variables, either
                // uses the integration variable, or the two use different variables. Start a and
                // stop 2a keep a, while start a and stop b are both stripped.
                if (start_vars.Count > 1 || start_vars.Contains(variable.ID) || stop_vars.Count > 1 || stop_vars.Contains(variable.ID) ||
                    (start_vars.Count == 1 && stop_vars.Count == 1 && start_vars[0] != stop_vars[0]))
                {
                    stop = MathVariable.StripVariables(stop);
                    start = MathVariable.StripVariables(start);
                }

                MathValue func = s.Pop(false).Equation.StripDisplay();
                MathValue eqt = new MathIntegral(func, variable, start, stop, StackBox.EquationDrawProps);
                MathValue val = new MathResult(eqt.Value, ((TimeoutTimer.TimeExceeded()) ? "(questionable accuracy)" : null), StackBox.ResultsDrawProps);
                s.Push(new StackItem(eqt, val));
            }
            else if (s.EnsureParameters((x) => !x.UsesFunctions(), (y) => !y.UsesFunctions(), (z) => z is MathWhere && (z as MathWhere).Multivariable == false || z is MathZero || z is MathDerivative || z is MathCritical || z is MathIntegral || z is MathSummation || z is MathProduct))
            {
                MathValue stop = MathVariable.StripVariables(s.Pop().Equation.StripDisplay());
                MathValue start = MathVariable.StripVariables(s.Pop(false).Equation.StripDisplay());
                // The expression below the bounds is only peeked at and cloned, so it stays on the
                // stack.
                MathBoxArray peek = s.Peek.Equation.Clone().Explode();
                // Fewer than two parts means there is no function and variable to use: the bounds
                // are pushed back as start and LastX after the beep.
                if (peek.Count < 2)
                {
                    StackBox.Beep();
                    s.Push(new StackItem(start, new MathResult(start.Value, StackBox.ResultsDrawProps)));
                    s.Push(s.LastX);
                    return;
                }
                MathValue func = peek[0] as MathValue;
                MathVariable variable = peek[1] as MathVariable;
                // A low-priority integrand is wrapped in parentheses so it displays correctly
                // inside the integral sign.
                if (func.Priority <= PriorityNone)
                    func = new MathParen(func, StackBox.EquationDrawProps);

                MathValue eqt = new MathIntegral(func, variable, start, stop, StackBox.EquationDrawProps);
                MathValue val = new MathResult(eqt.Value, ((TimeoutTimer.TimeExceeded()) ? "(questionable accuracy)" : null), StackBox.ResultsDrawProps);
                s.Push(new StackItem(eqt, val));
            }
        };
    }
}
