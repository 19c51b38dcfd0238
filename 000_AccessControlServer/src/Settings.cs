using System;
using System.IO;
using System.Text.Json;

namespace AccessControlServer
{
    /// <summary>
    /// The program's settings file (settings.json, shipped beside the program).
    /// </summary>
    public class Settings
    {
        public string DataBasePath { get; set; } = "AccessControl.db";
        public string LogFilePath { get; set; } = "AccessControlServer.log";
        /// <summary>The port on 127.0.0.1 where Talrilia terminals push their logs (CLTalriliaSDK.InitContext).</summary>
        public int TalriliaServerPort { get; set; } = 47451;
        /// <summary>The local address and command port the ZalneNo SDK binds for Calmero terminals (Calmero.API.InitSDK).</summary>
        public string ZalneNoLocalIP { get; set; } = "127.0.0.1";
        public ushort ZalneNoCommandPort { get; set; } = 47452;
        /// <summary>The "partition" a Talrilia enrolment file is read from: &lt;TempPartition&gt;:\\ENROLLDB.ZIP, beside this file.</summary>
        public string TempPartition { get; set; } = "T";

        public static Settings Load(string path)
        {
            Settings settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(path),
                new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            settings.DataBasePath = Path.Combine(folder, settings.DataBasePath);
            settings.LogFilePath = Path.Combine(folder, settings.LogFilePath);
            settings.TempPartition = Path.Combine(folder, settings.TempPartition);
            return settings;
        }
    }
}
