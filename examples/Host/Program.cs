/*
 * Runs the RPN calculator's MainActivity headlessly. It reads one command per line from standard
 * input, turns the command into an action, runs the action on the calling thread, and then pumps a
 * private message loop until the app is idle. MainLoop stands in for the main looper: Start
 * installs it, creates and resumes the activity, and waits. WaitIdle alternates running posted
 * work with drawing frames into a throwaway bitmap whenever the view's invalidate count has moved.
 * Dialogs and started intents reach the host through Host events hooked once in the static
 * constructor. These events log them and keep the request code for a later "pick".
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using RPNCalculatorAndroid;

namespace RPNCalculatorHost
{
    // Does the Android host's part and no more: a main thread with a message loop, the screen, the activity's life cycle,
    // touches, keys, dialogs and the intents the app starts.
    // Usage: RPNCalculatorHost [--width W --height H --density D] [--data DIR] [FILE-to-open], then commands on standard input:
    // tap X Y | hold X Y | drag X1 Y1 X2 Y2 | key NAME [shift|ctrl] | dialog BUTTON | open FILE | pick FILE | pause | resume | restart | draw FILE.png
    public class Program
    {
        /// <summary>The main thread's message queue (Android's main looper): Post queues work, RunOne runs the next.</summary>
        class MainLoop : SynchronizationContext
        {
            /// <summary>
            /// Thread-safe and unbounded, so work can be posted from any thread; it only runs when
            /// RunOne takes it.
            /// </summary>
            readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

            /// <summary>
            /// Wraps the callback with its state so that the queue holds plain actions.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

            public bool RunOne(int timeout)
            {
                // Blocks for up to timeout milliseconds; false means nothing was posted in that
                // time, and Step then considers drawing a frame.
                if (!queue.TryTake(out var work, timeout)) return false;
                work();
                return true;
            }
        }

        static readonly MainLoop loop = new MainLoop();
        /// <summary>
        /// Every dialog shown since the last Start, in the order shown; OpenDialog takes the latest
        /// one still showing.
        /// </summary>
        static readonly List<AlertDialog> dialogs = new List<AlertDialog>();
        static MainActivity activity;
        public static MainActivity Activity => activity;
        /// <summary>
        /// Request code of the last activity started for a result; one "pick" consumes it.
        /// </summary>
        static int? pendingRequest;
        /// <summary>
        /// The content view's InvalidateCount when the last frame was drawn; Start sets it to -1 to
        /// mark that nothing is drawn yet.
        /// </summary>
        static int drawnAt;
        /// <summary>
        /// Whether the view was Loaded when that frame was drawn; WaitIdle needs a frame drawn
        /// while loaded.
        /// </summary>
        static bool drawnLoaded;

        public static EverythingView Everything => activity.ContentView as EverythingView;
        /// <summary>
        /// A showing dialog without buttons is not counted, so it neither takes the back key nor
        /// ends WaitIdle early.
        /// </summary>
        public static AlertDialog OpenDialog => dialogs.LastOrDefault(d => d.IsShowing && d.Buttons.Any());
        static long Now => Environment.TickCount64;

        static Program()
        {
            // Subscribed once per process, before Main runs, so dialogs from every activity that
            // Start creates are recorded. Newlines in the message are escaped to keep each event
            // on one output line.
            Host.DialogShown += dialog =>
            {
                dialogs.Add(dialog);
                Console.WriteLine($"dialog: {dialog.Title} | {dialog.Message?.Replace("\n", "\\n")} | {string.Join(", ", dialog.Buttons)}");
            };
            Host.ActivityStarted += (intent, requestCode) =>
            {
                // A negative code means a plain start, which leaves any earlier pending request in
                // place.
                if (requestCode >= 0) pendingRequest = requestCode;
                Console.WriteLine("intent: " + Describe(intent) + (requestCode >= 0 ? " (for result " + requestCode + ")" : ""));
            };
        }

        public static void Main(string[] args)
        {
            string file = null;
            // Each option consumes the argument after it; any other argument is taken as the file,
            // and the last such argument wins.
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--width": Host.WidthPixels = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--height": Host.HeightPixels = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    // Density is a scale over the 160 dpi baseline, so both dpi fields follow it:
                    // a density of 2.5 gives 400 dpi.
                    case "--density": Host.Density = F(args[++i]); Host.Xdpi = Host.Ydpi = Host.Density * 160; break;
                    // Made absolute once, at start-up.
                    case "--data": Host.DataPath = System.IO.Path.GetFullPath(args[++i]); break;
                    default: file = args[i]; break;
                }
            }

            Start(file);

            string line;
            // Runs until standard input ends; each command runs to idle before the next line is
            // read, so commands never overlap.
            while ((line = Console.ReadLine()) != null)
                if (!Execute(line)) Console.WriteLine("unknown command or bad arguments: " + line);
        }

        /// <summary>Runs one command line and waits until the app is idle; false for an unknown command.</summary>
        public static bool Execute(string line)
        {
            // Runs of spaces collapse; a blank line counts as a handled command that does nothing.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            Action command;
            try
            {
                // rest is everything after the command word, trimmed, so file names and button
                // labels may contain spaces: "dialog Not now" gives rest "Not now".
                command = Parse(words, line.Trim().Substring(words[0].Length).Trim());
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                // Bad numbers, unknown key names, missing words (array index past the end) and the
                // explicit ArgumentException all end here and make the line an unknown command.
                command = null;
            }
            if (command == null) return false;
            // The action runs synchronously; whatever it posts runs in WaitIdle.
            command();
            WaitIdle();
            return true;
        }

        static Action Parse(string[] w, string rest)
        {
            // Only pause, resume and restart may stand alone; every other command needs at least
            // one word after it.
            if (rest.Length == 0 && w[0] != "pause" && w[0] != "resume" && w[0] != "restart") throw new ArgumentException();
            switch (w[0])
            {
                case "tap":
                {
                    float x = F(w[1]), y = F(w[2]);
                    return () =>
                    {
                        // Both events share the down time so that the view sees one gesture; no
                        // posted work runs between them.
                        long down = Now;
                        Touch(down, MotionEventActions.Down, x, y);
                        Touch(down, MotionEventActions.Up, x, y);
                    };
                }
                case "hold":
                {
                    float x = F(w[1]), y = F(w[2]);
                    return () =>
                    {
                        long down = Now;
                        Touch(down, MotionEventActions.Down, x, y);
                        // Keeps running posted work with the finger down for 100 ms past the
                        // long-press timeout, so whatever the view scheduled for that delay can
                        // run before the Up.
                        Pump(ViewConfiguration.LongPressTimeout + 100);
                        Touch(down, MotionEventActions.Up, x, y);
                    };
                }
                case "drag":
                {
                    float x1 = F(w[1]), y1 = F(w[2]), x2 = F(w[3]), y2 = F(w[4]);
                    return () =>
                    {
                        long down = Now;
                        Touch(down, MotionEventActions.Down, x1, y1);
                        // Five evenly spaced moves, the last landing on the end point: from (0,0)
                        // to (100,50) they are (20,10), (40,20), (60,30), (80,40), (100,50).
                        for (int i = 1; i <= 5; i++) Touch(down, MotionEventActions.Move, x1 + (x2 - x1) * i / 5, y1 + (y2 - y1) * i / 5);
                        Touch(down, MotionEventActions.Up, x2, y2);
                    };
                }
                case "key":
                {
                    var code = Enum.Parse<Keycode>(w[1], true);
                    // The third word must be exactly "shift" or "ctrl"; anything else throws,
                    // which makes the command unknown, and words after the third are ignored.
                    var meta = w.Length < 3 ? MetaKeyStates.None : w[2] == "shift" ? MetaKeyStates.ShiftOn : w[2] == "ctrl" ? MetaKeyStates.CtrlOn : throw new ArgumentException();
                    // Only a key-up event reaches the activity; no key-down is sent.
                    return () =>
                    {
                        if (code == Keycode.Back && OpenDialog != null) OpenDialog.PressBack();   // the open dialog takes the back key
                        else activity.OnKeyUp(code, new KeyEvent(Now, Now, KeyEventActions.Up, code, 0, meta));
                    };
                }
                case "dialog":
                    return () =>
                    {
                        // The whole rest is the button label; with no open dialog, or no such
                        // button, a message is printed, but the command still counts as handled.
                        if (OpenDialog?.Press(rest) != true) Console.WriteLine("no open dialog with the button " + rest);
                    };
                case "open":
                {
                    var uri = FileUri(rest);
                    // Delivered to the running activity as a new intent, without restarting it.
                    return () => activity.PerformNewIntent(new Intent(Intent.ActionView, uri));
                }
                case "pick":
                {
                    var uri = FileUri(rest);
                    return () =>
                    {
                        // Answers only the most recent request, and only once; a second "pick"
                        // without a new request just prints the message.
                        if (pendingRequest is int requestCode)
                        {
                            pendingRequest = null;
                            activity.PerformActivityResult(requestCode, Result.Ok, new Intent().SetData(uri));
                        }
                        else Console.WriteLine("no activity waits for a result");
                    };
                }
                case "pause": return () => activity.PerformPause();
                case "resume": return () => activity.PerformResume();
                case "restart":
                    return () =>
                    {
                        // The old activity is only paused; Start then builds a fresh one with no
                        // intent, so the file opened at launch is not opened again.
                        activity.PerformPause();
                        Start((Intent)null);
                    };
                case "draw": return () => Draw(rest);
                default: return null;
            }
        }

        /// <summary>Starts a fresh MainActivity on the main loop, opening FILE when given.</summary>
        public static void Start(string file)
        {
            // Same VIEW intent with a file URI as the "open" command sends.
            Start(file == null ? null : new Intent(Intent.ActionView, FileUri(file)));
        }

        static void Start(Intent intent)
        {
            // Installed on the calling thread at every start, so work the activity posts through
            // SynchronizationContext lands in loop.
            SynchronizationContext.SetSynchronizationContext(loop);
            // Dialogs of the previous activity are forgotten, so OpenDialog sees only the new
            // activity's dialogs.
            dialogs.Clear();
            activity = new MainActivity();
            drawnAt = -1;
            if (intent != null) activity.Intent = intent;
            // No saved state, so this is a fresh create followed by resume, as on a first launch.
            activity.PerformCreate(null);
            activity.PerformResume();
            WaitIdle();
        }

        static void Touch(long downTime, MotionEventActions action, float x, float y)
        {
            // Sent to the content view even while a dialog is open.
            activity.ContentView.OnTouchEvent(MotionEvent.Obtain(downTime, Now, action, x, y, MetaKeyStates.None));
        }

        static void Draw(string file)
        {
            // RGB565 has no alpha channel; PNG is lossless, so the quality argument has no effect.
            var bitmap = Bitmap.CreateBitmap(Host.WidthPixels, Host.HeightPixels, Bitmap.Config.Rgb565);
            activity.ContentView.Draw(new Canvas(bitmap));
            using (var stream = File.Create(file)) bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
        }

        /// <summary>Runs posted work for this long.</summary>
        static void Pump(int milliseconds)
        {
            // Each Step waits at most the remaining time, never less than 1 ms, so the pump ends
            // close to its deadline.
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < milliseconds) Step((int)Math.Max(1, milliseconds - clock.ElapsedMilliseconds));
        }

        /// <summary>Runs the next posted work, or else draws a frame if the view asked for one (as Android's display does,
        /// and the boxes learn their places when drawn); false when there was nothing to do.</summary>
        static bool Step(int timeout)
        {
            // Posted work comes first; a frame is drawn only when the queue stayed empty for the
            // whole timeout.
            if (loop.RunOne(timeout)) return true;
            var view = activity.ContentView;
            // An unchanged count means nothing was invalidated since the last frame.
            if (view.InvalidateCount == drawnAt) return false;
            drawnAt = view.InvalidateCount;
            // Recorded before drawing, as the state this frame shows.
            drawnLoaded = Everything.Loaded;
            // The bitmap is discarded; only the side effects of drawing matter here.
            view.Draw(new Canvas(Bitmap.CreateBitmap(Host.WidthPixels, Host.HeightPixels, Bitmap.Config.Rgb565)));
            return true;
        }

        /// <summary>Runs posted work and draws frames until the app is idle: nothing to do for 100 ms while the view is loaded
        /// and drawn since, or a dialog waits for an answer.</summary>
        static void WaitIdle()
        {
            var quiet = Stopwatch.StartNew();
            var total = Stopwatch.StartNew();
            // Ends after 100 ms without any work or frame, once the view is loaded and was drawn
            // while loaded, or once a dialog with buttons is showing. For example, a shown error
            // dialog ends the wait even if the view never loads.
            while (quiet.ElapsedMilliseconds < 100 || !(Everything.Loaded && drawnLoaded || OpenDialog != null))
            {
                // If the view stops being loaded, the earlier frame no longer counts, and a new
                // frame must be drawn after it loads again.
                if (!Everything.Loaded) drawnLoaded = false;
                // Any work run or frame drawn restarts the quiet clock.
                if (Step(20)) quiet.Restart();
                // Caps the wait at 30 s, so an app that never settles does not block the host; the
                // command still counts as handled.
                if (total.ElapsedMilliseconds > 30000)
                {
                    Console.WriteLine("(the app did not become idle within 30 s)");
                    return;
                }
            }
        }

        static string Describe(Intent intent)
        {
            // The action always comes first; other fields appear only when set.
            var parts = new List<string> { "action=" + intent.Action };
            if (intent.Type != null) parts.Add("type=" + intent.Type);
            if (intent.Data != null) parts.Add("data=" + intent.Data);
            if (intent.Categories.Count > 0) parts.Add("categories=" + string.Join(",", intent.Categories));
            if (intent.Flags != 0) parts.Add("flags=" + intent.Flags);
            foreach (var key in intent.Extras.KeySet())
            {
                var value = intent.Extras.Get(key);
                // A nested intent is described recursively in braces and a string array is joined
                // in brackets; other values use their string form.
                parts.Add("extra " + key + "=" + (value is Intent inner ? "{" + Describe(inner) + "}" : value is string[] list ? "[" + string.Join(", ", list) + "]" : value));
            }
            return string.Join(" ", parts);
        }

        static Android.Net.Uri FileUri(string path) => Android.Net.Uri.FromFile(new Java.IO.File(path));

        /// <summary>
        /// Invariant culture, so "1.5" parses the same under every locale.
        /// </summary>
        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }
}
