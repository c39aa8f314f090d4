using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace SparkleClient
{
    partial class MainInterface
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainInterface));
            this.SuspendLayout();
            // 
            // MainInterface
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "MainInterface";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Sparkle";
            this.FormClosed += MainInterface_FormClosed;
            this.ResumeLayout(false);

        }
        #endregion

        private void MainInterface_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (config.debugConsole)
            {
                DebugConsole.FreeConsole();
            }

            if (updateRequested)
            {
                ProcessStartInfo usi = new ProcessStartInfo
                {
                    FileName = "SparkleClientUpdater.exe",
                    Arguments = String.Format("{0} {1}", config.protokoll + config.server, " update "),
                    UseShellExecute = true,
                    RedirectStandardOutput = false,
                    CreateNoWindow = false
                };

                using (Process process = Process.Start(usi))
                {
                }
            }

            this.bdruckServer?.listener?.Dispose();
            this.bdruckServer = null;
        }
    }
}
