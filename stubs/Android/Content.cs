// Stand-in for Android (Mono.Android): Android.Content, .PM and .Res; only what the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public abstract class Context
    {
        /// <summary>DataPath/cache, created when asked for.</summary>
        public Java.IO.File CacheDir => new Java.IO.File(Directory.CreateDirectory(System.IO.Path.Combine(Host.DataPath, "cache")).FullName);
        public PackageManager PackageManager => new PackageManager(this);
        /// <summary>
        /// Here the name is the lower-cased namespace of the context's type, whereas Android
        /// returns the package name the app was built with.
        /// </summary>
        public string PackageName => GetType().Namespace.ToLowerInvariant();
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public AssetManager Assets { get; } = new AssetManager();
        public virtual void StartActivity(Intent intent) => Host.Start(intent, -1);
    }

    /// <summary>
    /// Unlike Android's resolver, this one opens no content: Uris through providers; any Uri that
    /// is not file: is read as a local path.
    /// </summary>
    public class ContentResolver
    {
        /// <summary>Opens the file a file: Uri (or a plain path) names.</summary>
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Scheme == "file" ? uri.Path : uri.ToString());
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public ICollection<string> Categories { get; } = new List<string>();
        public Bundle Extras { get; } = new Bundle();

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
        public Intent SetType(string type) { Type = type; Data = null; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.Get(name) is bool b ? b : defaultValue;
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        Intent Put(string name, object value)
        {
            Extras.Map[name] = value;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).Put(ExtraIntent, target).Put(ExtraTitle, title);
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }

    /// <summary>One instance per file, as Android's; kept as Android's XML: &lt;map&gt;&lt;string name="key"&gt;value&lt;/string&gt;...</summary>
    internal class SharedPreferences : ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly string file;
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        SharedPreferences(string file)
        {
            this.file = file;
            if (File.Exists(file))
                foreach (var e in XElement.Load(file).Elements("string")) values[(string)e.Attribute("name")] = e.Value;
        }

        internal static SharedPreferences Get(string file)
        {
            lock (open)
            {
                if (!open.TryGetValue(file, out var p)) open[file] = p = new SharedPreferences(file);
                return p;
            }
        }

        public string GetString(string key, string defValue)
        {
            lock (values) return values.TryGetValue(key, out var v) ? v : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, string> changes = new Dictionary<string, string>(); // null: remove
            public Editor(SharedPreferences prefs) { this.prefs = prefs; }
            public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor Remove(string key) { changes[key] = null; return this; }

            /// <summary>
            /// Writes the whole file at once and always returns true; an I/O error throws from
            /// here, whereas Android's commit returns false.
            /// </summary>
            public bool Commit()
            {
                lock (prefs.values)
                {
                    foreach (var c in changes)
                        if (c.Value == null) prefs.values.Remove(c.Key); else prefs.values[c.Key] = c.Value;
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(prefs.file));
                    new XElement("map", prefs.values.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value))).Save(prefs.file);
                }
                changes.Clear();
                return true;
            }
        }
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1, NoHistory = 0x40000000
    }

    public class ActivityNotFoundException : Exception
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1, Landscape = 0, Portrait = 1
    }

    public enum PackageInfoFlags
    {
    }

    /// <summary>
    /// GetPackageInfo ignores both of its arguments and never throws for an unknown package name,
    /// unlike Android, which throws NameNotFoundException.
    /// </summary>
    public class PackageManager
    {
        readonly Context context;
        internal PackageManager(Context context) { this.context = context; }

        /// <summary>The version code is the major version of the app's assembly.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { VersionCode = context.GetType().Assembly.GetName().Version.Major };
    }

    public class PackageInfo
    {
        public int VersionCode;
    }
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        /// <summary>Opens Host.AssetsPath/fileName.</summary>
        public Stream Open(string fileName) => File.OpenRead(System.IO.Path.Combine(Host.AssetsPath, fileName));
    }
}
