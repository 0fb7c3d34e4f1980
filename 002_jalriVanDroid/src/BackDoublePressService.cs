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
    /// second press while it is still on screen acts.
    /// </summary>
    public class BackDoublePressService:Models.IBackDoublePressService
    {
        Toast mToast;

        public void BackButtonTapped()
        {
            if (mToast == null || !mToast.View.IsShown)
            {
                mToast = Toast.MakeText(MainActivity.Instance, "もう一度押すと終了します", ToastLength.Short);
                mToast.Show();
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
