// Stand-in for Xamarin.Essentials' Android-only Platform members; the rest of Xamarin.Essentials
// is its netstandard build from NuGet.
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        /// <summary>
        /// Completes the permission requests Xamarin.Essentials made itself. Its netstandard build
        /// makes none, so no request waits here for an answer.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}
