/*
 * Prints a PDF by first rendering every page into an in-memory bitmap with render, then drawing
 * those bitmaps on the printer, one per PrintPage event of a PrintDocument. FromFile owns the
 * bitmaps and disposes them once Print has returned. Extra copies come from cycling through the
 * page list, not from the printer driver.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Models;

namespace PDFPrint
{
    /// <summary>Prints a PDF on the default printer: each page rendered by pdfium (Docnet) into a bitmap.</summary>
    public class Print
    {
        /// <summary>
        /// pdfium measures pages in points (1/72 inch), so the scale 300/72 ≈ 4.17 turns an A4 page
        /// of 595×842 points into about 2480×3508 pixels.
        /// </summary>
        private const double renderDpi = 300;

        public static void FromFile(string path, Config config, int copies)
        {
            List<Bitmap> pages = render(path);
            int printed = 0;
            PrintDocument printDocument = new PrintDocument();
            printDocument.PrintController = new StandardPrintController();
            printDocument.DocumentName = path;
            printDocument.PrintPage += (sender, e) =>
            {
                // printed counts the pages drawn over all copies, and the modulo restarts the list
                // for each copy: 3 pages and 2 copies give indices 0,1,2,0,1,2.
                Bitmap page = pages[printed % pages.Count];
                // Mono's printers report no printable area; the whole page stands in for it there.
                RectangleF area = e.PageSettings.PrintableArea.IsEmpty ? e.PageBounds : e.PageSettings.PrintableArea;
                // The smaller ratio fits the whole bitmap into the area and keeps its aspect. area
                // is in hundredths of an inch, so an A4 bitmap 2480 px wide in an area 827 units
                // wide gives a scale near 0.33.
                float scale = System.Math.Min(area.Width / page.Width, area.Height / page.Height);
                e.Graphics.DrawImage(page, area.X, area.Y, page.Width * scale, page.Height * scale);
                // Printing stops after pages × copies events, for example 3 × 2 = 6.
                e.HasMorePages = ++printed < pages.Count * copies;
            };
            printDocument.Print();
            pages.ForEach(p => p.Dispose());
        }

        private static List<Bitmap> render(string path)
        {
            List<Bitmap> pages = new List<Bitmap>();
            using (var reader = DocLib.Instance.GetDocReader(path, new PageDimensions(renderDpi / 72)))
            {
                for (int i = 0; i < reader.GetPageCount(); i++)
                {
                    using (var pageReader = reader.GetPageReader(i))
                    {
                        int width = pageReader.GetPageWidth(), height = pageReader.GetPageHeight();
                        Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                        BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                        byte[] bgra = pageReader.GetImage();
                        // pdfium yields BGRA rows, which is the in-memory byte order of
                        // Format32bppArgb. 32-bit rows carry no padding, so one flat copy fills
                        // the bitmap.
                        Marshal.Copy(bgra, 0, data.Scan0, bgra.Length);
                        bitmap.UnlockBits(data);
                        bitmap.SetResolution((float)renderDpi, (float)renderDpi);
                        pages.Add(bitmap);
                    }
                }
            }
            return pages;
        }
    }
}
