/*
 * Each method answers whether the app already holds one runtime permission, without prompting the
 * user. Requests are made elsewhere, as in RequestPermissionService. On API 23 and later, each
 * method checks through the application context of MainActivity.Instance.
 */
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Widget;
using jalriVan.Models;
using Xamarin.Forms;
using Android.Content.Res;

namespace jalriVan.Droid
{
	/// <summary>
	/// The methods differ only in the manifest permission they check, so a new one should follow
	/// the same version branch.
	/// </summary>
	public class PermissionService : IPermissionService
	{
		/// <summary>
		/// Before API 23, permissions are granted at install, so every check here returns true.
		/// </summary>
		public bool AllowedLocationPermission()
		{
			//	アクセス権限確認
			if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
			{
				// Reached only on API 23 or later, where Context.CheckSelfPermission is available.
				Context context = MainActivity.Instance.ApplicationContext;
				if (context.CheckSelfPermission(Manifest.Permission.AccessFineLocation) == Permission.Granted)
				{
					
					return true;
				}
				
			} else { return true; }
			// Denied and never asked both give false, so a caller cannot tell them apart from this
			// result.
			return false;
		}

		public bool AllowedPhonePermission()
		{
			if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
			{
				Context context = MainActivity.Instance.ApplicationContext;
				// Only CallPhone is checked here; holding another phone permission does not make
				// this true.
				if (context.CheckSelfPermission(Manifest.Permission.CallPhone) == Permission.Granted)
				{
					return true;
				}
				
			}
			else { return true; }
			return false;
		}

		public bool AllowedReadContactPermission()
		{
			if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
			{
				Context context = MainActivity.Instance.ApplicationContext;
				if (context.CheckSelfPermission(Manifest.Permission.ReadContacts) == Permission.Granted)
				{
					return true;
				}
				
			}
			else { return true; }
			return false;
		}

		public bool AllowedReadCalendarsPermission()
		{
			if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
			{
				Context context = MainActivity.Instance.ApplicationContext;
				if (context.CheckSelfPermission(Manifest.Permission.ReadCalendar) == Permission.Granted)
				{
					return true;
				}
				
			}
			else { return true; }
			return false;
		}

		public bool AllowedCameraPermission()
		{
			if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
			{
				Context context = MainActivity.Instance.ApplicationContext;
				if (context.CheckSelfPermission(Manifest.Permission.Camera) == Permission.Granted)
				{
					return true;
				}
				
			}
			else { return true; }
			return false;
		}

		public bool AllowedReadPhotoLibraryPermission()
		{
			if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
			{
				Context context = MainActivity.Instance.ApplicationContext;
				// Read access to the photo library is judged by ReadExternalStorage alone.
				if (context.CheckSelfPermission(Manifest.Permission.ReadExternalStorage) == Permission.Granted)
				{
					return true;
				}
				
			}
			else { return true; }
			return false;
		}

		public bool AllowedWritePhotoLibraryPermission()
		{
			if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
			{
				Context context = MainActivity.Instance.ApplicationContext;
				// Write access to the photo library is judged by WriteExternalStorage alone.
				if (context.CheckSelfPermission(Manifest.Permission.WriteExternalStorage) == Permission.Granted)
				{
					return true;
				}
				
			}
			else { return true; }
				return false;
		}
	}




}
