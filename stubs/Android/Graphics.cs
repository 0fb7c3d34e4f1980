// Stand-in for Mono.Android's bitmaps and EXIF reader; the pixel work is SkiaSharp's. Like
// Android's, decoding keeps the stored pixels and leaves the EXIF orientation to the app.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// Empty in this stub, unlike Android's Rect, which holds left, top, right and bottom.
    /// </summary>
    public sealed class Rect { }

    public sealed class Matrix : IDisposable
    {
        internal SKMatrix Value = SKMatrix.Identity;

        public void PreRotate(float degrees) => Value = SKMatrix.Concat(Value, SKMatrix.CreateRotationDegrees(degrees));

        public void Dispose() { }
    }

    public sealed class Bitmap : IDisposable
    {
        internal readonly SKBitmap Pixels;

        internal Bitmap(SKBitmap pixels)
        {
            Pixels = pixels;
        }

        public int Width => Pixels.Width;
        public int Height => Pixels.Height;

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);

            internal readonly SKEncodedImageFormat Format;

            CompressFormat(SKEncodedImageFormat format)
            {
                Format = format;
            }
        }

        /// <summary>The source area drawn through the matrix, moved so the result starts at 0,0.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // The filter argument is ignored in this stub, while Android uses it to smooth the
            // pixels when the matrix scales or rotates.
            var area = SKRect.Create(width, height);
            var bounds = m.Value.MapRect(area);
            var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height));
            using (var canvas = new SKCanvas(result))
            {
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(m.Value);
                canvas.DrawBitmap(source.Pixels, SKRect.Create(x, y, width, height), area);
            }
            return new Bitmap(result);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var data = Pixels.Encode(format.Format, quality))
            {
                data.SaveTo(stream);
            }
            // Always true here, while Android's Compress returns false when the bitmap could not
            // be written.
            return true;
        }

        public void Dispose() => Pixels.Dispose();
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InJustDecodeBounds { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            try
            {
                using (var stream = File.OpenRead(pathName))
                {
                    return DecodeStream(stream, null, opts);
                }
            }
            catch (IOException)
            {
                return null;
            }
        }

        public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null, null);

        /// <summary>Null when the data is no image, or when only its bounds were asked for.</summary>
        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            data.Position = 0;
            using (var codec = SKCodec.Create(data))
            {
                if (opts != null)
                {
                    opts.OutWidth = codec?.Info.Width ?? -1;
                    opts.OutHeight = codec?.Info.Height ?? -1;
                }
                if (codec == null || (opts != null && opts.InJustDecodeBounds))
                {
                    return null;
                }
                return new Bitmap(SKBitmap.Decode(codec));
            }
        }
    }
}

namespace Android.Media
{
    public class ExifInterface
    {
        public const string TagOrientation = "Orientation";

        readonly string orientation;

        /// <summary>Reads the file's EXIF; an unreadable file throws, as Android's does.</summary>
        public ExifInterface(string filename)
        {
            using (var stream = File.OpenRead(filename))
            using (var codec = SKCodec.Create(stream))
            {
                orientation = codec == null ? null : ((int)codec.EncodedOrigin).ToString();
            }
        }

        /// <summary>
        /// Only the orientation tag has a value here, while Android's ExifInterface also answers
        /// the other tags the file holds.
        /// </summary>
        public string GetAttribute(string tag) => tag == TagOrientation ? orientation : null;
    }
}
