// Stand-in for Android (Mono.Android): Android.App; only what the app calls, plus the Host hooks of this stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>Stand-in only: what the Android host would supply; set by the host program and by tests.</summary>
    public static class Host
    {
        public static string DataPath { get; set; } = System.IO.Path.GetFullPath("data");
        public static string AssetsPath { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets");
        public static int WidthPixels { get; set; } = 1080;
        public static int HeightPixels { get; set; } = 1920;
        public static float Density { get; set; } = 2.625f;
        public static float Xdpi { get; set; } = 420;
        public static float Ydpi { get; set; } = 420;

        /// <summary>An AlertDialog or ProgressDialog was shown.</summary>
        public static event Action<AlertDialog> DialogShown;

        /// <summary>The app started an activity: the intent and the request code (-1 without a result).</summary>
        public static event Action<Intent, int> ActivityStarted;

        /// <summary>What JavaSystem.Exit does: ends the process, as on Android; a host or test may set it to observe the exit instead.</summary>
        public static Action<int> Exit { get; set; } = Environment.Exit;

        internal static void Show(AlertDialog dialog) => DialogShown?.Invoke(dialog);
        internal static void Start(Intent intent, int requestCode) => ActivityStarted?.Invoke(intent, requestCode);
    }

    public enum Result
    {
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
        public bool Immersive { get; set; }
    }

    public static class Application
    {
        /// <summary>The last created activity.</summary>
        public static Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        readonly SynchronizationContext uiContext = SynchronizationContext.Current;

        public Activity()
        {
            Window = new Window(this);
            RequestedOrientation = GetType().GetCustomAttribute<ActivityAttribute>()?.ScreenOrientation ?? ScreenOrientation.Unspecified;
            // In this stub Application.Context is the activity created last. On Android it is the
            // application's own context, which is not an activity.
            Application.Context = this;
        }

        public Intent Intent { get; set; } = new Intent(Intent.ActionMain);
        public Window Window { get; }
        public IWindowManager WindowManager { get; } = new HostWindowManager();
        public ScreenOrientation RequestedOrientation { get; set; }

        /// <summary>Stand-in only: the view given to SetContentView.</summary>
        public View ContentView { get; private set; }

        public bool RequestWindowFeature(WindowFeatures featureId) => true;
        public void SetContentView(View view) => ContentView = view;

        /// <summary>Preferences kept in DataPath/shared_prefs/{activity class}.xml, as Android keeps them.</summary>
        public ISharedPreferences GetPreferences(FileCreationMode mode) => SharedPreferences.Get(System.IO.Path.Combine(Host.DataPath, "shared_prefs", GetType().Name + ".xml"));

        /// <summary>Runs the action now when on the UI thread (or there is none), else posts it there.</summary>
        public void RunOnUiThread(Action action)
        {
            if (uiContext == null || SynchronizationContext.Current == uiContext) action();
            else uiContext.Post(_ => action(), null);
        }

        public void StartActivityForResult(Intent intent, int requestCode) => Host.Start(intent, requestCode);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;

        // Stand-in only: what Android's framework calls.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public class AlertDialog
    {
        readonly List<(string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new List<(string, EventHandler<DialogClickEventArgs>)>();
        bool cancelable = true;

        protected AlertDialog(Context context) { Window = new Window(context); }

        public Window Window { get; }
        public bool IsShowing { get; private set; }
        public void SetMessage(string message) => Message = message;
        public void SetCancelable(bool flag) => cancelable = flag;
        public void Show() { IsShowing = true; Host.Show(this); }
        public void Dismiss() => IsShowing = false;
        public event EventHandler CancelEvent;

        // Stand-in only: what the host shows and presses.
        public string Title { get; private set; }
        public string Message { get; private set; }
        public IEnumerable<string> Buttons => buttons.Select(b => b.Text);

        /// <summary>Stand-in only: clicks the button with this text (runs its handler, then dismisses); false if there is none.</summary>
        public bool Press(string buttonText)
        {
            var button = buttons.Find(b => b.Text == buttonText);
            if (button.Text == null) return false;
            button.Handler?.Invoke(this, new DialogClickEventArgs());
            Dismiss();
            return true;
        }

        /// <summary>Stand-in only: what the back key does to a dialog; a cancelable one runs its cancel handlers, then dismisses.</summary>
        public void PressBack()
        {
            if (!cancelable) return;
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        public class Builder
        {
            readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.cancelable = cancelable; return this; }
            /// <summary>
            /// Positive, negative and neutral buttons all go into one list here, so calling the
            /// same setter twice adds a second button. Android's builder keeps one button of each
            /// kind and replaces it.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(text, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(text, handler);

            Builder Add(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.buttons.Add((text, handler));
                return this;
            }

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
        public bool Indeterminate { get; set; }
    }
}
