using System;
using System.IO;
using AccessControlServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AccessControl.Tests
{
    /// <summary>
    /// Starts the program once for the test run, on a database and log of its own, and runs typed commands through its loop.
    /// </summary>
    public static class Server
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "AccessControlTests-" + Environment.ProcessId);

        static readonly object startLock = new object();
        static bool started;

        public static void Start()
        {
            lock (startLock)
            {
                if (started)
                {
                    return;
                }
                Directory.CreateDirectory(Folder);
                string settings = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json"));
                File.WriteAllText(Path.Combine(Folder, "settings.json"), settings);
                Program.Start(Path.Combine(Folder, "settings.json"));
                started = true;
            }
        }

        public static string Run(string command)
        {
            Start();
            return CommandLoop.Execute(command);
        }
    }
}
