/*
 * This is the application's entry point. It configures and starts CEF once, runs MainInterface as
 * the main message loop, and shuts CEF down when that loop ends. The user agent sent to the server
 * carries the client version, the enabled local features, the Chromium version and the primary
 * screen's resolution. PrintDirect sends byte arrays unchanged to a Windows printer queue through
 * winspool, in a fixed open, document, page, write and close order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using CefSharp;
using CefSharp.WinForms;
using System.Reflection;

namespace SparkleClient
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // A 64-bit process only triggers this warning; start-up continues anyway.
            if (IntPtr.Size == 8) {
                System.Windows.Forms.MessageBox.Show("SparkleClient muss 32-Bit kompiliert werden, sonst läuft CEF auf den ELOs nicht","Fehler!");
            }
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            CefSettings cefSettings = new CefSettings();
            cefSettings.RemoteDebuggingPort = 1337;
            Cef.EnableHighDPISupport();
            SparkleClientConfig config = new SparkleClientConfig();
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(assembly.Location);
            string version = fvi.FileVersion;

            List<string> userAgentParams = new List<string>();

            if (config.bondrucker != "") userAgentParams.Add("localBondruck");
            // This uses the same condition MainInterface uses to create the customer display, so
            // the flag matches whether that display exists.
            if (config.showKundenDisplay && Screen.AllScreens.Length > 1) userAgentParams.Add("kundendisplay");
            if (config.noFullscreen) userAgentParams.Add("noFullscreen");
            if (config.debugConsole) userAgentParams.Add("debugConsole");

            Screen hauptDisplay = Screen.AllScreens.Where(s => s.Primary).Single();
            cefSettings.UserAgent = "SparkleClient/"+version+" ("+string.Join(",",userAgentParams)+") Chromium/"+Cef.ChromiumVersion+" "+hauptDisplay.Bounds.Width.ToString()+"x"+hauptDisplay.Bounds.Height.ToString();
            cefSettings.Locale = "de";

            // CEF can be initialized only once per process, so the guard skips a second call.
            if (!Cef.IsInitialized) Cef.Initialize(cefSettings, performDependencyCheck: true, browserProcessHandler: null);

            Application.Run(new MainInterface(args));

            // This line runs only after Application.Run returns, which happens once the main form
            // has closed and its FormClosed handler has finished.
            Cef.Shutdown();
            
        }
    }


    public class PrintDirect
    {
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "OpenPrinter")]
        public static extern long OpenPrinter(string pPrinterName, ref IntPtr phPrinter, Int32 pDefault);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "StartDocPrinter")]
        public static extern long StartDocPrinter(IntPtr hPrinter, Int32 Level, ref DOCINFO pDocInfo);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "StartPagePrinter", ExactSpelling = true)]
        public static extern long StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv",
        EntryPoint = "WritePrinter",
        SetLastError = true,
        ExactSpelling = true,
        CallingConvention = CallingConvention.StdCall)]
        private static extern bool WritePrinter(
        IntPtr hPrinter,
        IntPtr pBytes,
        UInt32 dwCount,
        out UInt32 dwWritten);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "EndPagePrinter", ExactSpelling = true)]
        public static extern long EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "EndDocPrinter", ExactSpelling = true)]
        public static extern long EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "ClosePrinter", ExactSpelling = true)]
        public static extern long ClosePrinter(IntPtr hPrinter);

        public static void Print(String printerNameOrAddress, byte[] text, String documentName)
        {
            IntPtr hPrinter = new IntPtr(0);
            // WritePrinter takes a raw pointer, so the bytes are copied into unmanaged memory that
            // is released at the end.
            IntPtr pBytes = Marshal.AllocHGlobal(text.Length);
            Marshal.Copy(text, 0, pBytes, text.Length);

            UInt32 dwCount = 0;

            DOCINFO RawDocInfo = new DOCINFO();
            RawDocInfo.pDocName = documentName;
            // The "RAW" data type makes the spooler pass the bytes straight to the printer without
            // rendering them through the driver, so the array must already contain the printer's
            // own commands.
            RawDocInfo.pDataType = "RAW";

            OpenPrinter(printerNameOrAddress, ref hPrinter, 0);
            // Level 1 tells StartDocPrinter that RawDocInfo is a DOC_INFO_1 structure.
            StartDocPrinter(hPrinter, 1, ref RawDocInfo);
            StartPagePrinter(hPrinter);

            try {
                // dwCount stays 0 if nothing is written; it is checked only after cleanup.
                WritePrinter(hPrinter, pBytes, (UInt32)text.Length, out dwCount);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            EndPagePrinter(hPrinter);
            EndDocPrinter(hPrinter);
            ClosePrinter(hPrinter);

            // The printer is closed and the memory freed before the length check, so a short write
            // still releases both. For example, 80 of 120 bytes produces "80 von 120 Bytes
            // gedruckt".
            Marshal.FreeHGlobal(pBytes);
            // the caller learns of a receipt the spooler did not take
            if (dwCount != text.Length) throw new Exception("Bondrucker " + printerNameOrAddress + ": " + dwCount + " von " + text.Length + " Bytes gedruckt");
        }
    }
}
