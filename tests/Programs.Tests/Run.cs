/*
 * Test helpers that start external programs with all three standard streams redirected. Stdout and
 * stderr lines go, in arrival order, into one buffer that tests poll. Run finds the repository
 * root by walking up from the test binaries to SparkleClient.sln and runs programs there unless
 * told otherwise. PtyPair runs socat through a Run, so disposing the pair ends socat.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Programs.Tests
{
    /// <summary>Starts a program as its README does and collects what it prints.</summary>
    sealed class Run : IDisposable
    {
        public static readonly string Root = FindRoot();
        /// <summary>
        /// Shipped("") gives the bin folder itself, which tests use as a working directory.
        /// </summary>
        public static string Shipped(string name) => Path.Combine(Root, "bin", name);

        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        public Run(string file, string args, string workingDirectory = null, string path = null)
        {
            var info = new ProcessStartInfo(file, args)
            {
                RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true,
                UseShellExecute = false, WorkingDirectory = workingDirectory ?? Root,
            };
            // Prepends path with a colon, the Unix PATH form, so programs there win over
            // same-named ones elsewhere.
            if (path != null) info.Environment["PATH"] = path + ":" + Environment.GetEnvironmentVariable("PATH");
            process = Process.Start(info);
            // Both handlers run on reader threads, so every access to output takes the lock. A
            // null Data marks the end of a stream.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public string Output { get { lock (output) return output.ToString(); } }

        public void Type(string line) { process.StandardInput.WriteLine(line); process.StandardInput.Flush(); }

        /// <summary>Waits until the output holds text (count times), else fails with what was printed.</summary>
        public void WaitFor(string text, int count = 1, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            // Output is rescanned every 100 ms. Counting occurrences lets a test wait for the nth
            // repeat of the same message.
            while (Occurrences(Output, text) < count)
            {
                if (DateTime.Now > until) throw new TimeoutException("'" + text + "' not printed:\n" + Output);
                Thread.Sleep(100);
            }
        }

        public int Exit(int seconds = 30)
        {
            if (!process.WaitForExit(seconds * 1000)) throw new TimeoutException("still running:\n" + Output);
            // The wait without a timeout also waits for the asynchronous readers to drain, so
            // Output is complete once ExitCode is returned.
            process.WaitForExit();
            return process.ExitCode;
        }

        static int Occurrences(string s, string text)
        {
            int n = 0;
            // Matches don't overlap because the search resumes after each match: "aa" in "aaa"
            // counts 1.
            for (int i = s.IndexOf(text); i >= 0; i = s.IndexOf(text, i + text.Length)) n++;
            return n;
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "SparkleClient.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        public void Dispose()
        {
            // Kill(true) also ends the process's descendants. An InvalidOperationException is
            // ignored, so the Process is still disposed.
            try { if (!process.HasExited) process.Kill(true); } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }

    /// <summary>A socat pty pair standing in for a serial device: the program opens Port, the test writes to Device.</summary>
    sealed class PtyPair : IDisposable
    {
        public readonly string Port, Device;
        readonly Run socat;

        public PtyPair()
        {
            string dir = Directory.CreateTempSubdirectory("pty").FullName;
            Port = Path.Combine(dir, "port");
            Device = Path.Combine(dir, "device");
            socat = new Run("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={Device}");
            // Waits up to 50 × 100 ms = 5 s for socat to create both links, then goes on whether
            // they exist or not.
            for (int i = 0; i < 50 && !(File.Exists(Port) && File.Exists(Device)); i++) Thread.Sleep(100);
        }

        /// <summary>
        /// Each call opens the device end, writes the bytes and closes it again. The bytes arrive
        /// at Port for the program under test.
        /// </summary>
        public void Send(params byte[] bytes)
        {
            using var device = new FileStream(Device, FileMode.Open, FileAccess.Write);
            device.Write(bytes, 0, bytes.Length);
        }

        public void Dispose() => socat.Dispose();
    }
}
