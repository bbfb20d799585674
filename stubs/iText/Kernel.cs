// Replacement for iText 7's kernel (iText.Kernel.*): the writer, the PDF document, colours, fonts and
// URI actions the add-in calls. The file itself is written through PDFsharp (see Renderer.cs).
using System.Collections.Generic;
using System.Security.Cryptography;
using PdfSharp.Fonts;

namespace iText.Kernel.Pdf
{
    /// <summary>Where the PDF goes.</summary>
    public class PdfWriter
    {
        internal string Path { get; }

        public PdfWriter(string path)
        {
            Path = path;
        }
    }

    public class PdfDocument
    {
        internal PdfWriter Writer { get; }

        public PdfDocument(PdfWriter writer)
        {
            Writer = writer;
        }
    }
}

namespace iText.Kernel.Pdf.Action
{
    /// <summary>A link opened when its element is clicked.</summary>
    public class PdfAction
    {
        internal string Uri { get; private set; }

        public static PdfAction CreateURI(string uri)
        {
            return new PdfAction { Uri = uri };
        }
    }
}

namespace iText.Kernel.Colors
{
    public abstract class Color
    {
        internal int R { get; set; }
        internal int G { get; set; }
        internal int B { get; set; }
    }

    public class DeviceRgb : Color
    {
        public DeviceRgb(int r, int g, int b)
        {
            R = r;
            G = g;
            B = b;
        }
    }
}

namespace iText.Kernel.Font
{
    /// <summary>A font made from TrueType bytes; PDFsharp finds it by its face name.</summary>
    public class PdfFont
    {
        internal string FaceName { get; }

        internal PdfFont(string faceName)
        {
            FaceName = faceName;
        }
    }

    public static class PdfFontFactory
    {
        public enum EmbeddingStrategy
        {
            PREFER_EMBEDDED
        }

        public static PdfFont CreateFont(byte[] fontProgram, EmbeddingStrategy embeddingStrategy)
        {
            return new PdfFont(BytesFontResolver.Register(fontProgram));
        }
    }

    /// <summary>
    /// PDFsharp's font resolver: it serves the font bytes given to PdfFontFactory.CreateFont, each
    /// under a face name made from a hash of its bytes. An unknown family gets the first font given.
    /// </summary>
    internal class BytesFontResolver : IFontResolver
    {
        private static readonly Dictionary<string, byte[]> fonts = new Dictionary<string, byte[]>();
        private static string first;

        internal static string Register(byte[] bytes)
        {
            lock (fonts)
            {
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new BytesFontResolver();
                string name;
                using (var sha = SHA1.Create())
                    name = "itext-" + System.BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "").Substring(0, 16);
                fonts[name] = bytes;
                if (first == null)
                    first = name;
                return name;
            }
        }

        internal static bool HasFonts
        {
            get { lock (fonts) return first != null; }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            lock (fonts)
                return new FontResolverInfo(fonts.ContainsKey(familyName) ? familyName : first);
        }

        public byte[] GetFont(string faceName)
        {
            lock (fonts)
                return fonts.TryGetValue(faceName, out var bytes) ? bytes : null;
        }
    }
}
