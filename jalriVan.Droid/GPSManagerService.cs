/*
 * Registered as a Xamarin.Forms dependency so shared code can ask whether location can be used.
 * The check reads provider state from the system location service, which is reached through
 * MainActivity.Instance.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using jalriVan.Data;
using jalriVan.Models;
using jalriVan.Views;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(jalriVan.Droid.GPSManagerService))]
namespace jalriVan.Droid
{
	/// <summary>
	/// Checks whether both the GPS and network location providers are on.
	/// </summary>
	internal class GPSManagerService : IGPSManagerService
	{
		public bool CheckGPSEnable()
		{
			// MainActivity.Instance must already be set by OnCreate; if it is still null, this
			// line throws before any check runs.
			var service = (LocationManager)MainActivity.Instance.GetSystemService(Context.LocationService);
			var isEnabledGPS = service.IsProviderEnabled(LocationManager.GpsProvider);
			var isEnabledNetwork = service.IsProviderEnabled(LocationManager.NetworkProvider);

			// GPSと位置情報(Wi-Fi・モバイルネットワーク)の両方が取得できればOKとする
			if (isEnabledGPS && isEnabledNetwork)
			{
				return true;
			}
			// いずれかが取得できない場合
			return false;
		}
	}
}
