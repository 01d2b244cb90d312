// Replacement for iText 7 (not served): iText.Kernel.Geom.PageSize, iText.Kernel.Pdf (PdfWriter, PdfDocument,
// PdfPage) and iText.Kernel.Pdf.Canvas.PdfCanvas, with the members SertifikatManager calls.
// Written from that caller; the PDF itself is made by the served PDFsharp 6.2.4.
using System.IO;
using PdfSharp.Drawing;
using iText.IO.Image;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using SharpDocument = PdfSharp.Pdf.PdfDocument;
using SharpPage = PdfSharp.Pdf.PdfPage;

namespace iText.Kernel.Geom
{
    /// <summary>Ukuran halaman dalam point (1/72 inci).</summary>
    public class PageSize
    {
        public static readonly PageSize A4 = new PageSize(595, 842);

        internal readonly float Width;
        internal readonly float Height;

        internal PageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>Halaman mendatar: lebar dan tinggi ditukar.</summary>
        public PageSize Rotate()
        {
            return new PageSize(Height, Width);
        }
    }
}

namespace iText.Kernel.Pdf
{
    /// <summary>Tujuan PDF: file dibuat saat konstruksi, diisi saat dokumen ditutup.</summary>
    public class PdfWriter
    {
        internal readonly Stream Stream;

        public PdfWriter(string filename)
        {
            Stream = new FileStream(filename, FileMode.Create, FileAccess.Write);
        }
    }

    public class PdfDocument
    {
        internal readonly SharpDocument Inner = new SharpDocument();
        internal readonly PdfWriter Writer;
        internal PageSize DefaultPageSize = PageSize.A4;
        internal PdfPage LastPage;

        public PdfDocument(PdfWriter writer)
        {
            Writer = writer;
        }

        public PdfPage AddNewPage()
        {
            var page = Inner.AddPage();
            page.Width = XUnit.FromPoint(DefaultPageSize.Width);
            page.Height = XUnit.FromPoint(DefaultPageSize.Height);
            LastPage = new PdfPage(page);
            return LastPage;
        }

        internal void Close()
        {
            if (Inner.PageCount == 0)
                AddNewPage();
            Inner.Save(Writer.Stream, true);
        }
    }

    public class PdfPage
    {
        internal readonly SharpPage Inner;

        internal PdfPage(SharpPage inner)
        {
            Inner = inner;
        }

        internal double Height => Inner.Height.Point;

        /// <summary>Menggambar di atas isi halaman yang sudah ada; koordinat PDFsharp: dari kiri atas.</summary>
        internal XGraphics Graphics()
        {
            return XGraphics.FromPdfPage(Inner, XGraphicsPdfPageOptions.Append);
        }
    }
}

namespace iText.Kernel.Pdf.Canvas
{
    public class PdfCanvas
    {
        private readonly PdfPage page;

        public PdfCanvas(PdfPage page)
        {
            this.page = page;
        }

        /// <summary>Gambar direntangkan memenuhi persegi (x, y dari kiri bawah halaman).</summary>
        public void AddImageFittedIntoRectangle(ImageData image, PageSize rect, bool asInline)
        {
            using (var gfx = page.Graphics())
            using (var img = XImage.FromStream(new MemoryStream(image.Bytes)))
            {
                gfx.DrawImage(img, 0, page.Height - rect.Height, rect.Width, rect.Height);
            }
        }
    }
}

namespace iText.IO.Image
{
    public class ImageData
    {
        internal readonly byte[] Bytes;

        internal ImageData(byte[] bytes)
        {
            Bytes = bytes;
        }
    }

    public static class ImageDataFactory
    {
        /// <summary>Membaca file gambar (JPEG/PNG) sekarang juga.</summary>
        public static ImageData Create(string filename)
        {
            return new ImageData(File.ReadAllBytes(filename));
        }
    }
}
