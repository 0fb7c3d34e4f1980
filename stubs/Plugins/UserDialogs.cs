// Stand-in for Acr.UserDialogs: its loading indicator is a progress dialog on the phone.
using System;
using Android.App;

namespace Acr.UserDialogs
{
    public sealed class UserDialogs
    {
        readonly Activity activity;

        UserDialogs(Activity activity)
        {
            this.activity = activity;
        }

        public static UserDialogs Instance { get; private set; }

        public static void Init(Activity activity) => Instance = new UserDialogs(activity);

        /// <summary>Shows the indicator until the returned object is disposed.</summary>
        public IDisposable Loading(string title) => new Shown(ProgressDialog.Show(activity, null, title));

        sealed class Shown : IDisposable
        {
            readonly Dialog dialog;

            public Shown(Dialog dialog)
            {
                this.dialog = dialog;
            }

            public void Dispose() => dialog.Dismiss();
        }
    }
}
