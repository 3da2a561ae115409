/*
 * Keeps the RPN stack as a BoxStackArray child whose last element is X, with a StackEntry console
 * drawn below it. Pending console text is parsed and pushed before a pop, a parameter check or a
 * real mode change uses the stack. Keypad actions are static StackAction delegates that take the
 * StackBox, so one set of fields serves any instance; they edit the console text, push, pop or
 * change mode. Mode and display-format changes raise one event per chosen option. PrePaint lays
 * the items out upward from the console top, shifted by the clamped scroll offset, and Paint clips
 * them above the console and draws a scroll bar. The Dirty flag lets PrePaint skip layout while
 * nothing changed and the size is the same.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IrrationalNumber;
using RPNCalculatorAndroid;

namespace RPNCalculator
{
    /// <summary>The RPN stack: the console line at the bottom and the StackItems above it (X lowest).</summary>
    public class StackBox : Box
    {
        /// <summary>
        /// Signature of the keypad actions below; the stack is passed in, which is why the action
        /// fields can be static.
        /// </summary>
        public delegate void StackAction(StackBox s);

        /// <summary>
        /// While _modeScientific is true, ModeBits reads 64 and ModeBase reads 10 whatever the raw
        /// fields hold; the raw values are kept, so going back to integer mode restores the earlier
        /// base and width.
        /// </summary>
        private bool _modeScientific = true;
        private int _modeBits = 32;
        private int _modeBase = 10;
        /// <summary>
        /// Mirrored into the static MathResult.StackNumberFormat by the constructor and by the
        /// NumberFormat setter.
        /// </summary>
        private MathResult.NumberFormat _numberFormat = MathResult.NumberFormat.Default;
        private float _scrollOffset;
        /// <summary>
        /// Summed height of all items from the last layout; PrePaint clamps _scrollOffset against
        /// it and Paint sizes the scroll bar from it.
        /// </summary>
        private float _contentHeight;
        /// <summary>
        /// The pan handlers are attached to ParentControl once, on the first MouseDown; _panning is
        /// set by each press and cleared by the end of the pan, so only a drag that began with a
        /// press here scrolls.
        /// </summary>
        private bool _panBound;
        private bool _panning;
        /// <summary>
        /// Offset at the time of the press; Pan subtracts e.DY from it, treating DY as the total
        /// drag since the press.
        /// </summary>
        private float _panStartOffset;

        /// <summary>
        /// The console is created first because BoxStackArray is built with it; the stack starts
        /// empty and the default format is published to MathResult.
        /// </summary>
        public StackBox()
        {
            Console = new StackEntry(this);
            Child = new BoxStackArray(this, Console);
            MathResult.StackNumberFormat = _numberFormat;
        }

        public StackEntry Console { get; protected set; }
        /// <summary>
        /// Set by Pop(true), so an operation that consumes X leaves it here; Explode pops with
        /// setLastX false, which leaves LastX unchanged.
        /// </summary>
        public StackItem LastX { get; set; }
        public StackItem Memory { get; set; }
        public Dictionary<string, Action> Functions { get; } = new Dictionary<string, Action>();
        public Dictionary<string, Action> Subroutines { get; } = new Dictionary<string, Action>();

        /// <summary>
        /// Shared by all instances: new items get ResultsDrawProps for their results, Copy also
        /// uses EquationDrawProps, and Paint fills the background with ConsoleDrawProps.BackBrush,
        /// so ConsoleDrawProps must be set before the first Paint.
        /// </summary>
        public static DrawProps EquationDrawProps { get; set; }
        public static DrawProps ResultsDrawProps { get; set; }
        public static DrawProps ConsoleDrawProps { get; set; }

        public static BoxBrush HighlightBrush { get; set; }
        public static BoxPen HighlightPen { get; set; }
        public static BoxBrush ScrollBarBrush { get; set; }
        public static BoxPen DividerPen { get; set; }

        public static string ThousandSuffix { get; set; } = " thousand";
        public static string MillionSuffix { get; set; } = " million";
        public static string BillionSuffix { get; set; } = " billion";
        public static string TrillionSuffix { get; set; } = " trillion";
        public static string QuadrillionSuffix { get; set; } = " quadrillion";
        public static string QuintillionSuffix { get; set; } = " quintillion";

        /// <summary>
        /// SetMode raises BaseScientific alone, or BaseInteger plus one base event and one width
        /// event, then BaseChanged and BaseChange; the NumberFormat setter raises one event from
        /// each Disp group and then DispChanged.
        /// </summary>
        public event Action BaseScientific;
        public event Action BaseInteger;
        public event Action BaseBin;
        public event Action BaseDec;
        public event Action BaseHex;
        public event Action BaseBool;
        public event Action BaseByte;
        public event Action BaseWord;
        public event Action BaseDword;
        public event Action BaseQword;
        public event Action BaseChanged;
        public event EventHandler BaseChange;
        public event Action Changed;
        public event Action DispFix;
        public event Action DispFloat;
        public event Action DispSci;
        public event Action DispEng;
        public event Action DispAuto;
        public event Action DispPerfect;
        public event Action DispApprox;
        public event Action DispSigFig0;
        public event Action DispSigFig1;
        public event Action DispSigFig2;
        public event Action DispSigFig3;
        public event Action DispSigFig4;
        public event Action DispSigFig5;
        public event Action DispSigFig6;
        public event Action DispSigFig7;
        public event Action DispSigFig8;
        public event Action DispSigFig9;
        public event Action DispSigFig10;
        public event Action DispSigFig11;
        public event Action DispSigFig12;
        public event Action DispSigFig13;
        public event Action DispSigFig14;
        public event Action DispSigFig15;
        public event Action DispChanged;
        public event Action StatsAvailable;
        public event Action StatsUnavailable;
        public event Action StackSelected;
        public event Action StackNoSelect;
        public event Action EnsureParametersFailure;
        public event Func<StackBox, bool> PrePop;

        public void RaiseStackSelected()
        {
            StackSelected?.Invoke();
        }
        public void RaiseStackNoSelect()
        {
            StackNoSelect?.Invoke();
        }
        public void RaiseStatsAvailable()
        {
            StatsAvailable?.Invoke();
        }
        public void RaiseStatsUnavailable()
        {
            StatsUnavailable?.Invoke();
        }

        public bool IsScientific
        {
            get { return _modeScientific; }
        }
        /// <summary>
        /// In scientific mode the stack always reports 64 bits and base 10; the Raw properties read
        /// and write the stored integer-mode values without raising events or repainting.
        /// </summary>
        public int ModeBits
        {
            get { return _modeScientific ? 64 : _modeBits; }
        }
        public int ModeBitsRaw
        {
            get { return _modeBits; }
            set { _modeBits = value; }
        }
        public int ModeBase
        {
            get { return _modeScientific ? 10 : _modeBase; }
        }
        public int ModeBaseRaw
        {
            get { return _modeBase; }
            set { _modeBase = value; }
        }

        public MathResult.NumberFormat NumberFormat
        {
            get { return _numberFormat; }
            // Applies the format to every item already on the stack, then raises one event per
            // group: Fix or Float; Sci, Eng or Auto, with Scientific winning when both notation
            // flags are set; Perfect or Approx; then the precision event.
            set
            {
                _numberFormat = value;
                MathResult.StackNumberFormat = value;
                foreach (StackItem item in Child.OfType<StackItem>())
                    item.ChangeNumberFormat(value);
                (value.HasFlag(MathResult.NumberFormat.Fixed) ? DispFix : DispFloat)?.Invoke();
                (value.HasFlag(MathResult.NumberFormat.Scientific) ? DispSci : value.HasFlag(MathResult.NumberFormat.Engineering) ? DispEng : DispAuto)?.Invoke();
                (value.HasFlag(MathResult.NumberFormat.Perfect) ? DispPerfect : DispApprox)?.Invoke();
                // The masked precision bits index a 16-entry array, so they must be 0 to 15; e.g.
                // precision 4 raises DispSigFig4, and a larger value throws
                // IndexOutOfRangeException.
                new Action[] { DispSigFig0, DispSigFig1, DispSigFig2, DispSigFig3, DispSigFig4, DispSigFig5, DispSigFig6, DispSigFig7, DispSigFig8,
                    DispSigFig9, DispSigFig10, DispSigFig11, DispSigFig12, DispSigFig13, DispSigFig14, DispSigFig15 }[(int)(value & MathResult.NumberFormat.PrecisionMask)]?.Invoke();
                DispChanged?.Invoke();
                Invalidate();
            }
        }

        /// <summary>How far the items are scrolled down from the bottom position (0 = X just above the console), in whole pixels as documents store it.</summary>
        public float ScrollOffset
        {
            get { return _scrollOffset; }
            set
            {
                // Rounded to whole pixels, e.g. 12.6 becomes 13, and 12.5 becomes 12 because
                // Math.Round rounds halves to even; Dirty makes the next PrePaint re-clamp the
                // offset and lay the items out again.
                _scrollOffset = (float)Math.Round(value);
                Dirty = true;
                Invalidate();
            }
        }

        /// <summary>
        /// Skips the setter when the offset is already zero, so there is no relayout or repaint.
        /// </summary>
        public void ResetScroll()
        {
            if (_scrollOffset != 0)
                ScrollOffset = 0;
        }

        private BoxStackArray Items
        {
            get { return (BoxStackArray)Child; }
        }

        public int Count
        {
            get { return Child.Count; }
        }

        /// <summary>
        /// Level 0 is X, the last child; e.g. with 3 items level 0 maps to index 2 and level 2 to
        /// index 0. Levels at or past Count give null, so PeekY on a one-item stack is null.
        /// </summary>
        private StackItem Item(int level)
        {
            return level < Count ? (StackItem)Items[Count - 1 - level] : null;
        }

        /// <summary>
        /// Peek and PeekX return the same item.
        /// </summary>
        public StackItem Peek
        {
            get { return Item(0); }
        }
        public StackItem PeekX
        {
            get { return Item(0); }
        }
        public StackItem PeekY
        {
            get { return Item(1); }
        }
        public StackItem PeekZ
        {
            get { return Item(2); }
        }
        public StackItem PeekT
        {
            get { return Item(3); }
        }

        /// <summary>
        /// Clears any selection and scrolls back to offset 0, where X sits just above the console;
        /// the console text is not touched, so callers push a pending entry first.
        /// </summary>
        public void Push(StackItem item)
        {
            StackItem.Deselect(true);
            Child.Add(item);
            _scrollOffset = 0;
            Dirty = true;
            Changed?.Invoke();
            Invalidate();
        }

        public StackItem Pop()
        {
            return Pop(true);
        }

        public StackItem Pop(bool setLastX)
        {
            // Each PrePop handler is asked in turn, and the first that returns false cancels the
            // pop with null; GetInvocationList is used because invoking the multicast delegate
            // would return only the last handler's answer.
            if (PrePop != null)
                foreach (Func<StackBox, bool> allow in PrePop.GetInvocationList())
                    if (!allow(this))
                        return null;
            // Pending console text becomes X before popping, so typing 5 and then popping returns
            // the 5; text that does not parse refuses the pop with a beep and stays in the
            // console.
            if ((Console.Text.Length > 0) && !TryPushConsole())
            {
                Beep();
                return null;
            }
            if (Count == 0)
                return null;
            StackItem item = (StackItem)Items.Pop();
            // A selected item that leaves the stack is deselected, so the selection never refers
            // to an item that is no longer on it.
            if (item == StackItem.GetSelected())
                StackItem.Deselect(true);
            if (setLastX)
                LastX = item;
            Dirty = true;
            Changed?.Invoke();
            Invalidate();
            return item;
        }

        /// <summary>Parses the console into a StackItem and pushes it; beeps and keeps the text when it does not parse.</summary>
        public void PushConsole()
        {
            if (!TryPushConsole())
                Beep();
        }

        /// <summary>
        /// Any exception while parsing counts as a failed parse, and a failed parse returns false
        /// with the console text unchanged; on success the text is cleared before Push, whose
        /// Changed event then sees an empty console.
        /// </summary>
        private bool TryPushConsole()
        {
            MathValue eq;
            try
            {
                eq = Console.ConsoleValue();
            }
            catch
            {
                eq = null;
            }
            if (eq == null)
                return false;
            Console.Text = "";
            Push(new StackItem(eq, new MathResult(eq.Value, this, ResultsDrawProps)));
            return true;
        }

        /// <summary>
        /// Loops over a copied list, so children changing while each item's VariableWhere runs with
        /// this stack cannot break the enumeration.
        /// </summary>
        public void VariableWhere(string id)
        {
            foreach (StackItem item in Child.OfType<StackItem>().ToList())
                item.VariableWhere(id, this);
        }

        /// <summary>Pushes a pending console entry, then checks that there are enough items and that item i (0 = X) passes checks[i].</summary>
        private bool Ensure(Func<MathValue, bool>[] checks, bool quiet)
        {
            // An empty console skips parsing, and a failed parse makes ok false before Count is
            // compared; e.g. two checks with one item and an empty console fail before any check
            // runs. A console entry that parsed stays pushed even if the later checks fail.
            bool ok = ((Console.Text.Length == 0) || TryPushConsole()) && (Count >= checks.Length);
            // checks[i] receives item i's equation after StripDisplay; a null entry accepts any
            // item. Item(i) cannot be null here because Count is at least checks.Length.
            for (int i = 0; ok && (i < checks.Length); i++)
                ok = (checks[i] == null) || checks[i](Item(i).Equation.StripDisplay());
            if (!ok && !quiet)
            {
                Beep();
                EnsureParametersFailure?.Invoke();
            }
            return ok;
        }

        /// <summary>
        /// Every overload ends in Ensure. The count form applies the same check, or none, to the
        /// top count items, so EnsureParameters(2) only requires two items; the params overload
        /// always beeps and raises EnsureParametersFailure on failure.
        /// </summary>
        public bool EnsureParameters(int count, Func<MathValue, bool> check = null, bool quiet = false)
        {
            return Ensure(Enumerable.Repeat(check, count).ToArray(), quiet);
        }
        public bool EnsureParameters(params Func<MathValue, bool>[] checks)
        {
            return Ensure(checks, false);
        }
        public bool EnsureParameters(Func<MathValue, bool> x, bool quiet)
        {
            return Ensure(new[] { x }, quiet);
        }
        public bool EnsureParameters(Func<MathValue, bool> x, Func<MathValue, bool> y, Func<MathValue, bool> z, bool quiet)
        {
            return Ensure(new[] { x, y, z }, quiet);
        }
        public bool EnsureParameters(Func<MathValue, bool> x, Func<MathValue, bool> y, Func<MathValue, bool> z, Func<MathValue, bool> t, bool quiet)
        {
            return Ensure(new[] { x, y, z, t }, quiet);
        }

        /// <summary>Error feedback: Android's haptic feedback on the view.</summary>
        public static void Beep()
        {
            // Does nothing while no ParentControl is set.
            ParentControl?.PerformHapticFeedback(Android.Views.FeedbackConstants.VirtualKey);
        }

        /// <summary>
        /// Skips layout while nothing is dirty and the size is unchanged. Otherwise the console is
        /// sized to the full width with its bottom on the box bottom, each item is measured and
        /// added to _contentHeight, the offset is clamped, and the items are placed.
        /// </summary>
        public override void PrePaint(BoxGraphics g, BoxSizeF size)
        {
            if (!Dirty && (size.Width == LocalWidth) && (size.Height == LocalHeight))
                return;
            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = size.ToPointF();
            Console.PrePaint(g, new BoxSizeF(size.Width, Console.LocalHeight));
            Console.Translate(Console.LowerLeft, new PointF(0, LocalBottom));
            _contentHeight = 0;
            for (int i = 0; i < Count; i++)
            {
                Items[i].PrePaint(g, size);
                _contentHeight += Items[i].Height;
            }
            // The offset ranges from 0 to floor(content height minus console top); e.g. items
            // totalling 500 px over a console top at 320 allow 0 to 180, and content shorter than
            // the view gives a negative upper bound, so Max forces 0.
            _scrollOffset = Math.Max(0, Math.Min(_scrollOffset, (float)Math.Floor(_contentHeight - Console.Top)));
            float y = Console.Top + _scrollOffset;
            // Items are stacked from X (the last index) upward: each item's lower-left goes to y
            // and the next one starts at its top. A positive offset moves all items down, under
            // the console clip, and shows older items at the top.
            for (int i = Count - 1; i >= 0; i--)
            {
                Items[i].Translate(Items[i].LowerLeft, new PointF(0, y));
                y = Items[i].Top;
            }
            Dirty = false;
        }

        /// <summary>
        /// Items are clipped to the area above the console; the console is painted last, outside
        /// the clip.
        /// </summary>
        public override void Paint(BoxGraphics g)
        {
            PushMatrix(g);
            g.FillRectangle(ConsoleDrawProps.BackBrush, LocalLeft, LocalTop, LocalWidth, LocalHeight);
            g.EnableClipping(new BoxRectangleF(0, 0, LocalWidth, Console.Top));
            for (int i = 0; i < Count; i++)
                Items[i].Paint(g);
            g.DisableClipping();
            float view = Console.Top;
            // The bar appears only when the content is taller than the view; its height is view
            // squared over content, and its top runs from view minus height at offset 0 to 0 at
            // the largest offset. E.g. view 300 and content 600 give height 150, with the top at
            // 150, at 75 for offset 150, and at 0 for offset 300.
            if (_contentHeight > view)
            {
                float w = 3 * BoxGraphics.Density;
                float h = view * view / _contentHeight;
                g.FillRectangle(ScrollBarBrush, LocalRight - w, (view - h) * (1 - _scrollOffset / (_contentHeight - view)), w, h);
            }
            Console.Paint(g);
            PopMatrix(g);
        }

        /// <summary>Any change inside the stack repaints the whole stack (background, clipping, scroll bar).</summary>
        public override Box NotifyChildInvalidate(Box child)
        {
            return base.NotifyChildInvalidate(this);
        }

        /// <summary>
        /// Clicks at or below the console top go to the console in its own coordinates; a click
        /// above it that no item handles clears the selection and returns false.
        /// </summary>
        public override bool MouseClick(PointF pt)
        {
            if (pt.Y >= Console.Top)
                return Console.MouseClick(Console.Transform.InvertTransformPoint(pt));
            if (base.MouseClick(pt))
                return true;
            if (StackItem.GetSelected() != null)
                StackItem.Deselect(true);
            return false;
        }

        /// <summary>
        /// ParentControl must be set by the first press, when the handlers are attached; OnPanEnd
        /// applies the last delta before clearing _panning.
        /// </summary>
        public override bool MouseDown(PointF pt)
        {
            if (!_panBound)
            {
                ParentControl.OnPan += (sender, e) => Pan(e);
                ParentControl.OnPanEnd += (sender, e) =>
                {
                    Pan(e);
                    _panning = false;
                };
                _panBound = true;
            }
            _panning = true;
            _panStartOffset = _scrollOffset;
            return base.MouseDown(pt);
        }

        /// <summary>
        /// The new offset is the start offset minus DY, e.g. 100 minus 30 gives 70; the setter
        /// rounds it and the next PrePaint clamps it.
        /// </summary>
        private void Pan(MouseDeltaArgs e)
        {
            if (_panning && (e.DY != 0))
                ScrollOffset = _panStartOffset - e.DY;
        }

        /// <summary>
        /// Up returns the previous child, which is older and drawn higher; Down returns the next
        /// child, toward X. Left, Right, the ends of the stack and a src that is not a child give
        /// null.
        /// </summary>
        public override Box OnKeyDirection(KeyDirection dir, Box src)
        {
            for (int i = 0; i < Count; i++)
            {
                if (Items[i] != src)
                    continue;
                if ((dir == KeyDirection.Up) && (i > 0))
                    return Items[i - 1];
                if ((dir == KeyDirection.Down) && (i < Count - 1))
                    return Items[i + 1];
            }
            return null;
        }

        /// <summary>
        /// When a MathBox is selected, the key goes to it; otherwise the key selects part of X, its
        /// result for Right and its equation for any other direction, and an empty stack beeps.
        /// </summary>
        private static void MoveSelection(StackBox s, KeyDirection dir)
        {
            if (MathBox.GetSelected() != null)
                MathBox.GetSelected().OnKeyDirection(dir, null);
            else if (s.Peek != null)
                s.Peek.SelectSubItem(dir == KeyDirection.Right ? StackItem.SelectedSubItemTypeEnum.Result : StackItem.SelectedSubItemTypeEnum.Equation);
            else
            {
                Beep();
                return;
            }
            StackItem sel = StackItem.GetSelected();
            if ((sel == null) || (sel.Parent != s))
                return;
            // Positions come from the last layout. The offset changes just enough to bring a
            // selected item of this stack between the top edge and the console; e.g. an item whose
            // top is at -40 raises the offset by 40, and one whose bottom is 25 below the console
            // top lowers it by 25.
            if (sel.Top < 0)
                s.ScrollOffset -= sel.Top;
            else if (sel.Bottom > s.Console.Top)
                s.ScrollOffset -= sel.Bottom - s.Console.Top;
        }

        private static void SetMode(StackBox s, bool scientific, int modeBase, int bits)
        {
            // When the mode really changes while the console holds text, the text is pushed under
            // the old mode first; if it does not parse, the text remains and the change is
            // abandoned. Equal settings skip the push but still raise the events.
            if ((s.Console.Text.Length > 0) && ((scientific != s._modeScientific) || (modeBase != s._modeBase) || (bits != s._modeBits)))
            {
                s.PushConsole();
                if (s.Console.Text.Length > 0)
                    return;
            }
            s._modeScientific = scientific;
            s._modeBase = modeBase;
            s._modeBits = bits;
            if (scientific)
                s.BaseScientific?.Invoke();
            else
            {
                s.BaseInteger?.Invoke();
                (modeBase == 2 ? s.BaseBin : modeBase == 16 ? s.BaseHex : s.BaseDec)?.Invoke();
                (bits == 1 ? s.BaseBool : bits == 8 ? s.BaseByte : bits == 16 ? s.BaseWord : bits == 32 ? s.BaseDword : s.BaseQword)?.Invoke();
            }
            s.BaseChanged?.Invoke();
            s.BaseChange?.Invoke(s, EventArgs.Empty);
            s.Invalidate();
        }

        /// <summary>A copy of item x, keeping the display wrappers (factor, dms, polar) that Clone drops.</summary>
        private static StackItem Copy(StackItem x, StackBox s)
        {
            MathValue eq = x.Equation.Clone(EquationDrawProps);
            // Only the last return builds its result with this stack's mode; the dms and polar
            // copies build their results from the unwrapped value and ResultsDrawProps alone, and
            // a MathFactor copy is rewrapped and then goes to that last return.
            if (x.Equation is MathFactor)
                eq = new MathFactor(eq, EquationDrawProps);
            if (x.Equation is MathToDMS)
                return new StackItem(new MathToDMS(eq, EquationDrawProps), new MathResult(new MathDMS(eq.Value, ResultsDrawProps), ResultsDrawProps));
            if (x.Equation is MathToMagnitudePhase)
                return new StackItem(new MathToMagnitudePhase(eq, EquationDrawProps), new MathResult(MathToMagnitudePhase.IrrationalToEquation(eq.Value, ResultsDrawProps), ResultsDrawProps));
            if (x.Equation is MathToMagnitudePhaseD)
                return new StackItem(new MathToMagnitudePhaseD(eq, EquationDrawProps), new MathResult(MathToMagnitudePhaseD.IrrationalToEquation(eq.Value, ResultsDrawProps), ResultsDrawProps));
            return new StackItem(eq, new MathResult(eq.Value, s, ResultsDrawProps));
        }

        /// <summary>
        /// The action ignores a digit not valid in the current base, e.g. 2 in binary or A in
        /// decimal; Digit1's minimum of 2 means it is always accepted. A console that is exactly
        /// "0" is replaced rather than appended to.
        /// </summary>
        private static StackAction Digit(string digit, int minBase)
        {
            return (s =>
            {
                if (s.ModeBase < minBase)
                    return;
                if (s.Console.Text == "0")
                    s.Console.Text = digit;
                else
                    s.Console.Text += digit;
            });
        }

        /// <summary>
        /// No zero is added to a console that is exactly "0", nor in scientific mode straight after
        /// E or E-, so an exponent gets no leading zero; an empty console does accept it.
        /// </summary>
        public static StackAction Digit0 = (s =>
        {
            if ((s.Console.Text != "0") && !(s.IsScientific && (s.Console.Text.EndsWith("E") || s.Console.Text.EndsWith("E-"))))
                s.Console.Text += "0";
        });
        public static StackAction Digit1 = Digit("1", 2);
        public static StackAction Digit2 = Digit("2", 10);
        public static StackAction Digit3 = Digit("3", 10);
        public static StackAction Digit4 = Digit("4", 10);
        public static StackAction Digit5 = Digit("5", 10);
        public static StackAction Digit6 = Digit("6", 10);
        public static StackAction Digit7 = Digit("7", 10);
        public static StackAction Digit8 = Digit("8", 10);
        public static StackAction Digit9 = Digit("9", 10);
        public static StackAction DigitA = Digit("A", 16);
        public static StackAction DigitB = Digit("B", 16);
        public static StackAction DigitC = Digit("C", 16);
        public static StackAction DigitD = Digit("D", 16);
        public static StackAction DigitE = Digit("E", 16);
        public static StackAction DigitF = Digit("F", 16);

        /// <summary>
        /// Integer modes ignore this key. An empty console becomes 0 followed by the culture's
        /// separator, and a second separator is refused; because EE always adds one before E, an
        /// exponent can never get one.
        /// </summary>
        public static StackAction Decimal = (s =>
        {
            if (!s.IsScientific)
                return;
            var nfi = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
            if (s.Console.Text == "")
                s.Console.Text = "0" + nfi.NumberDecimalSeparator;
            else if (!s.Console.Text.Contains(nfi.NumberDecimalSeparator))
                s.Console.Text += nfi.NumberDecimalSeparator;
        });
        /// <summary>
        /// Adds at most one E per entry. A mantissa that parses gets the culture's separator and 0
        /// when it has no separator, e.g. 12 becomes 12.0E with "." as separator; an empty console
        /// becomes 1.0E, and other text, such as a lone minus sign, is left unchanged.
        /// </summary>
        public static StackAction EE = (s =>
        {
            if (!s.IsScientific)
                return;
            if (s.Console.Text.Contains("E"))
                return;
            var nfi = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
            double resultDouble;
            if (double.TryParse(s.Console.Text, out resultDouble))
            {
                if (!s.Console.Text.Contains(nfi.NumberDecimalSeparator))
                    s.Console.Text += nfi.NumberDecimalSeparator + "0";
                s.Console.Text += "E";
            }
            else if (s.Console.Text == "")
                s.Console.Text = "1" + nfi.NumberDecimalSeparator + "0E";
        });
        /// <summary>Deletes the last console character; with an empty console it drops X.</summary>
        public static StackAction Backspace = (s =>
        {
            // With an empty console, Pop() sets LastX to the dropped item.
            if (s.Console.Text.Length > 0)
                s.Console.Text = s.Console.Text.Substring(0, s.Console.Text.Length - 1);
            else if (s.Count > 0)
                s.Pop();
            else
                Beep();
        });
        public static StackAction Clear = (s =>
        {
            s.Console.Text = "";
        });
        /// <summary>Pushes the console, or with an empty console duplicates X.</summary>
        public static StackAction Enter = (s =>
        {
            // The duplicate is a new StackItem built by Copy, so the same object is never on the
            // stack twice.
            if (s.Console.Text.Length > 0)
                s.PushConsole();
            else if (s.Peek != null)
                s.Push(Copy(s.Peek, s));
            else
                Beep();
        });
        /// <summary>
        /// Pops through the array directly rather than through Pop: PrePop handlers are not asked,
        /// LastX and the console are kept, and no item becomes LastX. The ScrollOffset setter sets
        /// Dirty and repaints even when the offset is already 0.
        /// </summary>
        public static StackAction ClearStack = (s =>
        {
            if (StackItem.GetSelected() != null)
                StackItem.Deselect(true);
            while (s.Count > 0)
                s.Items.Pop();
            s.ScrollOffset = 0;
            s.Changed?.Invoke();
        });
        /// <summary>Undo: an X that the console can show goes back into the console; otherwise X is replaced by its operands.</summary>
        public static StackAction Explode = (s =>
        {
            StackItem x = s.Peek;
            // Refuses with a beep when the stack is empty or the console holds text, because the
            // first branch may put X's text into the console.
            if ((x == null) || (s.Console.Text.Length > 0))
            {
                Beep();
                return;
            }
            string text;
            // When the console can show X, X is popped without touching LastX and its text goes
            // into the console; a PrePop veto leaves both as they were.
            if (s.Console.CouldTrySetText(x.Equation, out text))
            {
                if (s.Pop(false) != null)
                    s.Console.Text = text;
                return;
            }
            // Otherwise X's parts are pushed in the order Explode gives them, so the last part
            // becomes X; e.g. parts a then b leave b in X and a in Y. Parts that are not MathValue
            // are dropped, and when none remain nothing is popped.
            List<MathValue> parts = x.Equation.Explode().OfType<MathValue>().ToList();
            if (parts.Count == 0)
            {
                Beep();
                return;
            }
            if (s.Pop(false) == null)
                return;
            foreach (MathValue part in parts)
                s.Push(new StackItem(part, new MathResult(part.Value, s, ResultsDrawProps)));
        });

        public static StackAction UpArrow = (s => MoveSelection(s, KeyDirection.Up));
        public static StackAction DownArrow = (s => MoveSelection(s, KeyDirection.Down));
        public static StackAction LeftArrow = (s => MoveSelection(s, KeyDirection.Left));
        public static StackAction RightArrow = (s => MoveSelection(s, KeyDirection.Right));

        /// <summary>
        /// Each action changes one setting and passes the other stored raw values unchanged;
        /// ModeScientific keeps base and width for the next integer mode.
        /// </summary>
        public static StackAction ModeScientific = (s => SetMode(s, true, s._modeBase, s._modeBits));
        public static StackAction ModeBin = (s => SetMode(s, false, 2, s._modeBits));
        public static StackAction ModeDec = (s => SetMode(s, false, 10, s._modeBits));
        public static StackAction ModeHex = (s => SetMode(s, false, 16, s._modeBits));
        public static StackAction ModeBool = (s => SetMode(s, false, s._modeBase, 1));
        public static StackAction ModeByte = (s => SetMode(s, false, s._modeBase, 8));
        public static StackAction ModeWord = (s => SetMode(s, false, s._modeBase, 16));
        public static StackAction ModeDword = (s => SetMode(s, false, s._modeBase, 32));
        public static StackAction ModeQword = (s => SetMode(s, false, s._modeBase, 64));

        public static StackAction Share = EverythingView.Share;
        public static StackAction OpenFile = EverythingView.OpenFile;
    }
}
