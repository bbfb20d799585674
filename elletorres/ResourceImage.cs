using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace elletor.res
{
    /// <summary>
    /// The ribbon's icons, embedded in this assembly under Resources.
    /// </summary>
    public static class ResourceImage
    {
        /// <summary>
        /// The image of the embedded PNG with that file name; null when there is none.
        /// </summary>
        public static ImageSource GetIcon(string fileName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName = assembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith("." + fileName));
            if (resourceName == null)
                return null;
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                BitmapDecoder decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                return decoder.Frames[0];
            }
        }
    }
}
