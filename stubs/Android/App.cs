// Stand-in for Mono.Android's Android.App: the activity and its lifecycle, the application
// context, the attributes that describe an activity, and the dialogs the system draws.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidStub;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    public class Application : Context
    {
        internal static readonly Application Current = new Application();

        public static Context Context => Current;
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }

        public Application Application => Application.Current;

        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Lifecycle bases do nothing here, and an override that skips the base call goes
        /// unnoticed, unlike Android, which throws SuperNotCalledException.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        /// <summary>
        /// Always returns true without routing the event anywhere, unlike Android, which passes it
        /// to the window and returns whether something consumed it.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent ev) => true;

        /// <summary>With nothing else to go back to, the activity finishes.</summary>
        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// Pause, stop and destroy all run at once inside this call, unlike Android, where finish
        /// only asks for the end and the system calls them later.
        /// </summary>
        public void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            PerformPause();
            PerformStop();
            OnDestroy();
            if (World.Activity == this)
            {
                World.Activity = null;
            }
            World.Log("finished: " + GetType().Name);
        }

        public override void StartActivity(Intent intent) => World.StartActivity(this, intent, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => World.StartActivity(this, intent, requestCode);

        // Called by the system (the phone), as Android's activity thread calls them.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformRestart() => OnRestart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void DispatchActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    /// <summary>A window the system draws over the activity; the phone shows it and taps its buttons.</summary>
    public class Dialog
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public List<KeyValuePair<string, Action>> Buttons { get; } = new List<KeyValuePair<string, Action>>();

        /// <summary>Run when the back key closes the dialog.</summary>
        public Action Cancel { get; set; }

        public void Show() => World.Dialogs.Add(this);

        public void Dismiss() => World.Dialogs.Remove(this);
    }

    public class ProgressDialog : Dialog
    {
        public static ProgressDialog Show(Context context, string title, string message)
        {
            var dialog = new ProgressDialog { Title = title, Message = message };
            dialog.Show();
            return dialog;
        }
    }
}
