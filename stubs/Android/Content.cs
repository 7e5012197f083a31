// Stand-in for Android: Android.Content (Context, Intent, DialogClickEventArgs),
// Android.Content.PM (PackageManager, PackageInfo, ConfigChanges, Permission) and
// Android.Manifest.Permission. The package name, version and permissions come from the app's
// Properties/AndroidManifest.xml in its output folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    /// <summary>
    /// What the app reaches through a context: system services, the package manager, the
    /// device's folders and the main looper.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string AccountService = "account";
        public const string ConnectivityService = "connectivity";
        public const string LayoutInflaterService = "layout_inflater";
        public const string LocationService = "location";

        public Java.Lang.Object GetSystemService(string name)
        {
            return Device.Current.GetSystemService(this, name);
        }

        public PackageManager PackageManager => Device.Current.PackageManager;

        public string PackageName => AppManifest.Current.PackageName;

        public Java.IO.File CacheDir => new Java.IO.File(Device.Current.CacheDirectory);

        public Java.IO.File FilesDir => new Java.IO.File(Device.Current.FilesDirectory);

        public Looper MainLooper => Device.Current.MainLooper;

        public Context ApplicationContext => Device.Current.Application;

        /// <summary>A permission is granted when the manifest asks for it.</summary>
        public Permission CheckSelfPermission(string permission)
        {
            // Granted whenever the manifest lists the permission, unlike Android, where a
            // dangerous permission is granted only after the user allows it at run time.
            return AppManifest.Current.Permissions.Contains(permission) ? Permission.Granted : Permission.Denied;
        }
    }

    /// <summary>Names the activity to start and carries string extras to it.</summary>
    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            // The context is ignored here; Android takes the package name from it.
            Component = type;
        }

        internal string Action { get; }

        /// <summary>The activity class the intent starts.</summary>
        internal Type Component { get; }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return extras.TryGetValue(name, out string value) ? value : null;
        }
    }

    /// <summary>Which dialog button was pressed (positive -1, negative -2, neutral -3).</summary>
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public class PackageInfo : Java.Lang.Object
    {
        internal string PackageName { get; set; }

        public string VersionName { get; internal set; }
    }

    /// <summary>Knows one package: the app's own, as its manifest describes it.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager()
        {
        }

        public sealed class PackageInfoFlags : Java.Lang.Object
        {
            private PackageInfoFlags(long value)
            {
                Value = value;
            }

            internal long Value { get; }

            public static PackageInfoFlags Of(long value) => new PackageInfoFlags(value);
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // The flags are ignored here, as in the overload below; on Android they choose what
            // extra details the returned info holds.
            return GetPackageInfo(packageName);
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return GetPackageInfo(packageName);
        }

        private static PackageInfo GetPackageInfo(string packageName)
        {
            AppManifest manifest = AppManifest.Current;
            // Only the app's own package is known here, unlike Android, which finds any installed
            // package the app can see and throws NameNotFoundException only for the others.
            if (packageName != manifest.PackageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = manifest.PackageName, VersionName = manifest.VersionName };
        }
    }

    /// <summary>The app's Properties/AndroidManifest.xml, read once from the output folder.</summary>
    internal sealed class AppManifest
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        private static AppManifest current;

        internal static AppManifest Current => current ??= Read(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml"));

        internal string PackageName { get; private set; }

        internal string VersionName { get; private set; }

        internal HashSet<string> Permissions { get; } = new HashSet<string>();

        private static AppManifest Read(string path)
        {
            var manifest = new AppManifest();
            if (!File.Exists(path))
                return manifest;
            XElement root = XDocument.Load(path).Root;
            manifest.PackageName = (string)root.Attribute("package");
            manifest.VersionName = (string)root.Attribute(android + "versionName");
            foreach (XElement e in root.Elements("uses-permission"))
            {
                string name = (string)e.Attribute(android + "name");
                if (name != null)
                    manifest.Permissions.Add(name);
            }
            return manifest;
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string GetAccounts = "android.permission.GET_ACCOUNTS";
        }
    }
}
