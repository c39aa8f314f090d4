using System;
using System.IO.Ports;

namespace TSSRead
{
    public class TSS
    {
        private SerialPort comport;
        private string Port = "";
        private Action<string> callbackEpc;
        private Action<string> callbackLog;
        // hex of a frame begun in an earlier event
        private string pending = "";

        // get available comports
        public string[] getPort()
        {
            return SerialPort.GetPortNames();
        }

        // set comport
        public void setPort(string Port)
        {
            this.Port = Port;
        }

        // set callback
        // callback needs to have only one string parameter and returns void
        public void setCallback(Action<string> c)
        {
            callbackEpc = c;
        }

        // set log callback
        // callback needs to have only one string parameter and returns void
        public void setLogCallback(Action<string> c)
        {
            callbackLog = c;
        }

        // start listening on comport
        public void start()
        {
            // Both checks run before the port is created, so a missing setting never opens the
            // port.
            if (Port == "")
            {
                throw new Exception("Port muss gesetzt sein.");
            }
            if (callbackEpc == null)
            {
                throw new Exception("Callback funktion nicht gesetzt.");
            }

            // create serial
            comport = new SerialPort(Port, 115200, Parity.None, 8, StopBits.One);
            // add event on data receive
            comport.DataReceived += port_DataReceived;
            // try to open the comport
            try
            {
                writeLog("Versuche Port zu öffnen...");
                comport.Open();
                writeLog("Port offen!");
            }
            catch (Exception)
            {
                writeLog("Kann Comport nicht öffnen");
            }
        }

        /// <summary>
        /// Runs on a SerialPort worker thread, not the main thread, so callbacks are invoked from
        /// that thread too.
        /// </summary>
        void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // get all bytes, that are available
            int bytes = comport.BytesToRead;
            // if no bytes are available return
            if (bytes == 0)
            {
                return;
            }
            // read available bytes
            byte[] ByteData = new byte[bytes];
            // One event may deliver a partial or several frames; a partial frame is kept and joined
            // with the next event's bytes, unless those begin a new frame.
            comport.Read(ByteData, 0, bytes);
            // convert bytes to hex string
            string hexString = ByteToHexString(ByteData);
            if (!hexString.StartsWith("5500F10000120080")) hexString = pending + hexString;
            // a frame with a 16-byte EPC is 52 characters long
            pending = hexString.Length < 52 ? hexString : "";
            if(hexString == "")
            {
                return;
            }
            // Each byte becomes two hex characters, so all later lengths count characters, e.g. 2
            // trailing bytes are 4 characters.
            writeLog("Daten Convertiert: " + hexString);
            // strip first bytes
            hexString = hexString.Replace("5500F10000120080", "");
            // check if enough data is available
            if(hexString.Length <= 4)
            {
                return;
            }
            writeLog("Daten replaced: " + hexString);
            // strip last 2 bytes
            hexString = hexString.Substring(0, hexString.Length-4);
            // check if valid data left
            if(hexString == "" || (hexString.Length != 24 && hexString.Length != 32))
            {
                return;
            }
            writeLog("Daten substr: " + hexString);

            // write into callback
            pending = "";
            callbackEpc?.Invoke(hexString);
        }

        void writeLog(string str)
        {
            callbackLog?.Invoke(str);
        }

        public string ByteToHexString(byte[] binary)
        {
            string str = "";
            for (int i=0; i < binary.Length; i++)
            {
                // X2 gives uppercase, zero-padded pairs, e.g. 0x0A becomes "0A", matching the
                // header string.
                str += binary[i].ToString("X2");
            }
            return str;
        }
    }
}
