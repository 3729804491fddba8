using System;
using System.IO;
using System.Reflection;

namespace BridaFen
{
    /// <summary>
    /// Appends each message, with a timestamp, as one line to BridaFen.log beside the assembly.
    /// </summary>
    public class Logger
    {
        private static readonly object logLock = new object();
        private static readonly string logPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "BridaFen.log");

        public static void Log(string message)
        {
            lock (logLock)
            {
                File.AppendAllText(logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }
    }
}
