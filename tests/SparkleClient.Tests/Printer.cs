using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SparkleClient.Tests
{
    /// <summary>The printer's stand-in: CUPS' queue PDF (cups-pdf) writes each job as a PDF to ~/PDF.</summary>
    static class Printer
    {
        public const string Name = "PDF";
        static readonly string output = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");

        /// <summary>Runs job and returns the text (pdftotext) of each page it printed, in order.</summary>
        public static string[] Pages(Action job) => Jobs(job).SelectMany(PageTexts).ToArray();

        /// <summary>Runs job and returns the PDFs it printed, in order.</summary>
        public static string[] Jobs(Action job)
        {
            Directory.CreateDirectory(output);
            var before = Directory.GetFiles(output);
            job();
            string[] printed = null;
            for (int i = 0; i < 100; i++)
            {
                Thread.Sleep(300);
                var now = Directory.GetFiles(output).Except(before).ToArray();
                if (printed != null && now.Length == printed.Length && now.Length > 0) break;
                printed = now;
            }
            return printed.OrderBy(File.GetLastWriteTimeUtc).ToArray();
        }

        public static string[] PageTexts(string pdf)
        {
            string[] pages = Tool("pdftotext", "-layout \"" + pdf + "\" -").Split('\f'); // each page ends with a form feed
            return pages.Take(pages.Length - 1).ToArray();
        }

        /// <summary>How many pixels of a page, rendered grey at 20 dpi, are dark.</summary>
        public static int DarkPixels(string pdf, int page)
        {
            string pgm = Tool("pdftoppm", $"-gray -r 20 -f {page} -l {page} \"{pdf}\"", latin1: true);
            string[] header = pgm.Split(new[] { '\n' }, 4); // P5, size, maximum, pixels
            return header[3].Count(c => c < 128);
        }

        static string Tool(string file, string args, bool latin1 = false)
        {
            var info = new ProcessStartInfo(file, args) { RedirectStandardOutput = true, UseShellExecute = false };
            if (latin1) info.StandardOutputEncoding = System.Text.Encoding.GetEncoding("iso-8859-1");
            using (var p = Process.Start(info)) return p.StandardOutput.ReadToEnd();
        }
    }

    /// <summary>A test's own working directory, as the shipped folder is the programs' one.</summary>
    public class InFolder : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "sparkle-" + Guid.NewGuid().ToString("N"));
        readonly string previous = Directory.GetCurrentDirectory();

        public InFolder()
        {
            Directory.CreateDirectory(Folder);
            Directory.SetCurrentDirectory(Folder);
        }

        public string File(string name) => Path.Combine(Folder, name);

        public virtual void Dispose() => Directory.SetCurrentDirectory(previous);
    }
}
