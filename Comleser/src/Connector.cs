/*
 * Wraps one serial port so that received text is passed to a registered data callback and errors
 * go to an optional log callback. Callers set port, baud and parity and register callbacks before
 * calling start, which checks those settings, builds the port, hooks the receive handler and opens
 * it. If reading or the data callback throws in the receive handler, the port is closed, a
 * disconnect message is sent and start runs again to reopen it.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;


namespace Comleser {
    public class Connector {

        private SerialPort client;
        private string port = "COM1";
        private int baud = 9600;
        private Parity parity = Parity.None;

        private Action<string> onDataCallback = null;
        private Action<string> onLogCallback = null;
        private Action<string> onConnectCallback = null;
        private Action<string> onDisconnectCallback = null;

        private byte[] m_byBuff = new byte[32];

        private int reconnectCountdownMax = 10;
        private int reconnectCountdown = 0;
        private int reconnectCountdownWaittime = 30;

        public Connector() {
        }

        public void setPort(string Port) {
            port = Port;
        }

        public void setBaud(int Baud) {
            baud = Baud;
        }

        public void setParity(Parity P) {
            parity = P;
        }

        /// <summary>
        /// Required: start throws ArgumentException while this is still null.
        /// </summary>
        public void registerOnDataCallback(Action<string> c) {
            onDataCallback = c;
        }

        public void registerOnLogCallback(Action<string> c) {
            onLogCallback = c;
        }

        public void registerOnConnectCallback(Action<string> c) {
            onConnectCallback = c;
        }

        public void registerOnDisconnectCallback(Action<string> c) {
            onDisconnectCallback = c;
        }

        /// <summary>
        /// Messages are dropped without error when no log callback is registered.
        /// </summary>
        public void log(String a) {
            if (onLogCallback == null) return;
            onLogCallback(a);
        }

        /// <summary>
        /// Any exception, including the one raised when start has not yet created the port, is
        /// logged instead of thrown.
        /// </summary>
        public void write(string str) {            
            try {
                client.Write(str);
            } catch (Exception ex) {
                log(ex.ToString());
            }
        }

        /// <summary>
        /// Validation errors are thrown, but failures while creating or opening the port are only
        /// logged, so a normal return does not prove the port is open.
        /// </summary>
        public void start() {
            if (port.Length == 0) throw new System.ArgumentException("IP ist leer", "original");
            if (baud == 0) throw new System.ArgumentException("Port ist leer", "original");
            if (onDataCallback == null) throw new System.ArgumentException("Callback ist leer", "original");

            try {
                client = new SerialPort(port, baud, parity);
                client.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
                client.Open();
            } catch (Exception ex) {
                log(ex.ToString());
            }
        }

        /// <summary>
        /// ReadExisting hands over whatever text is buffered at that moment, so one message may
        /// arrive split across several callbacks.
        /// </summary>
        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e) {
            try {
                onDataCallback(client.ReadExisting());
            } catch (Exception) {
                client.Close();
                if (onDisconnectCallback != null) {
                    onDisconnectCallback("Disconnect from " + port);
                }
                // Creates a new SerialPort and hooks the handler onto it again.
                start();
            }
        }
    }
}
