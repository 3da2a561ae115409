// Stand-in for Android (Mono.Android, and FileProvider of the support library): only what the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;

namespace Android.Net
{
    public class Uri : Android.OS.IParcelable
    {
        readonly string uriString;
        Uri(string uriString) { this.uriString = uriString; }
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + string.Join("/", file.AbsolutePath.Split('/').Select(System.Uri.EscapeDataString)));

        public string Scheme
        {
            get
            {
                int i = uriString.IndexOf(':');
                return i > 0 && uriString.IndexOfAny(new[] { '/', '?', '#' }, 0, i) < 0 ? uriString.Substring(0, i) : null;
            }
        }

        /// <summary>The decoded path: after the scheme and authority, before query and fragment.</summary>
        public string Path
        {
            get
            {
                var p = Scheme == null ? uriString : uriString.Substring(Scheme.Length + 1);
                if (p.StartsWith("//")) p = p.IndexOf('/', 2) is int i && i >= 0 ? p.Substring(i) : "";
                return System.Uri.UnescapeDataString(p.Split('?', '#')[0]);
            }
        }

        public override string ToString() => uriString;
    }
}

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public class Bundle
    {
        internal readonly Dictionary<string, object> Map = new Dictionary<string, object>();
        public ICollection<string> KeySet() => Map.Keys;
        public object Get(string key) => Map.TryGetValue(key, out var value) ? value : null;
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always 34 in this stub, whereas Android reports the API level of the device the app
            /// runs on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21, UpsideDownCake = 34
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Does nothing in this stub, while Xamarin.Android updates the app's resource id values
        /// here.
        /// </summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.Support.V4.Content
{
    public class FileProvider
    {
        /// <summary>The Uri of the file itself (a file: Uri), so the host can read what is shared.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Android.Net.Uri.FromFile(file);
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string pathname) { Path = pathname; }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        public void DeleteOnExit() => AppDomain.CurrentDomain.ProcessExit += (sender, e) => System.IO.File.Delete(Path);
    }
}

namespace Java.Lang
{
    public static class JavaSystem
    {
        public static void Exit(int status) => Android.App.Host.Exit(status);
    }
}

// Namespaces the app only imports; a namespace exists for a using only when it holds a type.
namespace Android.Widget { internal class StandIn { } }
namespace Android.Webkit { internal class StandIn { } }
namespace Android.Text.Method { internal class StandIn { } }
namespace Android.Database { internal class StandIn { } }
namespace Android.Provider { internal class StandIn { } }
namespace Android.Media { internal class StandIn { } }
