// Stand-in for Syncfusion.Pdf.Graphics.PdfFont and PdfTrueTypeFont: a TrueType font read from a stream is
// handed to PDFsharp through a font resolver (keyed by the font's SHA-256) and embedded where it is drawn.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Syncfusion.Pdf.Graphics
{
    public abstract class PdfFont
    {
        protected PdfFont(float size)
        {
            Size = size;
        }

        public float Size { get; }

        internal abstract XFont XFont { get; }
    }

    [Flags]
    public enum PdfFontStyle { Regular = 0, Bold = 1, Italic = 2, Underline = 4, Strikeout = 8 }

    public class PdfTrueTypeFont : PdfFont
    {
        private readonly string _family;
        private readonly PdfFontStyle _style;

        /// <summary>
        /// The unicode and embed arguments are ignored here: the font is always embedded and drawn
        /// with Unicode encoding, whereas Syncfusion honours both flags.
        /// </summary>
        public PdfTrueTypeFont(Stream fontStream, float size, bool unicode, bool embed) : this(fontStream, size)
        {
        }

        public PdfTrueTypeFont(Stream fontStream, bool unicode, PdfFontStyle style, float size) : this(fontStream, size)
        {
            _style = style;
        }

        public PdfTrueTypeFont(Stream fontStream, float size) : base(size)
        {
            using (var buffer = new MemoryStream())
            {
                fontStream.CopyTo(buffer);
                _family = StreamFontResolver.Register(buffer.ToArray());
            }
        }

        internal override XFont XFont =>
            new XFont(_family, Size, (XFontStyleEx)(int)_style, new XPdfFontOptions(PdfFontEncoding.Unicode));
    }

    internal class StreamFontResolver : IFontResolver
    {
        private static readonly ConcurrentDictionary<string, byte[]> Fonts = new ConcurrentDictionary<string, byte[]>();
        private static readonly object Lock = new object();

        internal static string Register(byte[] font)
        {
            lock (Lock)
            {
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new StreamFontResolver();
            }
            string family;
            using (var sha = SHA256.Create())
                family = "ttf-" + BitConverter.ToString(sha.ComputeHash(font)).Replace("-", "");
            Fonts.TryAdd(family, font);
            return family;
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) =>
            Fonts.ContainsKey(familyName) ? new FontResolverInfo(familyName) : null;

        public byte[] GetFont(string faceName) => Fonts.TryGetValue(faceName, out var font) ? font : null;
    }
}
