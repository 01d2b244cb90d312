// Replacement for iText 7 (not served): iText.Layout.Document, iText.Layout.Element.Paragraph and
// iText.Layout.Properties.TextAlignment, with the members SertifikatManager calls (paragraphs at a fixed
// position). Written from that caller; text is drawn by the served PDFsharp 6.2.4 with the DejaVu Sans
// fonts of Debian's fonts-dejavu-core (a font resolver, as PDFsharp's core build finds no system fonts).
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Layout.Element;
using iText.Layout.Properties;

namespace iText.Layout
{
    public class Document
    {
        private readonly PdfDocument pdfDocument;

        public Document(PdfDocument pdfDoc, PageSize pageSize)
        {
            pdfDocument = pdfDoc;
            pdfDoc.DefaultPageSize = pageSize;
        }

        /// <summary>Paragraf ditulis di halaman terakhir pada posisinya; baris dipatah sesuai lebarnya.</summary>
        public Document Add(Paragraph paragraph)
        {
            // Only paragraphs placed with SetFixedPosition are drawn here, and any other paragraph
            // throws NotSupportedException, unlike iText, which flows such paragraphs down the
            // page.
            if (paragraph.Width == null)
                throw new NotSupportedException("Hanya paragraf dengan SetFixedPosition yang didukung.");
            var page = pdfDocument.LastPage ?? pdfDocument.AddNewPage();
            // Text is set in DejaVu Sans, read from the local font folder, where iText uses
            // Helvetica by default.
            var font = DejaVuFontResolver.Font(paragraph.FontSize, paragraph.Bold);
            using (var gfx = page.Graphics())
            {
                var lines = Wrap(gfx, font, paragraph.Text, paragraph.Width.Value);
                double leading = paragraph.FontSize * 1.2;
                // Kotak paragraf berdiri di atas "bottom"; baseline baris terakhir sedikit di atasnya.
                double baseline = paragraph.Bottom + paragraph.FontSize * 0.35 + leading * (lines.Count - 1);
                foreach (var line in lines)
                {
                    double x = paragraph.Left;
                    if (paragraph.Alignment == TextAlignment.CENTER)
                        x += (paragraph.Width.Value - gfx.MeasureString(line, font).Width) / 2;
                    gfx.DrawString(line, font, XBrushes.Black, x, page.Height - baseline, XStringFormats.BaseLineLeft);
                    baseline -= leading;
                }
            }
            return this;
        }

        public void Close()
        {
            pdfDocument.Close();
        }

        private static List<string> Wrap(XGraphics gfx, XFont font, string text, double width)
        {
            var lines = new List<string>();
            string line = null;
            foreach (var word in text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var candidate = line == null ? word : line + " " + word;
                if (line != null && gfx.MeasureString(candidate, font).Width > width)
                {
                    lines.Add(line);
                    candidate = word;
                }
                line = candidate;
            }
            if (line != null)
                lines.Add(line);
            return lines;
        }
    }

    /// <summary>DejaVu Sans (biasa/tebal) dari /usr/share/fonts untuk PDFsharp.</summary>
    internal class DejaVuFontResolver : IFontResolver
    {
        private const string Dir = "/usr/share/fonts/truetype/dejavu/";

        static DejaVuFontResolver()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new DejaVuFontResolver();
        }

        internal static XFont Font(float size, bool bold)
        {
            return new XFont("DejaVu Sans", size, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(isBold ? "DejaVuSans-Bold" : "DejaVuSans");
        }

        public byte[] GetFont(string faceName)
        {
            var path = Dir + faceName + ".ttf";
            if (!File.Exists(path))
                throw new FileNotFoundException("Font tidak ditemukan (paket Debian fonts-dejavu-core).", path);
            return File.ReadAllBytes(path);
        }
    }
}

namespace iText.Layout.Element
{
    public class Paragraph
    {
        internal readonly string Text;
        internal float Left, Bottom;
        internal float? Width;
        internal float FontSize = 12;
        internal bool Bold;
        internal TextAlignment Alignment;

        public Paragraph(string text)
        {
            Text = text ?? "";
        }

        /// <summary>Sudut kiri bawah (dari kiri bawah halaman, dalam point) dan lebar paragraf.</summary>
        public Paragraph SetFixedPosition(float left, float bottom, float width)
        {
            Left = left;
            Bottom = bottom;
            Width = width;
            return this;
        }

        public Paragraph SetBold()
        {
            Bold = true;
            return this;
        }

        public Paragraph SetFontSize(float fontSize)
        {
            FontSize = fontSize;
            return this;
        }

        public Paragraph SetTextAlignment(TextAlignment alignment)
        {
            Alignment = alignment;
            return this;
        }
    }
}

namespace iText.Layout.Properties
{
    /// <summary>
    /// Only LEFT and CENTER exist here, while iText also has RIGHT, JUSTIFIED and JUSTIFIED_ALL.
    /// </summary>
    public enum TextAlignment
    {
        LEFT,
        CENTER
    }
}
