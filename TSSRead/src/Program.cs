using System;

namespace TSSRead
{
    class Program
    {
        static void Main(string[] args)
        {
            // create instance
            TSS tss = new TSS();
            // get available ports
            string[] ports = tss.getPort();
            // The printed index is what the user types; it maps straight back into the ports
            // array.
            int i = 0;
            foreach (string port in ports)
            {
                Console.WriteLine(i + ":" + port);
                i++;
            }
            Console.Write("Bitte Comport auswählen: ");
            string input = Console.ReadLine();
            int index;
            if (!int.TryParse(input, out index) || index < 0 || index >= ports.Length)
            {
                Console.WriteLine("Kein Comport mit dieser Nummer.");
                return;
            }
            // set port
            tss.setPort(ports[index]);
            // set callback
            tss.setCallback(logme);
            // a port that cannot be opened is reported through the log
            tss.setLogCallback(logme);
            // start listening on comport
            tss.start();
            // Keeps the process alive so the background DataReceived handler can keep firing until
            // Enter is pressed.
            Console.ReadLine();
        }

        // example of callback function
        public static void logme(string str)
        {
            Console.WriteLine(str);
        }
    }
}
