/*
 * Hosts the Forms app as its launcher activity and publishes itself in the static Instance, so the
 * dependency services can start activities and permission requests through it. Those services
 * store TaskCompletionSource objects here. OnRequestPermissionsResult completes the camera one,
 * and OnActivityResult completes the image pick one with file URIs from GetPathFromUri or
 * GetPathIFNull. OnResume handles a VIEW intent with the photouploader scheme once per activity
 * instance.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using jalriVan.Data;
using jalriVan.Models;
using jalriVan.Views;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using ZXing.Net.Mobile.Forms.Android;

namespace jalriVan.Droid
{
	/// <summary>
	/// The orientation and screen size changes are listed, so such changes are delivered to this
	/// activity and do not recreate it.
	/// </summary>
	[Activity(Label = "eB-SmartCamera", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
	[IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },DataScheme ="photouploader")]
	public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
	{
		// Instance is null until OnCreate runs, and every service that uses it depends on that.
		public static MainActivity Instance;
		// This request code ties the chooser started by PhotoPickerService to the branch in
		// OnActivityResult.
		public static readonly int PickImageId = 1000;

		public TaskCompletionSource<bool> PermissionRequestTaskCompletionSource { get; set; }
		// PhotoPickerService replaces this source for every pick, and OnActivityResult completes
		// it.
		public TaskCompletionSource<System.Collections.Generic.List<System.Uri>> PickImagePathTaskCompletionSource { get; set; } = new TaskCompletionSource<System.Collections.Generic.List<System.Uri>>();
		protected override void OnCreate(Bundle savedInstanceState)
		{
			TabLayoutResource = Resource.Layout.Tabbar;
			ToolbarResource = Resource.Layout.Toolbar;

			base.OnCreate(savedInstanceState);
			// Instance is assigned before the plugins are set up and LoadApplication runs, so code
			// started from them can already reach it.
			Instance = this;


			CrossCurrentActivity.Current.Init(this, savedInstanceState);
			Xamarin.Essentials.Platform.Init(this, savedInstanceState);
			global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

			ZXing.Net.Mobile.Forms.Android.Platform.Init();

			UserDialogs.Init(this);
			LoadApplication(new App());


			Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

			// When SelectedImages already holds images as the activity is created,
			// SelectedImagesView.Instance is told to reset its content.
			if (ShareVariableBank.SelectedImages.Count > 0)
			{
				SelectedImagesView.Instance.ContentViewReset();
			}


		}
		// OnResume runs every time the activity returns to the foreground while Intent stays the
		// same. This flag keeps the launch link from being handled twice.
		private bool IsQRLaunched = false;
		protected override void OnResume()
		{
			base.OnResume();
			Intent intent = Intent;
			//	Intent内からデータを取得する
			if (Intent.ActionView.Equals(intent.Action) && !IsQRLaunched)
			{
				IsQRLaunched = true;
				jalriVan.App.Main.IsLaunching = true;
				var data = intent.Data;

				if (data == null)
				{
					// IsQRLaunched is already true here, so an intent without data is never
					// retried.
					return;
				}
				var datastring = data.ToString();

				// The marker text in the URI picks the launch mode. A URI with neither marker only
				// leaves IsLaunching set.
				if (datastring.IndexOf("XXX_XXX") != -1)
				{
					ShareVariableBank.LaunchStatus = ShareVariableBank.LaunchStatusEnum.XXXLaunch;
					AppUtils.SenderAutoSet(datastring);
				} else if (datastring.IndexOf("YYY_YYY") != -1)
				{
					ShareVariableBank.LaunchStatus = ShareVariableBank.LaunchStatusEnum.YYYLaunch;
					ShareVariableBank.QRText = datastring;
					App.Main.Navigation.PushModalAsync(new SenderAdd());
				}
			}
		}
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			// RequestPermissionService's camera request, sent with the code (int)Permission.Granted.
			if (requestCode == (int)Android.Content.PM.Permission.Granted)
			{
				// The task is true only when the first grant is Granted, and an empty result, such
				// as a cancelled dialog, gives false. TrySetResult ignores an answer that comes
				// after the task is already complete.
				PermissionRequestTaskCompletionSource?.TrySetResult(grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted);
			}
		}

		public override bool DispatchTouchEvent(MotionEvent ev)
		{
			// Multi-finger touches reach the views only while an ImageCrop instance exists.
			// Otherwise they are reported as handled and dropped.
			if (ev.PointerCount > 1)
			{
				return ImageCrop.Instance == null || base.DispatchTouchEvent(ev);
			}
			return base.DispatchTouchEvent(ev);
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent intent)
		{
			base.OnActivityResult(requestCode, resultCode, intent);
			// A cancelled pick or a missing intent completes the task with null instead of a list.
			if (requestCode == PickImageId)  //カメラでのロジックとは異なるのでifで条件分岐
			{
				if ((resultCode == Result.Ok) && (intent != null))
				{
					Android.Content.Context context = Android.App.Application.Context;
					System.Collections.Generic.List<System.Uri> uris = new System.Collections.Generic.List<System.Uri>();

					// A single pick arrives in intent.Data and a multiple pick in ClipData. Only
					// the single pick is rotated by its EXIF tag.
					if (intent.ClipData == null)
					{
						Android.Net.Uri uri = intent.Data;
						//ファイルパスの変換
						string path = GetPathFromUri(context, uri);
						if (path == null)
						{
							path = GetPathIFNull(uri);
						}
						// An empty path is a file that could not be used; the user has been told.
						if (path != "")
						{
							path =  ExifRotateService.ExifRotationFromLibrary(uri, path);

							uris.Add(new System.Uri(path));
						}
					}
					else
					{
						for (int i = 0; i < intent.ClipData.ItemCount; i++)
						{
							Android.Net.Uri uri = intent.ClipData.GetItemAt(i).Uri;
							string path = GetPathFromUri(context, uri);
							if (path == null)
							{
								path = GetPathIFNull(uri);
							}
							if (path != "")
							{
								uris.Add(new System.Uri(path));
							}
						}
					}
					PickImagePathTaskCompletionSource.SetResult(uris);
					return;
				}
				
				PickImagePathTaskCompletionSource.SetResult(null);
			}
		}
		// Returns a file system path for a picked URI, or null when it can't derive one, and the
		// caller then falls back to GetPathIFNull. A Downloads provider document falls through to
		// null.
		public string GetPathFromUri(Context context, Android.Net.Uri uri)
		{
			bool isKitKat = Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat;

			if (isKitKat && DocumentsContract.IsDocumentUri(context, uri))
			{

				//	請求されたドキュメントがExternalStorageプロバイダーによって提供される場合
				if ("com.android.externalstorage.documents".Equals(uri.Authority))
				{
					string docId = DocumentsContract.GetDocumentId(uri);
					// A document ID has the form "volume:relative path". For example,
					// "primary:DCIM/a.jpg" maps to the external storage directory plus
					// "/DCIM/a.jpg", and "1234-ABCD:DCIM/a.jpg" maps to
					// "/storage/1234-ABCD/DCIM/a.jpg".
					string[] split = docId.Split(":");
					string type = split[0];

					if ("primary".Equals(type))
					{
						return Android.OS.Environment.ExternalStorageDirectory + "/" + split[1];
					}
					else
					{
						return "/storage/" + type + "/" + split[1];
					}

				}
				//	請求されたドキュメントがDownloadsプロバイダーによって提供される場合
				else if ("com.android.providers.downloads.documents".Equals(uri.Authority))
				{
				}
				//	請求されたドキュメントがMediaプロパイダによって提供される場合
				else if ("com.android.providers.media.documents".Equals(uri.Authority))
				{
					string docId = DocumentsContract.GetDocumentId(uri);
					// A media document ID such as "image:42" is looked up by its number, here
					// _id=42, in the external Files table.
					String[] split = docId.Split(":");
					Android.Net.Uri contentUri = MediaStore.Files.GetContentUri("external");

					string selection = "_id=?";
					String[] selectionArgs = new String[] { split[1] };

					return GetDataColumn(context, contentUri, selection, selectionArgs);
				}

			}

			//	Content(Googleドライブなど)
			else if ("content".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
			{
				// A plain content URI is asked directly for its _data column, which may be null.
				return GetDataColumn(context, uri, null, null);
			}

			//	File
			else if ("file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
			{
				return uri.Path;
			}

			return null;
		}
		// Returns the _data column of the first matching row, or null when the query gives no
		// cursor or no rows. The finally block closes the cursor even when the method returns from
		// inside the try.
		public static string GetDataColumn(Context context, Android.Net.Uri uri, string selection, string[] selectionArgs)
		{
			ICursor cursor = null;
			string[] projection = { "_data" };

			try
			{
				cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
				if (cursor != null && cursor.MoveToFirst())
				{
					int index = cursor.GetColumnIndexOrThrow(projection[0]);
					return cursor.GetString(index);
				}
			}
			finally
			{
				if (cursor != null)
					cursor.Close();
			}

			return null;
		}
		// Copies a picked image that has no usable path into a new local JPEG by decoding its
		// content stream. It returns "" after a toast when the content can't be decoded as a
		// bitmap. Only a FileNotFoundException from opening the stream is caught.
		private string GetPathIFNull(Android.Net.Uri returnUri)
		{
			// The metadata cursor is opened and closed without its values being read.
			var returnCursor = Application.ContentResolver.Query(returnUri, null, null, null, null);
			//move to the first row in the Cursor
			returnCursor.MoveToFirst();
			returnCursor.Close();
			Bitmap bitmap = null;
			try
			{
				using (var inputStream = Application.ContentResolver.OpenInputStream(returnUri))
				{
					bitmap = BitmapFactory.DecodeStream(inputStream);
				}
			}
			catch (System.IO.FileNotFoundException ex)
			{
				System.Console.WriteLine(ex.Message);
			}
			string FilePath = AppUtils.GetImagePathLocalArea(true);

			if (bitmap == null)
			{
				Toast.MakeText(Application.ApplicationContext, "選択されたファイルは利用可能ではありません", ToastLength.Long).Show();
				return "";
			}
			Java.IO.File file = new Java.IO.File(FilePath);
			// A file already at that path is not overwritten, yet its path is still returned.
			if (!file.Exists())
			{
				using (var stream = new System.IO.FileStream(FilePath, System.IO.FileMode.Create))
				{
					bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
				}
				return FilePath;
			}

			return FilePath;
		}
	}
}
