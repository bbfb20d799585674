// Replacement for iText 7's image data (iText.IO.Image): image bytes read from a file or web
// address, or given in memory.
using System;
using System.IO;
using System.Net;

namespace iText.IO.Image
{
    public class ImageData
    {
        internal byte[] Bytes { get; }

        internal ImageData(byte[] bytes)
        {
            Bytes = bytes;
        }
    }

    public static class ImageDataFactory
    {
        public static ImageData Create(Uri url)
        {
            if (url.IsFile)
                return new ImageData(File.ReadAllBytes(url.LocalPath));
            using (var client = new WebClient())
                return new ImageData(client.DownloadData(url));
        }

        public static ImageData Create(byte[] bytes)
        {
            return new ImageData(bytes);
        }
    }
}
