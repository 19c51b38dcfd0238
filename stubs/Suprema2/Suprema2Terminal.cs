// Stand-in for the BioStar 2 terminals that the BioStar 2 device SDK (Suprema.API) reaches over the network: each one
// kept in memory for the run, keyed by its address (IP and port), with its device info, configuration sections,
// users (cards, fingers, faces, PIN, photo, access groups), access groups, levels, schedules, doors, event log with
// images, clock, screen resources, firmware, and what is held to its sensors. Suprema2Terminals come from
// Suprema2Terminals.json beside the program (read when a context is initialised) or from Suprema2Terminals.Add.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

namespace Suprema
{
    public class Suprema2Terminal
    {
        /// <summary>Event codes the terminal records on its own (user enrolled, user deleted, all users deleted).</summary>
        public const ushort EVENT_USER_ENROLL = 0x2000;
        public const ushort EVENT_USER_DELETE = 0x2200;
        public const ushort EVENT_USER_DELETE_ALL = 0x2300;

        public uint Id { get; set; }
        public string Ip { get; set; } = "127.0.0.1";
        public ushort Port { get; set; } = 51211;
        /// <summary>The SDK device type (the callers add 20 to get their Enums.DeviceType).</summary>
        public ushort Type { get; set; }
        public string Model { get; set; } = "BS2-OMPW";
        public string Mac { get; set; } = "00:17:FC:00:00:01";
        public uint MaxUsers { get; set; } = 1000;
        public int MaxFingers { get; set; } = 2000;
        public bool Finger { get; set; } = true;
        public bool Face { get; set; }
        /// <summary>Visual-face terminal (faces as BS2FaceExWarped, extended face/auth configs, thermal camera).</summary>
        public bool FaceEx { get; set; }
        public bool Card { get; set; } = true;
        public bool Pin { get; set; } = true;
        public bool Wlan { get; set; }
        public bool Wiegand { get; set; } = true;
        /// <summary>The terminal connects itself to the server: every context reaches it by its ID (device-ID connections).</summary>
        public bool ServerMode { get; set; }
        /// <summary>Card numbers held to the reader, read one per scan.</summary>
        public List<ulong> PresentedCards { get; set; } = new List<ulong>();
        /// <summary>Fingers put on the sensor (each a number that stands for one finger), one per scan.</summary>
        public List<int> PresentedFingers { get; set; } = new List<int>();
        /// <summary>Faces shown to the camera (each a number that stands for one face), one per scan.</summary>
        public List<int> PresentedFaces { get; set; } = new List<int>();

        internal BS2Configs Configs;
        internal BS2FaceConfig FaceConfig;
        internal BS2FaceConfigExt FaceConfigExt;
        internal BS2AuthConfigExt AuthConfigExt;
        internal BS2ThermalCameraConfig ThermalConfig;
        internal readonly SortedDictionary<string, Suprema2StoredUser> Users = new SortedDictionary<string, Suprema2StoredUser>(StringComparer.Ordinal);
        internal readonly SortedDictionary<uint, BS2AccessGroup> Groups = new SortedDictionary<uint, BS2AccessGroup>();
        internal readonly SortedDictionary<uint, BS2AccessLevel> Levels = new SortedDictionary<uint, BS2AccessLevel>();
        internal readonly SortedDictionary<uint, BS2Door> Doors = new SortedDictionary<uint, BS2Door>();
        internal readonly SortedDictionary<uint, CSP_BS2Schedule> Schedules = new SortedDictionary<uint, CSP_BS2Schedule>();
        internal readonly List<BS2Event> Logs = new List<BS2Event>();
        internal readonly Dictionary<uint, byte[]> ImageLogs = new Dictionary<uint, byte[]>();
        internal long ClockOffset;
        internal bool Initialised;

        public byte[] BackgroundImage { get; internal set; }
        public string Notice { get; internal set; } = "";
        public byte[] Firmware { get; internal set; }
        public int Reboots { get; internal set; }
        public int UserCount { get { return Users.Count; } }
        public int LogCount { get { return Logs.Count; } }

        /// <summary>The terminal's clock in UTC seconds since 1970.</summary>
        public uint Now
        {
            get { return (uint)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ClockOffset); }
        }

        internal void SetClock(uint utcSeconds)
        {
            ClockOffset = (long)utcSeconds - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>Factory state of the settings (and, with the data, no users, groups, levels, doors, schedules or logs).</summary>
        internal void Reset(bool data)
        {
            Configs = Util.AllocateStructure<BS2Configs>();
            Configs.factoryConfig.deviceID = Id;
            Array.Copy(Encoding.ASCII.GetBytes(Model), Configs.factoryConfig.modelName, Math.Min(Model.Length, 32));
            string[] mac = Mac.Split(':', '-');
            for (int i = 0; i < 6 && i < mac.Length; i++)
            {
                Configs.factoryConfig.macAddr[i] = Convert.ToByte(mac[i], 16);
            }
            Configs.factoryConfig.boardVer = new BS2Version { major = 1, minor = 0, ext = 0 };
            Configs.factoryConfig.firmwareVer = new BS2Version { major = 2, minor = 8, ext = 1 };
            Configs.factoryConfig.kernelVer = new BS2Version { major = 4, minor = 1, ext = 0 };
            Configs.ipConfig.connectionMode = 0;
            Configs.ipConfig.port = Port;
            Configs.ipConfig.mtuSize = 1500;
            Configs.ipConfig.baseband = 1;
            Array.Copy(Encoding.ASCII.GetBytes(Ip), Configs.ipConfig.ipAddress, Math.Min(Ip.Length, 16));
            Array.Copy(Encoding.ASCII.GetBytes("255.255.255.0"), Configs.ipConfig.subnetMask, 13);
            Configs.ipConfig.serverPort = 51212;
            Configs.displayConfig.volume = 50;
            Configs.displayConfig.menuTimeout = 20;
            Configs.displayConfig.msgTimeout = 2000;
            Configs.displayConfig.backlightTimeout = 20;
            Configs.authConfig.authTimeout = 10;
            Configs.authConfig.matchTimeout = 5;
            Configs.fingerprintConfig.securityLevel = 2;
            Configs.fingerprintConfig.scanTimeout = 10;
            Configs.fingerprintConfig.templateFormat = 0;
            Configs.wiegandConfig.outPulseWidth = 40;
            Configs.wiegandConfig.outPulseInterval = 10000;
            FaceConfig = Util.AllocateStructure<BS2FaceConfig>();
            FaceConfig.securityLevel = 1;
            FaceConfig.enrollThreshold = 4;
            FaceConfig.enrollTimeout = 60;
            FaceConfig.faceWidth = new BS2FaceWidth { min = 66, max = 250 };
            FaceConfig.searchRange = new BS2SearchRange { x = 144, width = 432 };
            FaceConfigExt = Util.AllocateStructure<BS2FaceConfigExt>();
            FaceConfigExt.thermalThresholdLow = 3200;
            FaceConfigExt.thermalThresholdHigh = 3800;
            AuthConfigExt = Util.AllocateStructure<BS2AuthConfigExt>();
            AuthConfigExt.authTimeout = 10;
            AuthConfigExt.matchTimeout = 5;
            ThermalConfig = Util.AllocateStructure<BS2ThermalCameraConfig>();
            ThermalConfig.distance = 100;
            ThermalConfig.emissionRate = 98;
            if (data)
            {
                Users.Clear();
                Groups.Clear();
                Levels.Clear();
                Doors.Clear();
                Schedules.Clear();
                Logs.Clear();
                ImageLogs.Clear();
            }
            Initialised = true;
        }

        /// <summary>The terminal records an event (and its image when one is given); a context monitoring it receives it.</summary>
        public BS2Event RecordEvent(ushort code, string userId = "", byte tnaKey = 0, byte[] image = null)
        {
            BS2Event e = Util.AllocateStructure<BS2Event>();
            lock (this)
            {
                e.id = Logs.Count == 0 ? 1 : Logs[Logs.Count - 1].id + 1;
                e.dateTime = Now;
                e.deviceID = Id;
                byte[] id = Encoding.ASCII.GetBytes(userId ?? "");
                Array.Copy(id, e.userID, Math.Min(id.Length, 32));
                e.code = code;
                e.param = tnaKey;
                if (image != null)
                {
                    e.image = 1;
                    ImageLogs[e.id] = image;
                }
                Logs.Add(e);
            }
            API.Deliver(this, e);
            return e;
        }

        /// <summary>Writes the terminal's log as a USB export would: deviceConfig.dat (first line the model) and events.csv
        /// (id,dateTime,deviceID,userID,code,param a line).</summary>
        public void ExportLogs(string directory)
        {
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "deviceConfig.dat"), Model + Environment.NewLine);
            File.WriteAllLines(Path.Combine(directory, "events.csv"), Logs.Select(e => string.Join(",", e.id, e.dateTime, e.deviceID,
                Encoding.ASCII.GetString(e.userID).TrimEnd('\0'), e.code, e.param)));
        }

        public IEnumerable<string> UserIds
        {
            get { return Users.Keys.ToList(); }
        }

        /// <summary>The user's stored record (null when the terminal has no such user).</summary>
        public Suprema2StoredUser GetUser(string userId)
        {
            Suprema2StoredUser user;
            return Users.TryGetValue(userId, out user) ? user : null;
        }
    }

    /// <summary>One user as a terminal keeps it: the records exactly as enrolled.</summary>
    public class Suprema2StoredUser
    {
        public BS2User User;
        public BS2UserSetting Setting;
        public BS2UserSettingEx SettingEx;
        public byte[] Name = new byte[192];
        public byte[] Pin = new byte[32];
        public byte[] Photo = new byte[0];
        public uint[] AccessGroups = new uint[16];
        public List<byte[]> Cards = new List<byte[]>();
        public List<byte[]> Fingers = new List<byte[]>();
        public List<byte[]> Faces = new List<byte[]>();
        public List<byte[]> FacesEx = new List<byte[]>();

        public string NameText
        {
            get { return Encoding.UTF8.GetString(Name).TrimEnd('\0'); }
        }
    }

    /// <summary>The terminals on the network, by address.</summary>
    public static class Suprema2Terminals
    {
        static readonly List<Suprema2Terminal> all = new List<Suprema2Terminal>();

        public static Suprema2Terminal Add(Suprema2Terminal terminal)
        {
            lock (all)
            {
                all.RemoveAll(t => t.Id == terminal.Id || (t.Ip == terminal.Ip && t.Port == terminal.Port));
                if (!terminal.Initialised)
                {
                    terminal.Reset(true);
                }
                all.Add(terminal);
            }
            return terminal;
        }

        public static Suprema2Terminal Find(uint id)
        {
            lock (all)
            {
                return all.Find(t => t.Id == id);
            }
        }

        public static Suprema2Terminal Find(string ip, ushort port)
        {
            lock (all)
            {
                return all.Find(t => t.Ip == ip && t.Port == port);
            }
        }

        public static List<Suprema2Terminal> All()
        {
            lock (all)
            {
                return new List<Suprema2Terminal>(all);
            }
        }

        /// <summary>Adds the terminals that a JSON file lists (an array of Suprema2Terminal properties), once per file.</summary>
        public static void Load(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            List<Suprema2Terminal> list = JsonSerializer.Deserialize<List<Suprema2Terminal>>(File.ReadAllText(path),
                new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            foreach (Suprema2Terminal t in list)
            {
                if (Find(t.Id) == null)
                {
                    Add(t);
                }
            }
        }
    }
}
