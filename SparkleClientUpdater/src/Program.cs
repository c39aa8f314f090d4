using System;
using System.Windows.Forms;

namespace SparkleClientUpdater
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // The instance is not kept; Main returns once the constructor does.
            new Updater(args);
        }
    }
}
