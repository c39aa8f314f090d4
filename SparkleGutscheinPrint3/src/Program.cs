/*
 * Takes one URL-escaped argument. "listfonts", in any case, only writes the installed families to
 * the console. Any other value is treated as the print JSON, and running with no argument prints
 * usage text.
 */
using System;

namespace SparkleGutscheinPrint3
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args != null && args.Length > 0)
            {
                string jsonPrintingData = Uri.UnescapeDataString(args[0]);

                if (jsonPrintingData.ToLower().Equals("listfonts"))
                {
                    new FontList();
                    return;
                }

                PrintGutschein gutschein = new PrintGutschein(jsonPrintingData);
            }
            else
            {
                Console.WriteLine("Brauche Parameter!!");
                Console.WriteLine("listfonts listet alle installierten FontFamilies");
            }
        }
    }
}
