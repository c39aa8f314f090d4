using System.Drawing;
using System.Windows.Forms;

namespace SparkleClient
{
    static class DpiUtils
    {
        /// <summary>The DPI of the screen the control is on.</summary>
        public static int GetPerMonitorDpiForControl(Control control)
        {
            using (Graphics graphics = control.CreateGraphics())
            {
                return (int)graphics.DpiX;
            }
        }
    }
}
