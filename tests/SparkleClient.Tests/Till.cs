using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using Xunit;

namespace SparkleClient.Tests
{
    /// <summary>
    /// The till as Program starts it, in a folder of its own: Cef initialised (its console on port 1337),
    /// MainInterface on the tests' one UI thread, and a static web server on 127.0.0.1 as the server.
    /// </summary>
    class Till : InFolder
    {
        static readonly StringWriter output = new StringWriter();
        readonly int outputStart;
        public readonly StaticServer Server;

        /// <summary>One UI thread runs the tills one after the other, as the program has one UI thread.</summary>
        static readonly BlockingCollection<Action> windows = new BlockingCollection<Action>();
        public MainInterface Window;

        static Till()
        {
            Console.SetOut(TextWriter.Synchronized(output));
            Cef.Initialize(new CefSettings { RemoteDebuggingPort = 1337 }, performDependencyCheck: true, browserProcessHandler: null);
            var ui = new Thread(() => { foreach (Action window in windows.GetConsumingEnumerable()) window(); }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
        }

        public Till(string settings, string serverVersion = "1.0.0", string update = null)
        {
            foreach (string program in new[] { "SparkleClient.exe", "SparkleClientUpdater.exe" })
                System.IO.File.Copy(Path.Combine(AppContext.BaseDirectory, program), File(program));
            Directory.CreateDirectory(File("www/SparkleClientInstaller"));
            System.IO.File.WriteAllText(File("www/SparkleClientInstaller/version.txt"), serverVersion);
            if (update != null) ZipFile.CreateFromDirectory(update, File("www/SparkleClientInstaller/SparkleClient.zip"));
            Server = new StaticServer(File("www"));
            System.IO.File.WriteAllText("SparkleClient.ini", "protokoll=http://\n" + settings.Replace("$SERVER", Server.Url.Substring(7)));
            lock (output) outputStart = output.ToString().Length;

            MainInterface.kundenDisplay = null;
            var started = new ManualResetEventSlim();
            windows.Add(() =>
            {
                // A fresh context for each till, as a new process has.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                Window = new MainInterface(new string[0]);
                started.Set();
                Application.Run(Window);
            });
            if (!started.Wait(60000)) throw new TimeoutException("the till did not start");
            for (int i = 0; i < 100 && (Window.splash.Visible || !Window.browser.IsBrowserInitialized); i++) Thread.Sleep(100); // the page loads
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition(), what);
        }

        /// <summary>What the program sent to its pages since this till started.</summary>
        public string Output { get { lock (output) return output.ToString().Substring(outputStart); } }

        /// <summary>One call of a page into the program, through the console, answered as JSON.</summary>
        public static string Page(string call)
        {
            using (var client = new TcpClient("127.0.0.1", 1337))
            using (var stream = client.GetStream())
            {
                var writer = new StreamWriter(stream) { AutoFlush = true };
                writer.Write(call + "\n");
                return new StreamReader(stream).ReadLine();
            }
        }

        public override void Dispose()
        {
            // As the program's end would: every window of this till closes.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                if (!form.IsDisposed) form.BeginInvoke(new Action(form.Close));
            Server.Dispose();
            base.Dispose();
        }
    }
}
