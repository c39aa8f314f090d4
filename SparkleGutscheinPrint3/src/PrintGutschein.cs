/*
 * Parses the JSON argument's "config" and "blocks", builds the Config, loads its fonts and
 * deserializes each block, reporting and skipping malformed ones. If either font is neither loaded
 * from a file nor an installed family, it prints the font list and stops. Otherwise printMe
 * selects the printer and paper size and prints one page, on which pd_PrintPage sets up the Page
 * and draws the frame and every block in JSON order. All of this runs from the constructor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Windows.Forms;

namespace SparkleGutscheinPrint3
{
    public class PrintGutschein
    {
        Page page;
        Config config;
        IList<PrintBlock> blocks;

        public PrintGutschein(string argument)
        {
            JObject json = JObject.Parse(argument);
            config = JsonConvert.DeserializeObject<Config>(json["config"].ToString());
            config.loadFonts();

            // The config is shared before any block exists, while the page is set later, once per
            // printed page.
            PrintBlock.setConfig(config);

            IList<JToken> results = json["blocks"].Children().ToList();
            blocks = new List<PrintBlock>();

            foreach (JToken result in results)
            {
                try
                {
                    // Each block is deserialized on its own, so one bad entry does not drop the
                    // others.
                    PrintBlock block = JsonConvert.DeserializeObject<PrintBlock>(result.ToString());
                    blocks.Add(block);
                }
                catch (Exception ex) {
                    showError(ex.Message);
                }
            }

            // A font that is neither a loaded font file nor an installed family prints the list of usable fonts instead.
            if ((config.regularFontFamily == null && !fontExists(config.Font)) || (config.boldFontFamily == null && !fontExists(config.BoldFont)))
            {
                new FontList().print();
                return;
            }

            printMe();
        }

        public void printMe()
        {
            PrintDocument printDocument = new PrintDocument();
            printDocument.PrintController = new StandardPrintController();
            printDocument.DocumentName = "Gutschein";
            try
            {
                printDocument.PrinterSettings.PrinterName = config.Printer;

                PrinterSettings.PaperSizeCollection pgs = printDocument.PrinterSettings.PaperSizes;
                PaperSize pg = null;
                foreach (PaperSize p in pgs)
                {
                    // Paper names must match the preset exactly.
                    if (p.PaperName == config.PaperSizePreset)
                    {
                        pg = p;
                        break;
                    }
                }

                if (pg == null)
                {
                    // PaperSize takes hundredths of an inch, so millimetres are divided by 0.254.
                    // For example, 210 mm gives 826.
                    pg = new PaperSize(config.PaperSizePreset, (int)(config.Paper_Width / 0.254), (int)(config.Paper_Height / 0.254));
                }

                // A paper wider than it is tall prints in landscape.
                if (config.Paper_Width > config.Paper_Height)
                {
                    printDocument.DefaultPageSettings.Landscape = true;
                }

                printDocument.DefaultPageSettings.PaperSize = pg;
                printDocument.PrintPage += new PrintPageEventHandler(pd_PrintPage);
                printDocument.Print();
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void pd_PrintPage(object sender, PrintPageEventArgs ev)
        {
            page = new Page(ev.Graphics);
            // PrintableArea is in hundredths of an inch, and multiplying by 0.254 converts it to
            // millimetres. For example, 16 gives 4.064 mm.
            page.PrintareaOffsetX = ev.PageSettings.PrintableArea.Left * 0.254f;
            page.PrintareaOffsetY = ev.PageSettings.PrintableArea.Top * 0.254f;
            // This must be set before any block draws, because all block coordinates and sizes are
            // millimetres.
            ev.Graphics.PageUnit = GraphicsUnit.Millimeter;

            PrintBlock.setPage(page); 

            // The frame is placed at the configured offsets with the paper's size, without
            // subtracting the printable-area margin.
            if (config.drawFrame)
            {
                using (var pen = new System.Drawing.Pen(System.Drawing.Brushes.Black, 0.2f))
                    ev.Graphics.DrawRectangle(pen, config.X_offset, config.Y_offset, config.Paper_Width, config.Paper_Height);
            }

            // Order matters, because autoY blocks follow whichever text was drawn just before
            // them.
            foreach (PrintBlock block in blocks)
            {
                block.print();
            }

            ev.HasMorePages = false;
        }

        /// <summary>
        /// Compares family names exactly and case-sensitively against every installed family.
        /// </summary>
        private bool fontExists(string fontName)
        {
            System.Drawing.Text.InstalledFontCollection installedFontCollection = new System.Drawing.Text.InstalledFontCollection();
            System.Drawing.FontFamily[] fontFamilies = installedFontCollection.Families;

            int FoundCount = fontFamilies.Length;
            for (int j = 0; j < FoundCount; ++j)
            {
                if (fontFamilies[j].Name == fontName)
                {
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// If MessageBox.Show throws, the message is written to the Windows event log under this
        /// program's source name.
        /// </summary>
        public static void showError(string error) {
            try
            {
                MessageBox.Show(error);
            }
            catch (Exception) {
                EventLog appLog = new EventLog();
                appLog.Source = "SparkleGutscheinPrint3";
                appLog.WriteEntry(error);
            }
        }
    }
}
