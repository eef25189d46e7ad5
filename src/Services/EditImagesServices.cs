/*
 * Shrinks photos and re-encodes them as JPEG streams or byte arrays, using either SkiaSharp or
 * Plugin.ImageEdit. SaveAndSetImageSize also writes its result to the documents folder. Each
 * method returns new data built from the input stream.
 */
using SkiaSharp;
using System;
using System.IO;
using System.Threading.Tasks;
using TrashAnalyzer.Helpers;
using Xamarin.Forms;

namespace TrashAnalyzer.Services
{
	internal class EditImagesServices
	{
        /// <summary>
        /// The defaults give a 160 by 107 output, and the fixed target size does not keep the
        /// source's aspect ratio. Any decode, resize or encode failure returns null instead of
        /// throwing.
        /// </summary>
        public Stream ResizeImageSK(Stream inputImage, int resizedWidth = 160, int resizedHeight = 107)
        {
            try
            {
                var imageInfo = new SKImageInfo(resizedWidth, resizedHeight);
                // The photo is decoded at its own size, and Resize then brings it to the target size.
                using (var originalBitmap = SKBitmap.Decode(inputImage))
                using (var scaledBitmap = originalBitmap.Resize(imageInfo, SKFilterQuality.High))
                using (var scaledImage = SKImage.FromPixels(scaledBitmap.PeekPixels()))
                using (var data = scaledImage.Encode(SKEncodedImageFormat.Jpeg, 100))
                {
                    // The bytes are copied into a new MemoryStream, so the stream stays usable
                    // after data is disposed.
                    return new MemoryStream(data.ToArray());
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<Stream> SaveAndSetImageSize(Stream stream, int height, int width, string imageName)
        {
           
            // An existing file with the same name is overwritten.
            var fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), imageName);
            
            var image = await Plugin.ImageEdit.CrossImageEdit.Current.CreateImageAsync(stream);
            image.Resize(height,width);
            byte[] newBytes = image.ToJpeg(80);
            // Only the file write is guarded: a failure while creating or resizing the image still
            // reaches the caller.
            try
            {
                File.WriteAllBytes(fileName, newBytes);
                return new MemoryStream(newBytes);
            }
            catch (Exception)
            {
                return null;
            }

        }

        public static async Task<byte[]> ImageToArray(Stream stream, int height, int width)
        {
            var image = await Plugin.ImageEdit.CrossImageEdit.Current.CreateImageAsync(stream);
            image.Resize(height, width);
            return image.ToJpeg(80);
        }
	}
}
