using Android.Content;
using Android.Content.PM;
using AndroidX.Core.App;
using jalriVan.Models;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace jalriVan.Droid
{
	class RequestPermissionService : IRequestPermissionService
	{
		/// <summary>
		/// Requesting does not wait for the user. The result is the grant state right after the
		/// request, usually the state before the dialog.
		/// </summary>
		public Task<bool> RequestCameraPermission()
		{
			// The request code passed is the numeric value of Permission.Granted.
			ActivityCompat.RequestPermissions(MainActivity.Instance, new[] { Android.Manifest.Permission.Camera }, (int)Permission.Granted);

			var r = new PermissionService().AllowedCameraPermission();
			MainActivity.Instance.PermissionRequestTaskCompletionSource = new TaskCompletionSource<bool>();
			MainActivity.Instance.PermissionRequestTaskCompletionSource.SetResult(r);
			return MainActivity.Instance.PermissionRequestTaskCompletionSource.Task;
		}
	}
}
