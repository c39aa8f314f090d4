using System.Drawing;
using System.Windows.Forms;

namespace SparkleClient
{
    /// <summary>Shown while the till's page loads; CEFLoadHandler hides it after the first frame load.</summary>
    public class Splash : Form
    {
        public Splash()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            Size = new Size(320, 80);
            BackColor = Color.White;
            Controls.Add(new Label { Text = "SparkleClient wird geladen …", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }
    }
}
