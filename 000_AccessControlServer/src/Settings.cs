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

        public static Settings Load(string path)
        {
            Settings settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(path),
                new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            settings.DataBasePath = Path.Combine(folder, settings.DataBasePath);
            settings.LogFilePath = Path.Combine(folder, settings.LogFilePath);
            return settings;
        }
    }
}
