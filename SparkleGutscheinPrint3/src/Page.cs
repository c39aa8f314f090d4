/*
 * Wraps a page's Graphics and records in currentY the bottom edge of the last text drawn, so
 * PrintBlocks with autoY can stack beneath it. The PrintareaOffset fields are set per page by
 * PrintGutschein and subtracted by PrintBlock. Image drawing leaves currentY unchanged.
 */
using System.Drawing;

namespace SparkleGutscheinPrint3
{
    class Page
    {
        public Graphics graphics;
        public float currentY = 0;
        public float PrintareaOffsetX = 0;
        public float PrintareaOffsetY = 0;

        public Page(Graphics graphics)
        {
            this.graphics = graphics;
        }

        /// <summary>
        /// Measuring with the rectangle's size makes the wrapped height match the drawing. For
        /// example, rect.Y 20 with a wrapped height of 12.3 gives currentY 32.3.
        /// </summary>
        public void DrawString(string text, Font font, RectangleF rect)
        {
            SizeF size = graphics.MeasureString(text, font, new SizeF(rect.Width, rect.Height));
            currentY = rect.Y + size.Height;

            graphics.DrawString(text, font, Brushes.Black, rect);
        }

        public void DrawString(string text, Font font, float x, float y, StringFormat format)
        {
            SizeF size = graphics.MeasureString(text, font, new PointF(x, y), format);
            currentY = y + size.Height;

            graphics.DrawString(text, font, Brushes.Black, x, y, format);
        }

        public void DrawImage(Image image, float x, float y)
        {
            graphics.DrawImage(image, x, y);
        }

        public void DrawImage(Image image, float x, float y, float width, float height)
        {
            graphics.DrawImage(image, x, y, width, height);
        }
    }
}
