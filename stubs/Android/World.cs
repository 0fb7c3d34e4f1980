// Stand-in for the phone itself (no Android API): its main thread, what its camera and gallery
// see, its location switch, the permissions its user allowed, and what the system shows over the
// app (dialogs, a toast, another activity). stubs/Phone sets the world and reads the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidStub
{
    /// <summary>The phone's main (UI) thread: runs posted work and async continuations in order.</summary>
    public sealed class MainLooper : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        volatile bool running;

        public Thread Thread { get; private set; }

        public bool IsIdle => queue.Count == 0 && !running;

        public void Post(Action action) => queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        /// <summary>Runs the loop on the calling thread until Quit.</summary>
        public void Run()
        {
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                running = true;
                try { action(); }
                catch (Exception e) { World.Log("error: " + e); }
                running = false;
            }
        }

        public void Quit() => queue.CompleteAdding();
    }

    /// <summary>Another activity in front of the app: a chooser, the settings, a browser.</summary>
    public sealed class SystemActivity
    {
        public Intent Intent { get; internal set; }
        public Activity Caller { get; internal set; }
        public int RequestCode { get; internal set; }
    }

    public static class World
    {
        public static readonly MainLooper Looper = new MainLooper();

        /// <summary>The image file the camera points at, or null when it sees nothing.</summary>
        public static string CameraSees { get; set; }

        /// <summary>The image files the gallery shows when its chooser opens.</summary>
        public static List<string> GalleryOffers { get; set; } = new List<string>();

        /// <summary>The media store: the file of content://media/external/images/media/(index + 1).</summary>
        public static readonly List<string> Media = new List<string>();

        public static bool LocationOn { get; set; } = true;

        /// <summary>The folder that stands for the phone's external storage.</summary>
        public static string StorageRoot { get; set; } = Path.Combine(Path.GetTempPath(), "sdcard");

        /// <summary>Permissions the app's manifest declares; only these can be allowed.</summary>
        public static HashSet<string> Declared { get; set; } = new HashSet<string>();

        public static readonly HashSet<string> Granted = new HashSet<string>();

        /// <summary>Open dialogs, the top one last.</summary>
        public static readonly List<Dialog> Dialogs = new List<Dialog>();

        public static Android.Widget.Toast Toast { get; internal set; }
        public static DateTime ToastUntil { get; internal set; }

        public static SystemActivity Top { get; private set; }

        /// <summary>The app's activity that the phone started, while it is not finished.</summary>
        public static Activity Activity { get; set; }

        public static Action<string> Log { get; set; } = Console.WriteLine;

        public static void Post(Action action) => Looper.Post(action);

        /// <summary>Starts another activity over the caller, which pauses and stops.</summary>
        internal static void StartActivity(Activity caller, Intent intent, int requestCode)
        {
            Top = new SystemActivity { Intent = intent, Caller = caller, RequestCode = requestCode };
            Log("started: " + intent.Action);
            caller.PerformPause();
            caller.PerformStop();
        }

        /// <summary>Closes the activity in front; the caller comes back and gets its result.</summary>
        public static void FinishTop(Result result, Intent data)
        {
            var top = Top;
            Top = null;
            top.Caller.PerformRestart();
            top.Caller.PerformStart();
            if (top.RequestCode >= 0)
            {
                top.Caller.DispatchActivityResult(top.RequestCode, result, data);
            }
            top.Caller.PerformResume();
        }

        /// <summary>
        /// The gallery hands over what the user picked, as content URIs of the media store; a file in
        /// the storage's Download folder comes from the Downloads provider, as a document with no path.
        /// </summary>
        public static void Pick(IList<string> files)
        {
            var uris = new List<Android.Net.Uri>();
            foreach (var file in files)
            {
                Media.Add(Path.GetFullPath(file));
                bool download = Path.GetDirectoryName(Media[Media.Count - 1]) == Path.Combine(Path.GetFullPath(StorageRoot), "Download");
                uris.Add(Android.Net.Uri.Parse((download ? "content://" + ContentResolver.Downloads + "/document/" : "content://media/external/images/media/") + Media.Count));
            }
            var data = new Intent();
            if (uris.Count == 1)
            {
                data.Data = uris[0];
            }
            else
            {
                data.ClipData = new ClipData(uris);
            }
            FinishTop(Result.Ok, data);
        }

        /// <summary>The user answers a permission request: allowed when the manifest declares it.</summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Post(() =>
            {
                var results = new Permission[permissions.Length];
                for (int i = 0; i < permissions.Length; i++)
                {
                    if (Declared.Contains(permissions[i]))
                    {
                        Granted.Add(permissions[i]);
                    }
                    results[i] = Granted.Contains(permissions[i]) ? Permission.Granted : Permission.Denied;
                    Log("permission " + permissions[i] + ": " + (results[i] == Permission.Granted ? "allowed" : "denied"));
                }
                activity.OnRequestPermissionsResult(requestCode, permissions, results);
            });
        }

        /// <summary>The camera takes what it sees into the file; false when it sees nothing.</summary>
        public static bool TakePicture(string file)
        {
            var seen = CameraSees;
            if (seen == null || !File.Exists(seen))
            {
                return false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.Copy(seen, file, true);
            return true;
        }
    }
}
