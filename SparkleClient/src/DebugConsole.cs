/*
 * Win32 imports that give the process a console window and release it again. When either returns
 * false, Marshal.GetLastWin32Error holds the reason.
 */
using System.Runtime.InteropServices;

namespace SparkleClient
{
    /// <summary>The console window of debugConsole=true.</summary>
    static class DebugConsole
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeConsole();
    }
}
