/*
 * Sends the user to the system screen where location sources are switched on, as the Xamarin.Forms
 * dependency behind IOpenSettings.
 */
using jalriVan.Data;
using jalriVan.Models;
using jalriVan.Views;
using Xamarin.Forms;
using static jalriVan.Data.ShareVariableBank;
using Android;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Widget;

[assembly: Xamarin.Forms.Dependency(typeof(jalriVan.Droid.OpenSettingService))]
namespace jalriVan.Droid
{
	public class OpenSettingService : IOpenSettings
	{
		/// <summary>
		/// Opens the location source settings screen.
		/// </summary>
		void IOpenSettings.StartLocationSourceSettings()
		{
			var intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
			// Started from MainActivity.Instance, so the activity must exist, and nothing waits
			// for the user to come back.
			MainActivity.Instance.StartActivity(intent);
		}
	}
}
