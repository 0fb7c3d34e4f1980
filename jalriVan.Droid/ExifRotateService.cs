/*
 * Writes an upright JPEG copy of a photo, rotated to match its EXIF orientation tag. Both methods
 * decode the full bitmap, read the tag, build a rotation matrix from it, and compress the result
 * at quality 100 to a new path from AppUtils.GetImagePathLocalArea(true). Each returns that path,
 * or null when reading EXIF throws a System.IO.IOException. The instance method reads pixels and
 * EXIF from the same file. The static one reads pixels from a content URI and EXIF from a separate
 * file path, and MainActivity calls it for a single picked image.
 */
using System;
using System.IO;
using Android.Graphics;
using Android.Media;
using jalriVan.Models;
using jalriVan.Droid;
using Xamarin.Forms;
using Java.IO;

[assembly: Xamarin.Forms.Dependency(typeof(jalriVan.Droid.ExifRotateService))]
namespace jalriVan.Droid
{
	class ExifRotateService : IExifRotateService
	{
		/// <summary>
		/// The whole image is decoded into memory before its tag is read, because the rotation
		/// needs the full bitmap.
		/// </summary>
		public string ExifRotation(string FilePath)
		{
			var option = new BitmapFactory.Options();
			option.InJustDecodeBounds = false;

			var bitmap = BitmapFactory.DecodeFile(FilePath, option);

			try
			{
				ExifInterface exif = new ExifInterface(FilePath);
				string rotation = exif.GetAttribute(ExifInterface.TagOrientation);
				Matrix matrix = new Matrix();
				// A missing tag, "1", or any value other than 3 to 8 leaves the bitmap as decoded.
				if (rotation != null)
				{
					switch (rotation)
					{
						case "1":
							//回転は0で正しい位置になっているのでなにもしない
							break;
						case "3":
							//180度回転して正しい位置にする
							matrix.PreRotate(180);
							// CreateBitmap applies the matrix to the full source rectangle and
							// returns a new bitmap, which replaces the reference. For a 90 or -90
							// turn the sides swap, so a 4000x3000 image tagged "6" comes out as
							// 3000x4000.
							bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
							matrix.Dispose();
							matrix = null;
							break;
						case "4":
							//180度回転して正しい位置にする
							matrix.PreRotate(180);
							bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
							matrix.Dispose();
							matrix = null;
							break;
						case "5":
							//時計回りに90度回転して正しい位置にする
							matrix.PreRotate(90);
							bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
							matrix.Dispose();
							matrix = null;
							break;
						case "6":
							//時計回りに90度回転して正しい位置にする
							matrix.PreRotate(90);
							bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
							matrix.Dispose();
							matrix = null;
							break;
						case "7":
							//反時計回りに90度回転して正しい位置にする
							matrix.PreRotate(-90);
							bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
							matrix.Dispose();
							matrix = null;
							break;
						case "8":
							//反時計回りに90度回転して正しい位置にする
							matrix.PreRotate(-90);
							bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
							matrix.Dispose();
							matrix = null;
							break;
						default:
							break;
					}
				}

				// Each call writes to a fresh path from AppUtils.GetImagePathLocalArea(true), so
				// the source file is left unchanged.
				string imageUrl = AppUtils.GetImagePathLocalArea(true);
				try {
					using (Stream stream = new FileStream(imageUrl, FileMode.Create, FileAccess.Write))
					{
						bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
					}
					bitmap.Dispose();
				} catch (Java.IO.FileNotFoundException)
				{
					System.Console.WriteLine("FILENOTFOUND");
				}
				catch (Java.IO.IOException)
				{
					System.Console.WriteLine("IOEXCEPTION");
				}

				// The path is returned even when writing failed and only the Java.IO exceptions
				// were logged, so the file may not exist.
				return imageUrl;

			}
			catch (System.IO.IOException ex)
			{
				System.Console.WriteLine("An exception was thrown when reading exif from media file...:" + ex.Message);
				return null;
			}
		}
		/// <summary>
		/// The uri supplies the pixels, and FilePath supplies only the EXIF orientation, so both
		/// must refer to the same image.
		/// </summary>
		public static string ExifRotationFromLibrary(Android.Net.Uri uri,string FilePath)
		{
			var context = Android.App.Application.Context;
			// The input stream is closed right after decoding, and only the decoded bitmap is used
			// from here on.
			var stream = context.ContentResolver.OpenInputStream(uri);
			var bitmap = BitmapFactory.DecodeStream(stream);
			stream.Close();

			try
			{
				ExifInterface exif = new ExifInterface(FilePath);
				string rotation = exif.GetAttribute(ExifInterface.TagOrientation);
				Matrix matrix = new Matrix();
				if (rotation != null)
				{
					switch (rotation)
					{
						case "1":
							//回転は0で正しい位置になっているのでなにもしない
							break;
						case "3":
							//180度回転して正しい位置にする
							matrix.PreRotate(180);
							bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
							matrix.Dispose();
							matrix = null;
							break;
						case "4":
							//180度回転して正しい位置にする
							matrix.PreRotate(180);
							bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
							matrix.Dispose();
							matrix = null;
							break;
						case "5":
							//時計回りに90度回転して正しい位置にする
							matrix.PreRotate(90);
							bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
							matrix.Dispose();
							matrix = null;
							break;
						case "6":
							//時計回りに90度回転して正しい位置にする
							matrix.PreRotate(90);
							bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
							matrix.Dispose();
							matrix = null;
							break;
						case "7":
							//反時計回りに90度回転して正しい位置にする
							matrix.PreRotate(-90);
							bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
							matrix.Dispose();
							matrix = null;
							break;
						case "8":
							//反時計回りに90度回転して正しい位置にする
							matrix.PreRotate(-90);
							bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
							matrix.Dispose();
							matrix = null;
							break;
						default:
							break;
					}
				}

				string imageUrl = AppUtils.GetImagePathLocalArea(true);
				try
				{
					using (Stream outputStream = new FileStream(imageUrl, FileMode.Create, FileAccess.Write))
					{
						bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, outputStream);
					}
					bitmap.Dispose();
				}
				catch (Java.IO.FileNotFoundException)
				{
					System.Console.WriteLine("FILENOTFOUND");
				}
				catch (Java.IO.IOException)
				{
					System.Console.WriteLine("IOEXCEPTION");
				}

				return imageUrl;

			}
			catch (System.IO.IOException ex)
			{
				System.Console.WriteLine("An exception was thrown when reading exif from media file...:" + ex.Message);
				return null;
			}
		}
	}
}
