/*
 * A dialog that takes one picture from the camera when it is built and shows it. The preview is
 * not refreshed afterwards. Without a picture, the take button is disabled and a message replaces
 * the preview. After ShowDialog returns OK, the caller reads snapshot.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SparkleClient
{
    /// <summary>Shows the camera's picture; "Foto aufnehmen" keeps it as snapshot and returns OK.</summary>
    public class CaptureMemberFoto : Form
    {
        public Bitmap snapshot;

        public CaptureMemberFoto()
        {
            Bitmap picture = Webcam.Camera.Picture();
            Text = "Mitgliedsfoto";
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(480, 420);

            Button take = new Button { Text = "Foto aufnehmen", Dock = DockStyle.Bottom, Enabled = picture != null };
            Button cancel = new Button { Text = "Abbrechen", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            take.Click += (sender, e) =>
            {
                // A new Bitmap is kept, so snapshot stands apart from the image the PictureBox
                // displays.
                snapshot = new Bitmap(picture);
                DialogResult = DialogResult.OK;
            };
            Control view = picture != null
                ? (Control)new PictureBox { Image = picture, SizeMode = PictureBoxSizeMode.Zoom, Dock = DockStyle.Fill }
                : new Label { Text = "Keine Kamera gefunden.", TextAlign = ContentAlignment.MiddleCenter, Dock = DockStyle.Fill };
            // WinForms docks controls from the end of the collection backwards. cancel therefore
            // takes the bottom edge, take sits above it, and the view fills what remains.
            Controls.Add(view);
            Controls.Add(take);
            Controls.Add(cancel);
            CancelButton = cancel;
        }
    }
}
