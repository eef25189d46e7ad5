// Replacement for the Xam.Plugins.Forms.ImageEdit plugin (not served): decodes, scales and encodes
// images with SkiaSharp.
using System.IO;
using System.Threading.Tasks;
using Plugin.ImageEdit.Abstractions;
using SkiaSharp;

namespace Plugin.ImageEdit.Abstractions
{
    /// <summary>
    /// Resize swaps in a scaled bitmap, disposing the old one and returning the same object, so
    /// every holder sees the new size.
    /// </summary>
    public interface IEditableImage
    {
        IEditableImage Resize(int width, int height);
        byte[] ToJpeg(int quality);
    }
}

namespace Plugin.ImageEdit
{
    public class CrossImageEdit
    {
        public static CrossImageEdit Current { get; } = new CrossImageEdit();

        public Task<IEditableImage> CreateImageAsync(Stream stream) =>
            Task.FromResult<IEditableImage>(new SkiaImage(SKBitmap.Decode(stream)
                ?? throw new InvalidDataException("The stream holds no image.")));

        class SkiaImage : IEditableImage
        {
            SKBitmap bitmap;

            public SkiaImage(SKBitmap bitmap) => this.bitmap = bitmap;

            public IEditableImage Resize(int width, int height)
            {
                var resized = bitmap.Resize(new SKImageInfo(width, height), SKFilterQuality.High);
                bitmap.Dispose();
                bitmap = resized;
                return this;
            }

            public byte[] ToJpeg(int quality)
            {
                using (var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, quality))
                    return data.ToArray();
            }
        }
    }
}
