using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SparkleClient
{
    /// <summary>
    /// The till's settings: one name=value line per field in SparkleClient.ini in the working
    /// directory (the file SparkleClientUpdater keeps out of updates). A missing file or key keeps
    /// the default. protokoll is joined directly to server, so it carries the scheme separator.
    /// </summary>
    public class SparkleClientConfig
    {
        private const string fileName = "SparkleClient.ini";

        public string protokoll = "https://";
        public string server = "";
        public string bondrucker = "";
        public string hauptdisplay = "";
        public string kundendisplay = "";
        public string ComPort = "";
        public string ComBaud = "";
        public string TSSComPort = "";
        public string NetzwerkleserIP = "";
        public string NetzwerkleserPort = "";
        public string paperNearEndComPort = "";
        public bool showKundenDisplay = false;
        public bool noFullscreen = false;
        public bool debugConsole = false;

        public SparkleClientConfig()
        {
            if (!File.Exists(fileName)) return;
            foreach (string line in File.ReadAllLines(fileName))
            {
                int separator = line.IndexOf('=');
                FieldInfo field = separator > 0 ? GetType().GetField(line.Substring(0, separator).Trim()) : null;
                if (field != null)
                {
                    field.SetValue(this, Convert.ChangeType(line.Substring(separator + 1), field.FieldType));
                }
            }
        }

        public void Save()
        {
            File.WriteAllLines(fileName, GetType().GetFields().Select(f => f.Name + "=" + f.GetValue(this)));
        }
    }
}
