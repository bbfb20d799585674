using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace elletor.core.Converters
{
    public static class BitmapToBitmapImage
    {
        /// <summary>
        /// A WPF image of the bitmap, decoded at the size given.
        /// </summary>
        public static BitmapImage ConvertToBitmapImage(Bitmap bitmap, int width, int height)
        {
            if (bitmap == null)
                return null;
            using (var memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Png);
                // Rewinds the stream after saving, so decoding starts at the first byte.
                memory.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = memory;
                // OnLoad reads the whole stream inside EndInit, so the image stays valid after the
                // using block disposes the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                // Setting both width and height stretches the image to exactly that size, without
                // keeping the aspect ratio.
                image.DecodePixelWidth = width;
                image.DecodePixelHeight = height;
                image.EndInit();
                // Frozen, so the image cannot change and can be used from other threads.
                image.Freeze();
                return image;
            }
        }
    }
}
