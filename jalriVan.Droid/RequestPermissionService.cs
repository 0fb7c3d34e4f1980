/*
 * Requests the camera permission through MainActivity. A fresh completion source is stored before
 * the request, so the result callback completes this call's task and not a previous one.
 */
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
		/// The result is the user's answer, which MainActivity.OnRequestPermissionsResult sets.
		/// </summary>
		public Task<bool> RequestCameraPermission()
		{
			MainActivity.Instance.PermissionRequestTaskCompletionSource = new TaskCompletionSource<bool>();
			ActivityCompat.RequestPermissions(MainActivity.Instance, new[] { Android.Manifest.Permission.Camera }, (int)Permission.Granted);

			return MainActivity.Instance.PermissionRequestTaskCompletionSource.Task;
		}
	}
}
