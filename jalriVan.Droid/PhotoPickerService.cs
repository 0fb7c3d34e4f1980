/*
 * Opens the system chooser for image content and returns a task. MainActivity completes that task
 * in OnActivityResult with the picked images' file URIs, or with null when the pick is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using jalriVan.Models;

[assembly: Xamarin.Forms.Dependency(typeof(jalriVan.Droid.PhotoPickerService))]
namespace jalriVan.Droid
{
	public class PhotoPickerService : IPhotoPickerService
	{
		public Task<List<Uri>> GetImagePathAsync()
		{
			Intent intent = new Intent();
			intent.SetType("image/*");
			intent.SetAction(Intent.ActionGetContent);
			MainActivity.Instance.StartActivityForResult(Intent.CreateChooser(intent, "Select Picture"), MainActivity.PickImageId);
			MainActivity.Instance.PickImagePathTaskCompletionSource = new TaskCompletionSource<List<Uri>>();
			return MainActivity.Instance.PickImagePathTaskCompletionSource.Task;
		}
	}
}
