// Stand-in for Plugin.ImageEdit: resize, crop, rotate and JPEG, done by SkiaSharp.
using System;
using System.Threading.Tasks;
using Plugin.ImageEdit.Abstractions;
using SkiaSharp;

namespace Plugin.ImageEdit.Abstractions
{
    public interface IEditableImage : IDisposable
    {
        /// <summary>Scales the image so its longer side is maxLength.</summary>
        IEditableImage Resize(int maxLength);
        IEditableImage Crop(int x, int y, int width, int height);
        /// <summary>Turns the image clockwise.</summary>
        IEditableImage Rotate(float degree);
        byte[] ToJpeg(float quality = 90);
    }
}

namespace Plugin.ImageEdit
{
    public static class CrossImageEdit
    {
        public static ImageEditImplementation Current { get; } = new ImageEditImplementation();
    }

    public class ImageEditImplementation
    {
        public Task<IEditableImage> CreateImageAsync(byte[] imageArray) =>
            Task.Run(() => (IEditableImage)new EditableImage(SKBitmap.Decode(imageArray)));
    }

    sealed class EditableImage : IEditableImage
    {
        SKBitmap bitmap;

        public EditableImage(SKBitmap bitmap)
        {
            this.bitmap = bitmap ?? throw new ArgumentException("The data is no image.");
        }

        public IEditableImage Resize(int maxLength)
        {
            double scale = (double)maxLength / Math.Max(bitmap.Width, bitmap.Height);
            var size = new SKImageInfo((int)(bitmap.Width * scale), (int)(bitmap.Height * scale));
            Replace(bitmap.Resize(size, new SKSamplingOptions(SKFilterMode.Linear)));
            return this;
        }

        public IEditableImage Crop(int x, int y, int width, int height)
        {
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > bitmap.Width || y + height > bitmap.Height)
            {
                throw new ArgumentOutOfRangeException(nameof(width), "The area is outside the image.");
            }
            var cropped = new SKBitmap(width, height);
            using (var canvas = new SKCanvas(cropped))
            {
                canvas.DrawBitmap(bitmap, SKRect.Create(x, y, width, height), SKRect.Create(width, height));
            }
            Replace(cropped);
            return this;
        }

        public IEditableImage Rotate(float degree)
        {
            var turn = SKMatrix.CreateRotationDegrees(degree);
            var bounds = turn.MapRect(SKRect.Create(bitmap.Width, bitmap.Height));
            var rotated = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height));
            using (var canvas = new SKCanvas(rotated))
            {
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(turn);
                canvas.DrawBitmap(bitmap, 0, 0);
            }
            Replace(rotated);
            return this;
        }

        public byte[] ToJpeg(float quality = 90)
        {
            using (var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, (int)quality))
            {
                return data.ToArray();
            }
        }

        public void Dispose() => bitmap.Dispose();

        void Replace(SKBitmap next)
        {
            bitmap.Dispose();
            bitmap = next;
        }
    }
}
