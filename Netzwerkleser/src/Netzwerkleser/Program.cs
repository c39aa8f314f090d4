/*
 * Console front end: connects a Leser to the endpoint given in the first two arguments, or to
 * built-in defaults, prints every callback message, and echoes typed lines.
 */
using System;


namespace Netzwerkleser
{
     class Program
    {
        static void Main(string[] args)
        {
            Leser l = new Leser();
            // Both arguments are used only when at least two are given, so a single argument falls
            // back to both defaults; a non-numeric port makes Convert.ToInt32 throw.
            l.setConnection(args.Length > 1 ? args[0] : "192.168.0.52", args.Length > 1 ? Convert.ToInt32(args[1]) : 4000);
            l.registerOnConnectCallback(logToConsole);
            l.registerOnDataCallback(logToConsole);
            l.registerOnDisconnectCallback(logToConsole);
            l.registerOnLogCallback(logToConsole);
            // start blocks through its one-second wait and any reconnect waits before the input
            // loop begins.
            l.start();

            while (true)
            {
                String s =  Console.ReadLine();
                // Without standard input the callbacks go on.
                if (s == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                Console.WriteLine("");
                Console.WriteLine(s);
            }
            
        }

        public static void logToConsole(string str)
        {
            Console.WriteLine(str);
        }
    }
}
