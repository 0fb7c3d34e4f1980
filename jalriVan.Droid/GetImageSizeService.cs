/*
 * Measures an image file without decoding its pixels. It reads only the header through
 * BitmapFactory and returns the width and height as a Forms Size in an already computed task. Two
 * private helpers ask a content URI's provider for its MIME type, or for a stream converted to a
 * type that matches a filter.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Provider;
using jalriVan.Models;
using Xamarin.Forms;
using Android.Database;

[assembly: Xamarin.Forms.Dependency(typeof(jalriVan.Droid.GetImageSizeService))]
namespace jalriVan.Droid
{
	public class GetImageSizeService:IGetImageSizeService
	{
		public Task<Size> GetImageSize(string imageSource)
		{
			BitmapFactory.Options option = new BitmapFactory.Options();
			// With InJustDecodeBounds set, DecodeStream only fills OutWidth and OutHeight and
			// returns no bitmap. If the header can't be decoded, Android reports -1 for both.
			option.InJustDecodeBounds = true;
			var stream = new System.IO.FileStream(imageSource, FileMode.Open, FileAccess.Read);
			BitmapFactory.DecodeStream(stream,null, option);
			stream.Dispose();


			Size width_Height = new Size(option.OutWidth, option.OutHeight);

			return Task.Run(() =>
			{
				return width_Height;
			});

		}
		private string GetMimeType(Context context, Android.Net.Uri uri)
		{
			string[] projection = { MediaStore.MediaColumns.MimeType };
			ICursor cursor = context.ContentResolver.Query(uri, projection, null, null, null);
			if(cursor.MoveToNext())
			{
				return cursor.GetString(0);
			} else
			{
				return null;
			}
		}
		/// <summary>
		/// The provider lists the MIME types it can convert the URI into, and the first one is
		/// opened. A FileNotFoundException is thrown when it offers none.
		/// </summary>
		Stream GetStreamForVirtualFile(Android.Net.Uri uri, string mimeTypeFilter)
		{
			ContentResolver resolver = MainActivity.Instance.ContentResolver;

			//	MIMEタイプの配列を取得する
			string[] streamTypes = resolver.GetStreamTypes(uri, mimeTypeFilter);

			if (streamTypes == null || streamTypes.Length < 1)
				throw new FileNotFoundException();

			Stream inputStream =
			resolver
			.OpenTypedAssetFileDescriptor(uri, streamTypes [0], null)
			.CreateInputStream();

			return inputStream;
		}
	}
}
