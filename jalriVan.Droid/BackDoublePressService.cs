using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

[assembly: Xamarin.Forms.Dependency(typeof(jalriVan.Droid.BackDoublePressService))]
namespace jalriVan.Droid
{
    /// <summary>
    /// Android side of the double back press exit: the first press shows a short toast, and a
    /// second press within its two seconds on screen acts. A text toast has no view to ask from
    /// Android 11 on, so the time of the first press is kept.
    /// </summary>
    public class BackDoublePressService:Models.IBackDoublePressService
    {
        Toast mToast;
        DateTime mToastShownAt;

        public void BackButtonTapped()
        {
            if (mToast == null || DateTime.Now - mToastShownAt > TimeSpan.FromSeconds(2))
            {
                mToast = Toast.MakeText(MainActivity.Instance, "もう一度押すと終了します", ToastLength.Short);
                mToast.Show();
                mToastShownAt = DateTime.Now;
            }
            else
            {
                // With no modal page open the process window is closed; otherwise only the top
                // modal page is popped and the app stays open.
                if (App.Main.Navigation.ModalStack.Count == 0)
                {
                    System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();
                }
                else
                {
                    App.Main.Navigation.PopModalAsync();
                }
            }
        }
    }
}
