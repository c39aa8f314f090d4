// Plain stand-in for CefSharp (the Chromium browser control): no Chromium, no rendering. Instead of
// Chromium's remote debugging port, Cef.Initialize opens a line console on 127.0.0.1 through which
// a person makes the page's calls into the program (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using CefSharp.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CefSharp
{
    public class CefSettings
    {
        public int RemoteDebuggingPort;
        public string UserAgent;
        public string Locale;
    }

    public interface IBrowserProcessHandler { }

    public static class CefSharpSettings
    {
        public static bool LegacyJavascriptBindingEnabled;
    }

    public static class Cef
    {
        private static TcpListener console;

        /// <summary>Objects the pages can call, by the name they were registered under.</summary>
        internal static readonly Dictionary<string, object> registered = new Dictionary<string, object>();

        /// <summary>
        /// This stub returns a fixed value. CefSharp reports the version of the Chromium it
        /// bundles.
        /// </summary>
        public static string ChromiumVersion => "0.0.0.0";

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Empty in this stub. In CefSharp it makes the process DPI aware.
        /// </summary>
        public static void EnableHighDPISupport() { }

        /// <summary>Opens the console: each line "name.method(arg, …)" (arguments as JSON) calls that public
        /// method of the object registered under name and is answered with the result as JSON, or the error's
        /// message; "console.error(\"text\")" raises ConsoleMessage on the most recently created browser.</summary>
        public static bool Initialize(CefSettings settings, bool performDependencyCheck, IBrowserProcessHandler browserProcessHandler)
        {
            // performDependencyCheck and browserProcessHandler are ignored here and no Chromium
            // process starts, unlike CefSharp, which can check its files and launches the browser
            // process.
            console = new TcpListener(IPAddress.Loopback, settings.RemoteDebuggingPort);
            console.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = console.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            IsInitialized = true;
            return true;
        }

        public static void Shutdown()
        {
            console?.Stop();
            IsInitialized = false;
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream()))
            using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" })
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim() != "") writer.WriteLine(Call(line.Trim()));
                }
            }
        }

        internal static string Call(string line)
        {
            try
            {
                int dot = line.IndexOf('.'), open = line.IndexOf('(');
                string name = line.Substring(0, dot), method = line.Substring(dot + 1, open - dot - 1);
                JArray args = JArray.Parse("[" + line.Substring(open + 1, line.LastIndexOf(')') - open - 1) + "]");
                if (name == "console" && method == "error")
                {
                    ChromiumWebBrowser.newest?.RaiseConsoleMessage(LogSeverity.Error, (string)args[0]);
                    return "null";
                }
                object target;
                lock (registered)
                {
                    if (!registered.TryGetValue(name, out target)) return name + " is not defined";
                }
                MethodInfo info = target.GetType().GetMethods().FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Count);
                if (info == null) return name + "." + method + " is not a function";
                object[] values = info.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray();
                return JsonConvert.SerializeObject(info.Invoke(target, values));
            }
            catch (TargetInvocationException ex)
            {
                return ex.InnerException.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }

    public class BindingOptions
    {
        public static BindingOptions DefaultBinder { get; } = new BindingOptions();
    }

    public interface IJavascriptObjectRepository
    {
        void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null);
    }

    internal class JavascriptObjectRepository : IJavascriptObjectRepository
    {
        /// <summary>
        /// isAsync and options are ignored here. In CefSharp, isAsync makes the object's methods
        /// return promises to the page.
        /// </summary>
        public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
        {
            lock (Cef.registered) Cef.registered[name] = objectToBind;
        }
    }
}

namespace CefSharp.Internals
{
    internal static class Nothing { }
}
