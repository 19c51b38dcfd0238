/*
 * Runs the server process. It picks the settings file, starts the database, device list and
 * terminal SDKs through Start, and then passes commands to CommandLoop, either one from the
 * process arguments or one per line from standard input. Once Start has returned, Stop runs in a
 * finally block, whether the loop ends normally or by an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using AccessControlCommon;

namespace AccessControlServer
{
    public static class Program
    {
        /// <summary>
        /// Set by Start from the loaded file, and null until then.
        /// </summary>
        public static Settings CurrentSettings;

        /// <summary>
        /// Starts the server: [--settings file] then either one command from the arguments or one command a line from stdin.
        /// </summary>
        public static int Main(string[] args)
        {
            string settingsPath = Path.Combine(AppContext.BaseDirectory, "settings.json");
            // --settings must come first, followed by its path. Those two words are removed before
            // the rest is treated as a command.
            if (args.Length >= 2 && args[0] == "--settings")
            {
                settingsPath = args[1];
                args = args[2..];
            }
            Start(settingsPath);
            try
            {
                if (args.Length > 0)
                {
                    // The arguments are joined with spaces and tokenized again, so an argument
                    // that holds spaces needs quotes within its own text.
                    Console.WriteLine(CommandLoop.Execute(string.Join(" ", args)));
                    return 0;
                }
                Console.WriteLine("Access-control server ready; type 'help', or 'exit' to stop.");
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    // Only exit or quit as the whole trimmed line, in lowercase, end the loop; end
                    // of input also ends it.
                    if (line.Trim() == "exit" || line.Trim() == "quit")
                    {
                        break;
                    }
                    if (line.Trim() == "")
                    {
                        continue;
                    }
                    Console.WriteLine(CommandLoop.Execute(line));
                }
                return 0;
            }
            finally
            {
                Stop();
            }
        }

        /// <summary>
        /// Reads the settings, opens or creates the database and loads the device list; once per run.
        /// </summary>
        public static void Start(string settingsPath)
        {
            // Order matters: the log path is set before later steps can log, and the database is
            // initialised before the device list is read from it.
            CurrentSettings = Settings.Load(settingsPath);
            EventLog.LogFilePath = CurrentSettings.LogFilePath;
            DAL.DataBase.Initialize(CurrentSettings.DataBasePath, Path.Combine(AppContext.BaseDirectory, "Schema.sql"));
            GlobalVariabl.DeviceList = DAL.SQLSelectt.GetAllDevicesFromTblDevices();
            Suprema2Host.Start();
            GlobalVariabl.ServerSettings.TempPartition = CurrentSettings.TempPartition;
            Talrilia.CLTalriliaSDK.InitContext(CurrentSettings.TalriliaServerPort);
            Exception zalneNoError;
            // A ZalneNo start failure is logged as a warning, and the server keeps running.
            if (!Calmero.API.InitSDK(CurrentSettings.ZalneNoLocalIP, CurrentSettings.ZalneNoCommandPort, out zalneNoError))
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.MethodFrom_SDK_ZALNENO, "Start", zalneNoError,
                    "The ZalneNo SDK did not start on " + CurrentSettings.ZalneNoLocalIP + ":" + CurrentSettings.ZalneNoCommandPort, EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Releases what the start set up.
        /// </summary>
        public static void Stop()
        {
            Suprema2Host.Stop();
            Calmero.API.UnInitSDK();
        }
    }
}
