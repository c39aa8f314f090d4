/*
 * Checks that PDFPrint prints a two-page PDF as two pages with matching ink. TwoPagePdf draws the
 * source through the PDF print queue. The printed copy's pages are counted with pdftotext, and
 * each page's dark pixels at 20 dpi must lie within 20% of the source's.
 */
using System.Drawing;
using System.Drawing.Printing;
using Xunit;

namespace SparkleClient.Tests
{
    public class PdfPrintTests
    {
        /// <summary>A 2-page PDF, made by the printer stand-in: page 1 a bar at the top, page 2 one at the bottom.</summary>
        static string TwoPagePdf()
        {
            int page = 0;
            var document = new PrintDocument { PrintController = new StandardPrintController() };
            document.PrintPage += (s, e) =>
            {
                e.Graphics.FillRectangle(Brushes.Black, 100, page == 0 ? 100 : 800, 600, 200);
                // HasMorePages is true after page 0 and false after page 1, so exactly two pages
                // are printed.
                e.HasMorePages = ++page < 2;
            };
            return Assert.Single(Printer.Jobs(document.Print));
        }

        [Fact]
        public void A_two_page_PDF_prints_as_two_pages_with_the_same_content()
        {
            string source = TwoPagePdf();
            string printed = Assert.Single(Printer.Jobs(() => PDFPrint.Print.FromFile(source, new PDFPrint.Config(), 1)));
            Assert.Equal(2, Printer.PageTexts(printed).Length);
            for (int page = 1; page <= 2; page++)
            {
                int expected = Printer.DarkPixels(source, page);
                // With 1000 dark pixels on the source page, any count from 800 to 1200 passes.
                Assert.InRange(Printer.DarkPixels(printed, page), expected * 0.8, expected * 1.2);
            }
        }
    }
}
