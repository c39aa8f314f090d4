// Stand-in for the GenCode128 barcode library (not served by any registry): only the member that
// SparkleGutscheinPrint3 calls. The Code 128 encoding itself is ZXing.Net's.
using System.Drawing;
using ZXing.OneD;

namespace GenCode128
{
    public static class Code128Rendering
    {
        private const int quietZoneModules = 10;
        private const int heightModules = 50;

        /// <summary>
        /// Draws the Code 128 encoding of text, black bars on white, each module barWeight pixels
        /// wide; a quiet zone of 10 modules on each side only when addQuietZone is set.
        /// </summary>
        public static Image MakeBarcodeImage(string text, int barWeight, bool addQuietZone)
        {
            bool[] modules = new Code128Writer().encode(text);
            int margin = addQuietZone ? quietZoneModules * barWeight : 0;
            Bitmap image = new Bitmap(modules.Length * barWeight + 2 * margin, heightModules * barWeight);
            image.SetResolution(96, 96); // callers scale by the resolution; a screen bitmap has 96 dpi
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.White);
                for (int i = 0; i < modules.Length; i++)
                {
                    if (modules[i]) graphics.FillRectangle(Brushes.Black, margin + i * barWeight, 0, barWeight, image.Height);
                }
            }
            return image;
        }
    }
}
