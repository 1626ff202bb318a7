// Stand-in for the PdfiumViewer library (not served by the package registry): PdfDocument.Load,
// PageCount, PageSizes and Render, as the program calls them. It hands the work on to the served
// Docnet.Core package, which renders the pages with the same PDFium engine.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Models;

namespace PdfiumViewer
{
    public class PdfDocument : IDisposable
    {
        private readonly string _path;

        private PdfDocument(string path)
        {
            _path = path;
            using var reader = DocLib.Instance.GetDocReader(path, new PageDimensions(1.0));
            PageCount = reader.GetPageCount();
            var sizes = new List<SizeF>(PageCount);
            for (int i = 0; i < PageCount; i++)
            {
                // At scale 1 a page is as many pixels as it is points (1/72 inch).
                using var page = reader.GetPageReader(i);
                sizes.Add(new SizeF(page.GetPageWidth(), page.GetPageHeight()));
            }
            PageSizes = sizes.AsReadOnly();
        }

        public static PdfDocument Load(string path)
        {
            if (!System.IO.File.Exists(path))
            {
                throw new System.IO.FileNotFoundException("PDF file not found", path);
            }
            return new PdfDocument(path);
        }

        public int PageCount { get; }

        /// <summary>Page sizes in points.</summary>
        public IList<SizeF> PageSizes { get; }

        /// <summary>
        /// Renders one page, scaled to the width asked for, on white into a width x height bitmap.
        /// The dpi values only matter to the original library's text hinting and are not used.
        /// </summary>
        public Image Render(int page, int width, int height, float dpiX, float dpiY, bool forPrinting)
        {
            double scale = width / (double)PageSizes[page].Width;
            using var reader = DocLib.Instance.GetDocReader(_path, new PageDimensions(scale));
            using var pageReader = reader.GetPageReader(page);
            int w = pageReader.GetPageWidth();
            int h = pageReader.GetPageHeight();
            byte[] bgra = pageReader.GetImage(RenderFlags.RenderAnnotations);

            using var rendered = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            var data = rendered.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < h; y++)
            {
                Marshal.Copy(bgra, y * w * 4, data.Scan0 + y * data.Stride, w * 4);
            }
            rendered.UnlockBits(data);

            var result = new Bitmap(width, height);
            using (var g = Graphics.FromImage(result))
            {
                g.Clear(Color.White);
                g.DrawImage(rendered, 0, 0, w, h);
            }
            return result;
        }

        public void Dispose()
        {
        }
    }
}
