/*
 * Gathers the names of all installed font families when it is constructed, writing each one to the
 * console. print sends a single page to the default printer with a notice that the font is
 * missing, followed by the comma-separated names. Any exception during printing is caught and
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Text;

namespace SparkleGutscheinPrint3
{
    public class FontList
    {
        Page page;
        FontFamily[] fontFamilies;
        List<string> fontFamilyNames = new List<string>();

        public FontList()
        {
            InstalledFontCollection installedFontCollection = new InstalledFontCollection();

            // Get the array of FontFamily objects.
            fontFamilies = installedFontCollection.Families;

            string familyName;
            int FoundCount = fontFamilies.Length;
            for (int j = 0; j < FoundCount; ++j)
            {
                familyName = fontFamilies[j].Name;
                fontFamilyNames.Add(familyName);
                Console.WriteLine(familyName);
            }
        }

        public void print()
        {
            PrintDocument printDocument = new PrintDocument();
            // StandardPrintController prints without the progress dialog that PrintDocument shows
            // by default.
            printDocument.PrintController = new StandardPrintController();
            printDocument.DocumentName = "FontList";
            try
            {
                printDocument.PrintPage += new PrintPageEventHandler(pd_PrintPage);
                printDocument.Print();
            }
            catch (Exception)
            {
            }
        }

        private void pd_PrintPage(object sender, PrintPageEventArgs ev)
        {
            page = new Page(ev.Graphics);
            // With millimetre units, the 200×287 rectangle at (10,10) reaches to 210×297 mm. The
            // list wraps inside it, and text past its bottom is not printed, since only one page
            // is produced.
            ev.Graphics.PageUnit = GraphicsUnit.Millimeter;
            PointF point = new PointF(10, 10);
            SizeF size = new SizeF(200, 287);
            RectangleF rect = new RectangleF(point, size);
            Font font = new Font("Arial", 12);
            string text = "Font nicht installiert. Folgende Fonts können verwendet werden: " + Environment.NewLine + string.Join(", ", fontFamilyNames);
            page.DrawString(text, font, rect);
            ev.HasMorePages = false;
        }
    }
}
