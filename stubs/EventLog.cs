// Stand-in for the Windows event log (System.Diagnostics.EventLog), which this machine lacks:
// the package of that name only throws off Windows, and its EventLog cannot stand beside this one,
// so EventLogEntryType comes from here too. Entries go to the program's log file (and stderr).
using System.IO;

namespace System.Diagnostics
{
    public enum EventLogEntryType
    {
        Error = 1,
        Warning = 2,
        Information = 4,
        SuccessAudit = 8,
        FailureAudit = 16
    }

    public class EventLog : IDisposable
    {
        static readonly object fileLock = new object();

        /// <summary>The file every entry is appended to; the program's start points it at its log file.</summary>
        public static string LogFilePath = Path.Combine(AppContext.BaseDirectory, "AccessControlServer.log");

        public string Source { get; set; } = "";
        public string Log { get; set; } = "";

        public static bool SourceExists(string source)
        {
            return true;
        }

        public static void CreateEventSource(string source, string logName)
        {
        }

        public void WriteEntry(string message, EventLogEntryType type)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + type + "] " + Source + ": "
                + message.Replace(Environment.NewLine, " | ");
            lock (fileLock)
            {
                File.AppendAllText(LogFilePath, line + Environment.NewLine);
            }
            Console.Error.WriteLine(line);
        }

        public void Dispose()
        {
        }
    }
}
