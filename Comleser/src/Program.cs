/*
 * Opens the serial port named by the first argument, or COM6 when none is given, and sends data,
 * log, connect and disconnect messages to a single console printer. The process stays alive until
 * Enter is pressed.
 */
using System;
using System.Text;
using System.Windows;
using System.IO.Ports;

namespace Comleser {
    class Program {

        static void Main(string[] args) {
            Connector conn = new Connector();

            conn.setPort(args.Length > 0 ? args[0] : "COM6");

            conn.registerOnDataCallback(logToConsole);
            conn.registerOnLogCallback(logToConsole);
            conn.registerOnConnectCallback(logToConsole);
            conn.registerOnDisconnectCallback(logToConsole);

            conn.start();

            Console.ReadLine();
        }

        /// <summary>
        /// Prints the length, then the ASCII bytes as hex; for "AB" the output is 2 and then "41 42
        /// ".
        /// </summary>
        public static void logToConsole(string str) {
            Console.WriteLine(str.Length);
            if (str.Length > 0) {
                Console.WriteLine(StringToHexString(str, Encoding.ASCII));
            }
        }

        private static string StringToHexString(string s, Encoding encode) {
            // With ASCII, characters outside that range are encoded as '?', which prints as 3f.
            byte[] str = encode.GetBytes(s);
            string result = string.Empty;
            for (int i = 0; i < str.Length; i++) {
                result += Convert.ToString(str[i], 16).PadLeft(2, '0') + " ";
            }
            return result;
        }
    }
}
