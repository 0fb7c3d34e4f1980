// stubs/Phone: the phone the app runs on, as a console program. It starts the app's launcher
// activity as Android does (OnCreate, OnStart, OnResume; with an ACTION_VIEW intent when given a
// link), shows the screen as text after each step, and takes touches and changes of the world
// around the phone from standard input, one a line (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using AndroidStub;

namespace Phone
{
    static class Program
    {
        const int WaitForTarget = 10000;
        const int QuietAfterTouch = 300;
        const int QuietAtEnd = 1000;
        const int LongestWait = 30000;

        static string lastScreen;

        static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            string data = "phone-data";
            string link = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    data = args[++i];
                }
                else
                {
                    link = args[i];
                }
            }

            // The app's data folder (LocalApplicationData), kept between runs.
            data = Path.GetFullPath(data);
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            World.StorageRoot = Path.Combine(data, "sdcard");
            World.Log = message => Console.WriteLine("  (" + message + ")");

            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
            XNamespace android = "http://schemas.android.com/apk/res/android";
            World.Declared = new HashSet<string>(manifest.Descendants("uses-permission").Select(p => (string)p.Attribute(android + "name")));

            // The launch intent carries only the MAIN action, whereas an Android launcher also
            // adds the LAUNCHER category.
            var intent = link == null ? new Intent("android.intent.action.MAIN") : new Intent(Intent.ActionView, Android.Net.Uri.Parse(link));
            var activityType = FindActivity(intent);
            World.Post(() =>
            {
                var activity = (Activity)Activator.CreateInstance(activityType);
                activity.Intent = intent;
                World.Activity = activity;
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
            });
            new Thread(Touches) { IsBackground = true }.Start();
            World.Looper.Run();
            return 0;
        }

        /// <summary>The launcher activity, or for a link the activity whose intent filter takes its scheme.</summary>
        static Type FindActivity(Intent intent)
        {
            var app = Assembly.Load("jalriVanDroid");
            foreach (var type in app.GetTypes())
            {
                var activity = type.GetCustomAttribute<ActivityAttribute>();
                if (activity == null)
                {
                    continue;
                }
                // A link is matched on the filter's actions and scheme only, while Android's
                // intent resolution also checks the filter's categories, host and path.
                bool takes = intent.Data == null
                    ? activity.MainLauncher
                    : type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action) && f.DataScheme == intent.Data.Scheme);
                if (takes)
                {
                    return type;
                }
            }
            throw new InvalidOperationException("No activity of the app takes " + (intent.Data?.ToString() ?? "the launcher"));
        }

        static void Touches()
        {
            Settle(QuietAfterTouch);
            Print();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line == "quit")
                {
                    break;
                }
                Console.WriteLine("> " + line);
                Do(line);
                Settle(QuietAfterTouch);
                Print();
                if (World.Activity == null)
                {
                    break;
                }
            }
            Settle(QuietAtEnd);
            if (Render() != lastScreen)
            {
                Print();
            }
            var app = World.Activity;
            if (app != null)
            {
                OnMain(() => { app.PerformPause(); app.PerformStop(); return 0; });
            }
            Environment.Exit(0);
        }

        static void Do(string line)
        {
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "tap":
                    var target = WaitFor(rest, item => item.Tap != null);
                    if (target != null)
                    {
                        OnMain(() => Touch(target.Tap));
                    }
                    break;
                case "type":
                    int equals = rest.IndexOf(" = ");
                    string name = equals < 0 ? rest : rest.Substring(0, equals);
                    string text = equals < 0 ? "" : rest.Substring(equals + 3);
                    var input = WaitFor(name, item => item.Input != null);
                    if (input != null)
                    {
                        OnMain(() => Touch(() => input.Input(text)));
                    }
                    break;
                case "drag":
                    Drag(rest);
                    break;
                case "back":
                    OnMain(() => Touch(Back));
                    break;
                case "wait":
                    WaitFor(rest, item => true, true);
                    break;
                case "camera":
                    World.CameraSees = rest == "none" ? null : Path.GetFullPath(rest);
                    break;
                case "gallery":
                    World.GalleryOffers = Files(rest).Select(Path.GetFullPath).ToList();
                    break;
                case "pick":
                    var names = Files(rest);
                    OnMain(() => Pick(World.GalleryOffers.Where(file => names.Contains(Path.GetFileName(file)) || names.Contains(file)).ToList()));
                    break;
                case "location":
                    World.LocationOn = rest == "on";
                    break;
                default:
                    Console.WriteLine("  (unknown touch: " + line + ")");
                    break;
            }
        }

        static List<string> Files(string text) => text.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();

        /// <summary>A touch goes through the activity first, as Android dispatches it.</summary>
        static int Touch(Action action)
        {
            if (World.Activity?.DispatchTouchEvent(new MotionEvent(1)) ?? false)
            {
                action();
            }
            return 0;
        }

        static void Back()
        {
            if (World.Dialogs.Count > 0)
            {
                var dialog = World.Dialogs[World.Dialogs.Count - 1];
                if (dialog.Cancel != null)
                {
                    dialog.Dismiss();
                    dialog.Cancel();
                }
            }
            else if (World.Top != null)
            {
                World.FinishTop(Result.Canceled, null);
            }
            else
            {
                World.Activity?.OnBackPressed();
            }
        }

        static int Pick(List<string> files)
        {
            if (World.Top?.Intent.Target?.Action != Intent.ActionGetContent)
            {
                Console.WriteLine("  (no gallery is open)");
            }
            else if (files.Count > 0)
            {
                World.Pick(files);
            }
            return 0;
        }

        /// <summary>drag (name) (dx) (dy): a pan that starts on the view, moves by dx,dy and ends.</summary>
        static void Drag(string rest)
        {
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 3 || !double.TryParse(words[words.Length - 2], out double dx) || !double.TryParse(words[words.Length - 1], out double dy))
            {
                Console.WriteLine("  (drag takes a name and two distances)");
                return;
            }
            var target = WaitFor(string.Join(" ", words.Take(words.Length - 2)), item => item.Pan != null);
            if (target == null)
            {
                return;
            }
            var view = target.Pan;
            var pans = OnMain(() => view.GestureRecognizers.OfType<Xamarin.Forms.PanGestureRecognizer>().ToList());
            OnMain(() => Touch(() => pans.ForEach(pan => pan.SendPanStarted(view, 1))));
            Settle(100);
            OnMain(() => Touch(() => pans.ForEach(pan => pan.SendPan(view, dx, dy, 1))));
            Settle(QuietAfterTouch);
            OnMain(() => Touch(() => pans.ForEach(pan => pan.SendPanCompleted(view, 1))));
        }

        /// <summary>Waits a few seconds for the named target (or any text); "name #n" takes the n-th of that name.</summary>
        static Screen.Item WaitFor(string name, Func<Screen.Item, bool> usable, bool anyText = false)
        {
            int nth = 1;
            int hash = name.LastIndexOf(" #");
            if (hash > 0 && int.TryParse(name.Substring(hash + 2), out int n))
            {
                nth = n;
                name = name.Substring(0, hash);
            }
            for (int waited = 0; ; waited += 100)
            {
                var found = OnMain(() => Screen.Read().Where(item => anyText ? item.Line?.Contains(name) == true : item.Names.Contains(name) && usable(item) && item.Enabled).Skip(nth - 1).FirstOrDefault());
                if (found != null)
                {
                    return found;
                }
                if (waited >= WaitForTarget)
                {
                    Console.WriteLine("  (not on the screen: " + name + ")");
                    return null;
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>Waits until the main thread is idle and the screen has not changed for a while.</summary>
        static void Settle(int quiet)
        {
            string before = null;
            int still = 0;
            for (int waited = 0; waited < LongestWait && still < quiet; waited += 50)
            {
                Thread.Sleep(50);
                string now = World.Looper.IsIdle ? Render() : null;
                still = now != null && now == before ? still + 50 : 0;
                before = now;
            }
        }

        static string Render() => OnMain(() => string.Join("\n", Screen.Read().Where(item => item.Line != null).Select(item => item.Line)));

        static void Print()
        {
            lastScreen = Render();
            Console.WriteLine(lastScreen);
            Console.WriteLine("----");
        }

        static T OnMain<T>(Func<T> work)
        {
            var done = new TaskCompletionSource<T>();
            World.Post(() =>
            {
                try { done.SetResult(work()); }
                catch (Exception e) { done.SetException(e); }
            });
            if (!done.Task.Wait(LongestWait))
            {
                Console.WriteLine("  (the app does not answer)");
                Environment.Exit(1);
            }
            return done.Task.Result;
        }
    }
}
