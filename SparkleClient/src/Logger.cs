/*
 * Writes timestamped info, warning and error lines through System.Diagnostics.Trace to
 * sparkleclient.log in the working directory. Each public method sets up the file listener on its
 * first call if that has not happened yet.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
namespace SparkleClient
{
    class Logger
    {
        private static bool init = false;
        public static void initme()
        {
            init = true;
            // AutoFlush writes every entry to the file straight away, without waiting for a buffer
            // to fill.
            System.Diagnostics.Trace.AutoFlush = true;
            Trace.Listeners.Add(new TextWriterTraceListener("sparkleclient.log"));
        }

        public static void info(string value)
        {
            if (!init)
            {
                initme();
            }
            System.Diagnostics.Trace.TraceInformation(format(value));
        }
        public static void warning(string value)
        {
            if (!init)
            {
                initme();
            }
            System.Diagnostics.Trace.TraceWarning(format(value));
        }
        public static void error(string value)
        {
            if (!init)
            {
                initme();
            }
            System.Diagnostics.Trace.TraceError(format(value));
        }

        private static string format(string value)
        {
            // DateTime.Now.ToString() follows the current culture's date and time format.
            return DateTime.Now.ToString() + ": " + value;
        }
    }
}
