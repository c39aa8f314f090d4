/*
 * Represents one element of the voucher, deserialized from a JSON block. print dispatches on type
 * to text, barcode, redemption boxes or image. All blocks share the static config and page, so
 * setConfig must run before any print and setPage before each page's blocks. Coordinates are
 * millimetres, shifted by addX and addY. Text blocks can shrink their font to fit maxLines or
 * maxBottomY, and autoY blocks continue below the previous text through page.currentY.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using GenCode128;

namespace SparkleGutscheinPrint3
{
    internal class PrintBlock
    {
        public string type;
        public string text;
        public int fontSize;
        public float x;
        public float y;
        public float width;
        public float height;
        public bool autoY = false;
        public float marginTop = 0;
        public float marginBottom = 0;
        public bool bold = false;
        public int EinloeseKaestchen_Anzahl = 0;
        public bool rotate = false;
        public int maxLines = 0;
        public int maxBottomY = 0;

        private static Config config;
        private static Page page;

        public PrintBlock(string text, int fontSize, float x, float y)
        {
            this.text = text;
            this.fontSize = fontSize;
            this.x = x;
            this.y = y;
        }

        public static void setConfig(Config config)
        {
            PrintBlock.config = config;
        }

        public static void setPage(Page page)
        {
            PrintBlock.page = page;
        }

        public void print()
        {
            // A null or unrecognised type falls through to text printing.
            switch (type)
            {
                case "barcode":
                    printBarcode();
                    break;
                case "einloesekaestchen":
                    // With the config flag off, the block is skipped without any output.
                    if (config.Print_EinloeseKaestchen) {
                        printEinloesekaestchen();
                    }
                    break;
                case "image":
                    printImage();
                    break;
                default:
                    printText();
                    break;
            }
        }

        private void printText()
        {
            // With autoY set, the block starts marginTop below the last text's bottom. For
            // example, currentY 40 and marginTop 2 give 42, before the offsets are added.
            float finalY = autoY ? page.currentY + marginTop : y;

            PointF point = new PointF(addX(x), addY(finalY));
            // A width of 0 means the page width. The height is always Paper_Height, which only
            // limits how far wrapping is measured.
            float tmpWidth = width == 0 ? config.Page_Width : width;
            SizeF size = new SizeF(tmpWidth, config.Paper_Height);
            RectangleF rect = new RectangleF(point, size);
            Font font = makeFont(bold, fontSize);

            // Empty text returns before drawing, so currentY and marginBottom are left untouched.
            if (text == null || text == "") return;
            // maxLines takes precedence over maxBottomY. Both reduce the size one point at a time,
            // stopping at 1 even if the text still does not fit.
            if (maxLines != 0)
            {
                while (getNumLines(text, font, size) > maxLines && fontSize > 1)
                {
                    fontSize--;
                    font.Dispose();
                    font = makeFont(bold, fontSize);
                }
            }
            else if (maxBottomY != 0) {

                // The limit is measured from the already shifted Y. For example, maxBottomY 100
                // and point.Y 85 allow 15 mm of text height.
                float maxHeight = maxBottomY - point.Y;

                while (page.graphics.MeasureString(text, font, size).Height > (maxHeight) && fontSize > 1)
                {
                    fontSize--;
                    font.Dispose();
                    font = makeFont(bold, fontSize);
                }
            }

            page.DrawString(text, font, rect);
            font.Dispose();

            // Applied after DrawString has set currentY, so the next autoY block starts
            // marginBottom further down.
            if(marginBottom != 0) page.currentY += marginBottom;
        }

        /// <summary>
        /// A size of 0 becomes 10. Bold blocks use the bold family in Bold style when that style
        /// exists, and otherwise its regular style. Without a loaded family, the configured name is
        /// passed to Font as an installed family name.
        /// </summary>
        private Font makeFont(bool bold, int fontSize) {
            Font font = null;
            if (fontSize == 0) fontSize = 10;
            if (bold)
            {
                if (config.boldFontFamily != null)
                {
                    if (config.boldFontFamily.IsStyleAvailable(FontStyle.Bold))
                    {
                        font = new Font(config.boldFontFamily, fontSize, FontStyle.Bold);
                    }
                    else
                    {
                        font = new Font(config.boldFontFamily, fontSize);
                    }
                }
                else
                {
                    font = new Font(config.BoldFont, fontSize);
                }
            }
            else
            {
                if (config.regularFontFamily != null)
                {
                    font = new Font(config.regularFontFamily, fontSize);
                }
                else
                {
                    font = new Font(config.Font, fontSize);
                }
            }

            return font;
        }

        /// <summary>
        /// Divides the wrapped height of the text by the height of one "X" and rounds up. For
        /// example, 13.1 / 4.4 = 2.98 gives 3 lines.
        /// </summary>
        private static int getNumLines(string text, Font font, SizeF size)
        {
            SizeF s = page.graphics.MeasureString("X", font, size);

            return (int)Math.Ceiling(page.graphics.MeasureString(text, font, size).Height / s.Height);
        }

        private void printBarcode()
        {
            try
            {
                using var barcodeImage = Code128Rendering.MakeBarcodeImage(text, 1, false);
                // Ratio of the printer's horizontal DPI to the barcode bitmap's resolution. For
                // example, 600 / 96 = 6.25.
                float ppmm = page.graphics.DpiX / barcodeImage.HorizontalResolution;

                int bcWidth;
                int bcHeight;
                if (width != 0)
                {
                    // With a width given, the pixel size is width × ratio × 3.8 and height × ratio
                    // × 3, with the height defaulting to 9. For example, width 40 and ratio 6.25
                    // give 950 px, and height 9 gives 169 px.
                    bcWidth = (int)Math.Round(width * ppmm * 3.8);
                    var tmpHeight = height == 0 ? 9 : height;
                    bcHeight = (int)Math.Round(tmpHeight * ppmm * 3);
                }
                else
                {
                    bcWidth = (int)Math.Round(barcodeImage.Width * ppmm);
                    bcHeight = (int)Math.Round(barcodeImage.Height * ppmm);
                }

                using Bitmap final = new Bitmap(bcWidth, bcHeight + (int)(10 * ppmm));
                // The extra 10 × ratio pixels of height hold the caption under the bars. Setting
                // the resolution to the printer DPI makes each bitmap pixel one printer dot when
                // page.DrawImage draws it at natural size.
                final.SetResolution(page.graphics.DpiX, page.graphics.DpiY);

                using Font font = new Font("Arial", 10 * ppmm, GraphicsUnit.Pixel);
                using (Graphics gfx = Graphics.FromImage(final))
                {
                    // Each output channel becomes 1.5 × (R+G+B) − 1, clamped to 0..1. Black (sum
                    // 0) stays black, white (sum 3) stays white, and greys are pushed toward
                    // either end. Together with nearest-neighbour scaling, this keeps the
                    // stretched bars hard-edged.
                    float[][] colorMatrixElements = {
                       new float[] {1.5f,  1.5f,  1.5f,  0, 0},
                       new float[] {1.5f,  1.5f,  1.5f,  0, 0},
                       new float[] {1.5f,  1.5f,  1.5f,  0, 0},
                       new float[] {0,  0,  0,  1, 0},
                       new float[] {-1, -1, -1, 0, 1}
                    };
                    using var ia = new System.Drawing.Imaging.ImageAttributes();
                    ia.SetColorMatrix(new System.Drawing.Imaging.ColorMatrix(colorMatrixElements));
                    gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;

                    gfx.Clear(System.Drawing.Color.White);

                    var destRectangle = new Rectangle(0, 0, bcWidth, bcHeight);
                    gfx.DrawImage(barcodeImage, destRectangle, 0, 0, barcodeImage.Width, barcodeImage.Height, GraphicsUnit.Pixel, ia);

                    SizeF stringSize = gfx.MeasureString(text, font);
                    // Centres the caption horizontally, one pixel below the bars.
                    var txtX = bcWidth / 2 - stringSize.Width / 2;
                    var txtY = bcHeight + 1;
                    gfx.DrawString(text, font, Brushes.Black, txtX, txtY);
                }

                if (rotate) {
                    // Rotation happens after the caption is drawn, so the caption turns with the
                    // bars.
                    final.RotateFlip(RotateFlipType.Rotate270FlipNone);
                }

                page.DrawImage(final, addX(x), addY(y));
            }
            catch (Exception ex)
            {
                // Errors are shown and the remaining blocks still print.
                PrintGutschein.showError(ex.Message);
            }
        }

        private void printEinloesekaestchen()
        {
            // The text holds the box count, and non-numeric text makes Convert.ToInt16 throw. A
            // count of 1 or less draws nothing. Each box is one 'q' character in Wingdings.
            int anzahl = Convert.ToInt16(text);
            if (anzahl > 1)
            {
                string ekaestchen = new string('q', anzahl);
                using (var font = new Font("wingdings", fontSize))
                    page.DrawString(ekaestchen, font, addX(x), addY(y), new StringFormat());
            }
        }

        /// <summary>
        /// text is an image file path. The image is drawn width millimetres wide, with its height
        /// following the aspect ratio, and the file is deleted once drawn, so a later print of the
        /// same path reports it missing.
        /// </summary>
        private void printImage() {
            if (File.Exists(text))
            {
                try
                {
                    Image image = Image.FromFile(text);
                    var ratio = (float)image.Height / image.Width;
                    page.DrawImage(image, addX(x), addY(y), width, width * ratio);
                    image.Dispose();
                    File.Delete(text);
                }
                catch (Exception ex)
                {
                    PrintGutschein.showError(ex.Message);
                }

            }
            else
            {
                MessageBox.Show(text + " nicht gefunden");
            }
        }

        /// <summary>
        /// The printer's Graphics origin is the corner of the printable area, so that margin is
        /// subtracted and the configured offset added. For example, x 10, X_offset 2 and
        /// PrintareaOffsetX 4.2 give 7.8.
        /// </summary>
        private float addX(float x) {
            return x + config.X_offset - page.PrintareaOffsetX;
        }

        private float addY(float y)
        {
            return y + config.Y_offset - page.PrintareaOffsetY;
        }
    }
}
