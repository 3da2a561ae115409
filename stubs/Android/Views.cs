// Stand-in for Android (Mono.Android): Android.Views and Android.Util; only what the app calls.
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public class View
    {
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        int invalidated;
        public void Invalidate() => Interlocked.Increment(ref invalidated);
        public void PostInvalidate() => Interlocked.Increment(ref invalidated);

        /// <summary>Stand-in only: how often the view asked to be drawn again, so the host knows when to draw a frame.</summary>
        public int InvalidateCount => invalidated;
        public void CancelPendingInputEvents() { }
        /// <summary>
        /// Nothing is performed here and true always comes back, while Android returns whether
        /// feedback was actually given.
        /// </summary>
        public bool PerformHapticFeedback(FeedbackConstants feedbackConstant) => true;

        /// <summary>As Android's: draws the view by calling OnDraw.</summary>
        public virtual void Draw(Canvas canvas) => OnDraw(canvas);
        protected virtual void OnDraw(Canvas canvas) { }
        public virtual bool OnTouchEvent(MotionEvent e) => false;
        public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;
    }

    public class Window
    {
        internal Window(Context context) { DecorView = new View(context); }
        public View DecorView { get; }
        /// <summary>
        /// Both arguments are ignored in this stub, while Android applies the flags to the window.
        /// </summary>
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    internal class HostWindowManager : IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display
    {
        internal Display() { }

        /// <summary>Fills the metrics from Host (the screen the host program chose).</summary>
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = Host.WidthPixels;
            outMetrics.HeightPixels = Host.HeightPixels;
            outMetrics.Density = Host.Density;
            outMetrics.Xdpi = Host.Xdpi;
            outMetrics.Ydpi = Host.Ydpi;
        }
    }

    public sealed class MotionEvent
    {
        float x, y;
        public MotionEventActions Action { get; private set; }
        public long EventTime { get; private set; }
        public float GetX() => x;
        public float GetY() => y;

        /// <summary>
        /// downTime and metaState are dropped, so unlike Android's event this one cannot report
        /// them.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
            => new MotionEvent { EventTime = eventTime, Action = action, x = x, y = y };
    }

    public class KeyEvent
    {
        readonly MetaKeyStates metaState;
        /// <summary>
        /// Only metaState is kept here, while Android's KeyEvent also records the times, action,
        /// key code and repeat count.
        /// </summary>
        public KeyEvent(long downTime, long eventTime, KeyEventActions action, Keycode code, int repeat, MetaKeyStates metaState) { this.metaState = metaState; }
        public bool HasNoModifiers => metaState == MetaKeyStates.None;
        public bool HasModifiers(MetaKeyStates modifiers) => metaState == modifiers;
    }

    public class ViewConfiguration
    {
        /// <summary>
        /// Fixed at 500 ms in this stub, while Android reads the timeout from the device's
        /// settings.
        /// </summary>
        public static int LongPressTimeout => 500;
    }

    public enum MotionEventActions
    {
        Down = 0, Up = 1, Move = 2
    }

    public enum KeyEventActions
    {
        Up = 1
    }

    [Flags]
    public enum MetaKeyStates
    {
        None = 0, ShiftOn = 1, CtrlOn = 0x1000
    }

    public enum Keycode
    {
        Back = 4, Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
        DpadUp = 19, DpadDown = 20, DpadLeft = 21, DpadRight = 22, A = 29, B = 30, C = 31, D = 32, E = 33, F = 34, Z = 54,
        Period = 56, Enter = 66, Del = 67, Minus = 69, Equals = 70, Slash = 76, Plus = 81, ForwardDel = 112,
        Numpad0 = 144, Numpad1 = 145, Numpad2 = 146, Numpad3 = 147, Numpad4 = 148, Numpad5 = 149, Numpad6 = 150, Numpad7 = 151,
        Numpad8 = 152, Numpad9 = 153, NumpadDivide = 154, NumpadMultiply = 155, NumpadSubtract = 156, NumpadAdd = 157,
        NumpadDot = 158, NumpadEnter = 160
    }

    public enum FeedbackConstants
    {
        VirtualKey = 1
    }

    public enum WindowFeatures
    {
        NoTitle = 1
    }

    [Flags]
    public enum WindowManagerFlags
    {
        NotFocusable = 8
    }

    [Flags]
    public enum SystemUiFlags
    {
        HideNavigation = 2, Fullscreen = 4, ImmersiveSticky = 0x1000
    }

    public enum StatusBarVisibility
    {
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public float Density { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }
    }
}
