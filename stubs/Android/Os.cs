// Stand-in for the rest of Mono.Android and AndroidX that the app names: OS build and storage,
// toasts, views and touches, location providers, permissions, and a few Java types.
using System;
using AndroidStub;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string CallPhone = "android.permission.CALL_PHONE";
            public const string Camera = "android.permission.CAMERA";
            public const string ReadCalendar = "android.permission.READ_CALENDAR";
            public const string ReadContacts = "android.permission.READ_CONTACTS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        M = 23,
        R = 30,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at R (30) in this stub, while on a phone it is the API level of the running
            /// system.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(World.StorageRoot);
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Views
{
    public sealed class MotionEvent
    {
        public MotionEvent(int pointerCount)
        {
            PointerCount = pointerCount;
        }

        public int PointerCount { get; }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast
    {
        TimeSpan duration;

        public string Text { get; private set; }

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration)
        {
            return new Toast { Text = text, duration = TimeSpan.FromSeconds(duration == ToastLength.Short ? 2 : 3.5) };
        }

        public void Show()
        {
            World.Toast = this;
            World.ToastUntil = DateTime.Now + duration;
        }
    }
}

namespace Android.Locations
{
    public class LocationManager
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        /// <summary>
        /// The provider is ignored, so one switch answers for gps and network alike, unlike
        /// Android, which reports each provider on its own.
        /// </summary>
        public bool IsProviderEnabled(string provider) => World.LocationOn;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) =>
            World.RequestPermissions(activity, permissions, requestCode);
    }
}

namespace Java.IO
{
    public class IOException : Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class File
    {
        readonly string path;

        public File(string path)
        {
            this.path = path;
        }

        public bool Exists() => System.IO.File.Exists(path) || System.IO.Directory.Exists(path);

        public override string ToString() => path;
    }
}
