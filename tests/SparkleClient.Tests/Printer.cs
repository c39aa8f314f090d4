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
        public static string[] Pages(Action job)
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
            return printed.OrderBy(File.GetLastWriteTimeUtc).SelectMany(pdf => Text(pdf).Split('\f').Reverse().Skip(1).Reverse()).ToArray();
        }

        static string Text(string pdf)
        {
            var info = new ProcessStartInfo("pdftotext", "-layout \"" + pdf + "\" -") { RedirectStandardOutput = true, UseShellExecute = false };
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
