/*
 * A pressable key that draws its face child, a border, an optional folded corner and a disabled
 * overlay, and turns pointer events into click or long-press actions. MouseDown records the press
 * time and highlights the face. MouseUp removes the highlight, compares the elapsed ticks with
 * Android's long-press timeout, and runs the long-press actions immediately. MouseClick checks the
 * flag that MouseUp set and runs click actions only after a short press. Either kind of action
 * runs the plain, stack and macro handlers in that order, inside a TimeoutTimer scope.
 */
using System;
using System.Drawing;

namespace RPNCalculator
{
    // A key: its face is the first child; a press shorter than LongPressTimeout clicks, a longer one long-presses
    public class ButtonBox : Box
    {
        private DrawProps _draw;
        /// <summary>
        /// The DrawProps passed to the label face; SetPressed rewrites its back brush, and _draw
        /// supplies both the highlight and the normal colors.
        /// </summary>
        private DrawProps _face;
        private StackBox _stack;
        private MacroBox _macro;
        private bool _enabled = true;
        /// <summary>
        /// Set by MouseUp and read by MouseClick, so a press that already fired a long press does
        /// not also click.
        /// </summary>
        private bool _longPressed;
        private long _downTime;

        private ButtonBox(DrawProps draw, StackBox stack, MacroBox macro)
        {
            _draw = draw;
            _face = DrawProps.Create(draw);
            _stack = stack;
            _macro = macro;
        }

        public ButtonBox(string label, DrawProps draw, StackBox stack)
            : this(label, draw, stack, null)
        { }

        public ButtonBox(string label, DrawProps draw, StackBox stack, MacroBox macro)
            : this(draw, stack, macro)
        {
            // The label shares _face, so changes to the pressed brush show on the key face.
            Child.Add(new LabelBox(label, LabelBox.HorizontalAlignment.Fit, LabelBox.VerticalAlignment.Fit, _face));
        }

        public ButtonBox(string label, string superscript, string subscript, string parameter, DrawProps draw, StackBox stack, MacroBox macro)
            : this(draw, stack, macro)
        {
            Child.Add(new LabelBox(label, superscript, subscript, parameter, LabelBox.HorizontalAlignment.Fit, LabelBox.VerticalAlignment.Fit, _face));
        }

        public ButtonBox(Box child, DrawProps draw, StackBox stack, MacroBox macro)
            : this(draw, stack, macro)
        {
            // A MathBox is wrapped in a fitted label that uses _face; any other box is added
            // unchanged and does not share _face.
            Child.Add(child is MathBox ? new LabelBox((MathBox)child, LabelBox.HorizontalAlignment.Fit, LabelBox.VerticalAlignment.Fit, _face) : child);
        }

        public event Action Click, LongPress;
        public event StackBox.StackAction Click_Stack, LongPress_Stack;
        public event MacroBox.MacroAction Click_Macro, LongPress_Macro;
        public event Action OnEnabled, OnDisabled, OnEnableChanged;

        /// <summary>
        /// Lets a disabled key still take presses and run long-press actions; MouseClick still
        /// blocks clicks while disabled.
        /// </summary>
        public bool EnableLongPressWhileDisabled { get; set; }

        public bool PageFoldover { get; set; }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                // An unchanged value raises no events and causes no repaint.
                if (_enabled == value)
                    return;
                _enabled = value;
                if (_enabled)
                    OnEnabled?.Invoke();
                else
                    OnDisabled?.Invoke();
                OnEnableChanged?.Invoke();
                Invalidate();
            }
        }

        public override void PrePaint(BoxGraphics g, BoxSizeF size)
        {
            // Layout is skipped only when nothing is dirty and the size matches the last layout.
            if (!Dirty && size.Width == LocalWidth && size.Height == LocalHeight)
                return;
            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = size.ToPointF();
            // Only the first child is laid out and painted; it gets the full key size.
            Child[0].PrePaint(g, size);
            Dirty = false;
        }

        public override void Paint(BoxGraphics g)
        {
            PushMatrix(g);
            g.FillRectangle(_face.BackBrush, LocalBounds);
            Child[0].Paint(g);
            if (PageFoldover)
            {
                // The fold's legs are a quarter of the shorter side, e.g. an 80×40 key gets a
                // triangle of 10 in the lower-right corner.
                float s = Min(LocalWidth, LocalHeight) / 4;
                g.FillTriangle(_draw.BorderBrush, LocalRight - s, LocalBottom, LocalRight, LocalBottom - s, LocalRight, LocalBottom);
            }
            g.DrawRectangle(_draw.BorderPen, LocalBounds);
            // The disabled overlay is drawn last, over the face and the border.
            if (!_enabled)
                g.FillDisableRectangle(LocalBounds, _draw);
            PopMatrix(g);
        }

        private void SetPressed(bool pressed)
        {
            _face.BackBrush = pressed ? _draw.HighlightBrush : _draw.BackBrush;
            Invalidate();
        }

        public override bool MouseDown(PointF pt)
        {
            // Returning false leaves the press unclaimed, with no highlight and no recorded time.
            if (!_enabled && !EnableLongPressWhileDisabled)
                return false;
            MouseDownTarget = this;
            _downTime = Environment.TickCount64;
            _longPressed = false;
            SetPressed(true);
            return true;
        }

        public override void MouseUp()
        {
            SetPressed(false);
            // Both values are in milliseconds: for a timeout of T ms, any hold of T ms or more
            // counts as long.
            _longPressed = Environment.TickCount64 - _downTime >= Android.Views.ViewConfiguration.LongPressTimeout;
            if (_longPressed && (_enabled || EnableLongPressWhileDisabled))
                Run(LongPress, LongPress_Stack, LongPress_Macro);
            base.MouseUp();
        }

        public override bool MouseClick(PointF pt)
        {
            // A disabled key never clicks, even when EnableLongPressWhileDisabled lets it
            // long-press.
            if (!_enabled || _longPressed)
                return false;
            Run(Click, Click_Stack, Click_Macro);
            return true;
        }

        private void Run(Action action, StackBox.StackAction stackAction, MacroBox.MacroAction macroAction)
        {
            IrrationalNumber.TimeoutTimer.BeginScope(); // a key's work gets TimeoutTimer's 5 s (integrals, factoring, layout loops)
            try
            {
                action?.Invoke();
                stackAction?.Invoke(_stack);
                macroAction?.Invoke(_macro);
            }
            finally
            {
                // Because this is in a finally block, the scope ends even when a handler throws,
                // so BeginScope and EndScope stay paired.
                IrrationalNumber.TimeoutTimer.EndScope();
            }
        }
    }
}
