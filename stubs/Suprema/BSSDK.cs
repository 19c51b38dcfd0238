// Stands in for the BioStar 1 terminal SDK (Suprema.BSSDK and its result codes BSErr): in-memory
// terminals keyed by address (IP and port, or a USB drive), each with its ID and type, clock, users
// and templates, logs, config blocks, private infos, notices, relays and backgrounds. The structures
// are the callers' own (AccessControlViewModel.SupremaStructures), found by name and written into
// the callers' buffers; a terminal is declared by AddTerminal or by the file BSSDK.terminals.json
// beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

namespace Suprema
{
    /// <summary>The SDK's result codes (0 = success; the error codes are this stand-in's).</summary>
    public enum BSErr
    {
        BS_SDK_SUCCESS = 0,
        BS_ERR_UPGRADE_DONE_RESET = -105,
        BS_ERR_CANNOT_CONNECT = -201,
        BS_ERR_INVALID_HANDLE = -202,
        BS_ERR_WRONG_DEVICE_ID = -203,
        BS_ERR_NOT_FOUND = -204,
        BS_ERR_INVALID_PARAM = -205,
        BS_ERR_NO_CARD = -206
    }

    public static partial class BSSDK
    {
        public const int BS_SDK_SUCCESS = 0;

        public enum RESULT
        {
            BS_SDK_SUCCESS = 0
        }

        /// <summary>The generic config IDs of BS_ReadConfig / BS_ReadConfigUDP.</summary>
        public enum ConfigType
        {
            CONFIG_USE_IPS = 16,
            CONFIG_SYSINFO = 65
        }

        public enum ProductID
        {
            PID_FACESTATION = 10
        }

        public enum DisableFlag
        {
            DF_DISABLE_EXIT = 1
        }

        /// <summary>One log record of a terminal.</summary>
        public class LogEntry
        {
            public int EventType { get; set; }
            public uint UserId { get; set; }
            public DateTime Time { get; set; }
            public int Tna { get; set; } = 65535;
        }

        /// <summary>One user of a terminal: the header as the caller's structure, its templates, face images and private info.</summary>
        public class UserEntry
        {
            public object Header;
            public byte[] Templates = new byte[0];
            public byte[] Images = new byte[0];
            public object PrivateInfo;
            public byte[] PrivateImage;
        }

        /// <summary>One terminal: what a device holds, kept for the run.</summary>
        public class Terminal
        {
            public string Ip { get; set; } = "127.0.0.1";
            public int Port { get; set; } = 1470;
            public uint Id { get; set; }
            public int Type { get; set; }
            public string ProductName { get; set; } = "BioStation";
            public string FirmwareVersion { get; set; } = "V1.8.0_20120101";
            public string KernelVersion { get; set; } = "2.6.24-R1.8.0";
            public string UsbDrive { get; set; }
            public uint ReaderCard { get; set; }
            public int ReaderCustomId { get; set; }
            public List<LogEntry> Logs { get; set; } = new List<LogEntry>();

            public long ClockOffset;
            public bool Disabled;
            public int Resets;
            public int LanResets;
            public string Notice = "";
            public string DisplayedInfo = "";
            public byte[] Firmware;
            public Dictionary<uint, UserEntry> Users = new Dictionary<uint, UserEntry>();
            public Dictionary<string, object> Blocks = new Dictionary<string, object>();
            public Dictionary<string, bool> Relays = new Dictionary<string, bool>();
            public Dictionary<int, byte[]> Backgrounds = new Dictionary<int, byte[]>();
            public Dictionary<int, byte[]> Slides = new Dictionary<int, byte[]>();
        }

        class Session
        {
            public Terminal Terminal;
            public bool Udp;
            public bool Usb;
            public List<LogEntry> LogRange = new List<LogEntry>();
            public int LogCursor;
        }

        static readonly object gate = new object();
        static readonly List<Terminal> terminals = new List<Terminal>();
        static readonly Dictionary<int, Session> sessions = new Dictionary<int, Session>();
        static int nextHandle = 1;
        static bool loaded;

        /// <summary>Declares a terminal (a new one at the same address replaces the old).</summary>
        public static Terminal AddTerminal(Terminal terminal)
        {
            lock (gate)
            {
                Load();
                terminals.RemoveAll(x => x.Ip == terminal.Ip && x.Port == terminal.Port && x.UsbDrive == terminal.UsbDrive);
                terminals.Add(terminal);
                return terminal;
            }
        }

        /// <summary>The terminal declared at an address, or null.</summary>
        public static Terminal FindTerminal(string ip, int port)
        {
            lock (gate)
            {
                Load();
                return terminals.Find(x => x.Ip == ip && x.Port == port && x.UsbDrive == null);
            }
        }

        static void Load()
        {
            if (loaded)
            {
                return;
            }
            loaded = true;
            string path = Path.Combine(AppContext.BaseDirectory, "BSSDK.terminals.json");
            if (File.Exists(path))
            {
                terminals.AddRange(JsonSerializer.Deserialize<List<Terminal>>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip }));
            }
        }

        static int Open(Session session, ref int handle)
        {
            handle = nextHandle++;
            sessions[handle] = session;
            return BS_SDK_SUCCESS;
        }

        /// <summary>The terminal a handle is set to, or null (unknown handle, or a UDP handle no device ID was set on).</summary>
        static Terminal Of(int handle)
        {
            Session s;
            return sessions.TryGetValue(handle, out s) ? s.Terminal : null;
        }

        /// <summary>Runs an operation on the terminal of a handle, under the lock; an unknown handle gives BS_ERR_INVALID_HANDLE.</summary>
        static int On(int handle, Func<Terminal, int> operation)
        {
            lock (gate)
            {
                Terminal t = Of(handle);
                return t == null ? (int)BSErr.BS_ERR_INVALID_HANDLE : operation(t);
            }
        }

        static uint PackAddress(string ip)
        {
            byte[] b = System.Net.IPAddress.Parse(ip).GetAddressBytes();
            return (uint)(b[0] | b[1] << 8 | b[2] << 16 | b[3] << 24);
        }

        // ---- connection ----

        public static int BS_OpenSocket(string ipAddr, int port, ref int handle)
        {
            // No network connection is made here. Only a terminal declared at exactly this IP and
            // port with no USB drive can be opened, and any other pair gives
            // BS_ERR_CANNOT_CONNECT, where the SDK would try to reach a device at that address.
            lock (gate)
            {
                Load();
                Terminal t = terminals.Find(x => x.Ip == ipAddr && x.Port == port && x.UsbDrive == null);
                return t == null ? (int)BSErr.BS_ERR_CANNOT_CONNECT : Open(new Session { Terminal = t }, ref handle);
            }
        }

        public static int BS_CloseSocket(int handle)
        {
            lock (gate)
            {
                return sessions.Remove(handle) ? BS_SDK_SUCCESS : (int)BSErr.BS_ERR_INVALID_HANDLE;
            }
        }

        /// <summary>
        /// This stub ignores the device ID, closes nothing and always returns success, while the
        /// SDK call closes the connection of that device.
        /// </summary>
        public static int BS_CloseConnection(uint deviceId)
        {
            return BS_SDK_SUCCESS;
        }

        public static int BS_OpenInternalUDP(ref int handle)
        {
            lock (gate)
            {
                Load();
                return Open(new Session { Udp = true }, ref handle);
            }
        }

        public static int BS_CloseInternalUDP(ref int handle)
        {
            return BS_CloseSocket(handle);
        }

        public static int BS_OpenUSBMemory(string drive, ref int handle)
        {
            lock (gate)
            {
                Load();
                Terminal t = terminals.Find(x => x.UsbDrive != null && x.UsbDrive.ToLower() == drive);
                return t == null ? (int)BSErr.BS_ERR_CANNOT_CONNECT : Open(new Session { Terminal = t, Usb = true }, ref handle);
            }
        }

        public static int BS_CloseUSBMemory(int handle)
        {
            return BS_CloseSocket(handle);
        }

        /// <summary>Lists the network terminals (at most the arrays' length); addresses packed first byte lowest.</summary>
        public static int BS_SearchDeviceInLAN(int handle, ref int numOfDevice, uint[] deviceIDs, int[] deviceTypes, uint[] deviceAddrs)
        {
            // No broadcast goes out on the LAN. The declared network terminals are listed in
            // declaration order, cut to the length of deviceIDs, so a terminal declared but
            // switched off in real life would still be found.
            lock (gate)
            {
                Session s;
                if (!sessions.TryGetValue(handle, out s) || !s.Udp)
                {
                    return (int)BSErr.BS_ERR_INVALID_HANDLE;
                }
                List<Terminal> found = terminals.Where(x => x.UsbDrive == null).Take(deviceIDs.Length).ToList();
                for (int i = 0; i < found.Count; i++)
                {
                    deviceIDs[i] = found[i].Id;
                    deviceTypes[i] = found[i].Type;
                    deviceAddrs[i] = PackAddress(found[i].Ip);
                }
                numOfDevice = found.Count;
                return BS_SDK_SUCCESS;
            }
        }

        // ---- device ----

        public static int BS_GetDeviceID(int handle, ref uint deviceId, ref int deviceType)
        {
            uint id = 0;
            int type = 0;
            int r = On(handle, t =>
            {
                id = t.Id;
                type = t.Type;
                return BS_SDK_SUCCESS;
            });
            if (r == BS_SDK_SUCCESS)
            {
                deviceId = id;
                deviceType = type;
            }
            return r;
        }

        /// <summary>Sets the device a handle talks to: on a UDP handle any listed terminal, on a socket only its own terminal's ID.</summary>
        public static int BS_SetDeviceID(int handle, uint deviceId, int deviceType)
        {
            lock (gate)
            {
                Session s;
                if (!sessions.TryGetValue(handle, out s))
                {
                    return (int)BSErr.BS_ERR_INVALID_HANDLE;
                }
                if (s.Udp)
                {
                    s.Terminal = terminals.Find(x => x.Id == deviceId && x.UsbDrive == null);
                    return s.Terminal == null ? (int)BSErr.BS_ERR_WRONG_DEVICE_ID : BS_SDK_SUCCESS;
                }
                return s.Terminal.Id == deviceId ? BS_SDK_SUCCESS : (int)BSErr.BS_ERR_WRONG_DEVICE_ID;
            }
        }

        /// <summary>
        /// The timeout is ignored in this stub, so the terminal stays disabled until BS_Enable. The
        /// SDK's terminal enables itself again once the timeout runs out without BS_Enable.
        /// </summary>
        public static int BS_Disable(int handle, int timeout)
        {
            return On(handle, t => { t.Disabled = true; return BS_SDK_SUCCESS; });
        }

        public static int BS_Enable(int handle)
        {
            return On(handle, t => { t.Disabled = false; return BS_SDK_SUCCESS; });
        }

        /// <summary>
        /// Only the reset is counted here. The session stays open and no state is lost, while a
        /// real terminal restarts and drops its connection.
        /// </summary>
        public static int BS_Reset(int handle)
        {
            return On(handle, t => { t.Resets++; return BS_SDK_SUCCESS; });
        }

        public static int BS_ResetLAN(int handle)
        {
            return On(handle, t => { t.LanResets++; return BS_SDK_SUCCESS; });
        }

        /// <summary>Restores every config block to the terminal's defaults; users and logs stay.</summary>
        public static int BS_FactoryDefault(int handle, uint mask)
        {
            // The mask is ignored and all config blocks are cleared, where the SDK resets only the
            // parts the mask selects.
            return On(handle, t => { t.Blocks.Clear(); return BS_SDK_SUCCESS; });
        }

        /// <summary>Loads a firmware file; the terminal then restarts, which the SDK reports as -105.</summary>
        public static int BS_UpgradeEx(int handle, string upgradeFile)
        {
            return On(handle, t =>
            {
                if (upgradeFile == null || !File.Exists(upgradeFile))
                {
                    return (int)BSErr.BS_ERR_INVALID_PARAM;
                }
                t.Firmware = File.ReadAllBytes(upgradeFile);
                t.Resets++;
                return (int)BSErr.BS_ERR_UPGRADE_DONE_RESET;
            });
        }

        /// <summary>The terminal clock as local time in seconds since 1970-01-01.</summary>
        public static int BS_GetTime(int handle, ref int timeVal)
        {
            int now = 0;
            int r = On(handle, t => { now = (int)(LocalSeconds() + t.ClockOffset); return BS_SDK_SUCCESS; });
            if (r == BS_SDK_SUCCESS)
            {
                timeVal = now;
            }
            return r;
        }

        public static int BS_SetTime(int handle, int timeVal)
        {
            return On(handle, t => { t.ClockOffset = timeVal - LocalSeconds(); return BS_SDK_SUCCESS; });
        }

        static long LocalSeconds()
        {
            return (long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        // ---- logs ----

        public static int BS_GetLogCount(int handle, ref int numOfLog)
        {
            int n = 0;
            int r = On(handle, t => { n = t.Logs.Count; return BS_SDK_SUCCESS; });
            if (r == BS_SDK_SUCCESS)
            {
                numOfLog = n;
            }
            return r;
        }

        public static int BS_DeleteAllLog(int handle, int numOfLog, ref int numOfDeletedLog)
        {
            int n = 0;
            int r = On(handle, t => { n = t.Logs.Count; t.Logs.Clear(); return BS_SDK_SUCCESS; });
            if (r == BS_SDK_SUCCESS)
            {
                numOfDeletedLog = n;
            }
            return r;
        }

        public static int BS_ReadLog(int handle, int startTime, int endTime, ref int numOfLog, IntPtr logRecord)
        {
            return ReadLog(handle, true, startTime, endTime, ref numOfLog, logRecord, "BSLogRecord", 0);
        }

        public static int BS_ReadNextLog(int handle, int startTime, int endTime, ref int numOfLog, IntPtr logRecord)
        {
            return ReadLog(handle, false, startTime, endTime, ref numOfLog, logRecord, "BSLogRecord", 0);
        }

        public static int BS_ReadLogEx(int handle, int startTime, int endTime, ref int numOfLog, IntPtr logRecord)
        {
            return ReadLog(handle, true, startTime, endTime, ref numOfLog, logRecord, "BSLogRecordEx", 21845);
        }

        public static int BS_ReadNextLogEx(int handle, int startTime, int endTime, ref int numOfLog, IntPtr logRecord)
        {
            return ReadLog(handle, false, startTime, endTime, ref numOfLog, logRecord, "BSLogRecordEx", 21845);
        }

        /// <summary>
        /// The first read takes the logs from startTime to endTime (0 = no bound, device seconds) and writes
        /// the first packet; each next read writes the following packet of that range. A packet holds at most
        /// 21845 Ex records, or 32768 records of a BioStation (SDK type 8) and 8192 of the other terminals.
        /// </summary>
        static int ReadLog(int handle, bool first, int startTime, int endTime, ref int numOfLog, IntPtr buffer, string layout, int packet)
        {
            lock (gate)
            {
                Session s;
                if (!sessions.TryGetValue(handle, out s) || s.Terminal == null)
                {
                    return (int)BSErr.BS_ERR_INVALID_HANDLE;
                }
                if (packet == 0)
                {
                    packet = s.Terminal.Type == 8 ? 32768 : 8192;
                }
                if (first)
                {
                    s.LogRange = s.Terminal.Logs.Where(x => (startTime == 0 || Seconds(x.Time) >= startTime) && (endTime == 0 || Seconds(x.Time) <= endTime)).ToList();
                    s.LogCursor = 0;
                }
                Type type = StructType(layout);
                int size = Marshal.SizeOf(type);
                List<LogEntry> part = s.LogRange.Skip(s.LogCursor).Take(packet).ToList();
                for (int i = 0; i < part.Count; i++)
                {
                    object record = NewStruct(type);
                    Set(record, "eventType", part[i].EventType);
                    Set(record, "tnaEvent", part[i].Tna);
                    Set(record, "eventTime", Seconds(part[i].Time));
                    Set(record, "userID", part[i].UserId);
                    Marshal.StructureToPtr(record, buffer + i * size, false);
                }
                s.LogCursor += part.Count;
                numOfLog = part.Count;
                return BS_SDK_SUCCESS;
            }
        }

        static long Seconds(DateTime time)
        {
            return (long)(time - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        // ---- display, notices, relays, card reader ----

        public static int BS_SendNoticeEx(int handle, string notice, bool bUTF16)
        {
            // bUTF16 is ignored because the notice is kept as the .NET string, while the SDK uses
            // the flag to choose how the text is encoded for the terminal.
            return On(handle, t => { t.Notice = notice ?? ""; return BS_SDK_SUCCESS; });
        }

        /// <summary>
        /// The timeout is ignored. An image file is only checked for existence and never read, and
        /// the message bytes are kept as UTF-8 text rather than being shown on a screen.
        /// </summary>
        public static int BS_DisplayCustomInfo(int handle, int timeout, byte[] message, string imageFile)
        {
            return On(handle, t =>
            {
                if (message == null || (!string.IsNullOrEmpty(imageFile) && !File.Exists(imageFile)))
                {
                    return (int)BSErr.BS_ERR_INVALID_PARAM;
                }
                t.DisplayedInfo = Encoding.UTF8.GetString(message);
                return BS_SDK_SUCCESS;
            });
        }

        public static int BS_SetBackground(int handle, int index, string imageFile)
        {
            return On(handle, t => Picture(t.Backgrounds, index, imageFile));
        }

        public static int BS_SetSlideShow(int handle, int numOfPicture, int index, string imageFile)
        {
            return On(handle, t => index < 0 || index >= numOfPicture ? (int)BSErr.BS_ERR_INVALID_PARAM : Picture(t.Slides, index, imageFile));
        }

        static int Picture(Dictionary<int, byte[]> pictures, int index, string imageFile)
        {
            if (imageFile == null || !File.Exists(imageFile))
            {
                return (int)BSErr.BS_ERR_INVALID_PARAM;
            }
            pictures[index] = File.ReadAllBytes(imageFile);
            return BS_SDK_SUCCESS;
        }

        /// <summary>Switches a relay (device index 0 = the terminal itself, relays 0 to 3).</summary>
        public static int BS_RelayControlEx(int handle, int deviceIndex, int relayIndex, bool onoff)
        {
            return On(handle, t =>
            {
                if (deviceIndex < 0 || relayIndex < 0 || relayIndex > 3)
                {
                    return (int)BSErr.BS_ERR_INVALID_PARAM;
                }
                t.Relays[deviceIndex + ":" + relayIndex] = onoff;
                return BS_SDK_SUCCESS;
            });
        }

        /// <summary>The card held on the reader; no card gives BS_ERR_NO_CARD.</summary>
        public static int BS_ReadCardIDEx(int handle, ref uint cardID, ref int customID)
        {
            uint card = 0;
            int custom = 0;
            int r = On(handle, t =>
            {
                card = t.ReaderCard;
                custom = t.ReaderCustomId;
                return card == 0 ? (int)BSErr.BS_ERR_NO_CARD : BS_SDK_SUCCESS;
            });
            if (r == BS_SDK_SUCCESS)
            {
                cardID = card;
                customID = custom;
            }
            return r;
        }

        // ---- the callers' structures ----

        static readonly Dictionary<string, Type> structTypes = new Dictionary<string, Type>();

        /// <summary>The caller's structure AccessControlViewModel.SupremaStructures.NAME.</summary>
        static Type StructType(string name)
        {
            Type type;
            if (!structTypes.TryGetValue(name, out type))
            {
                type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("AccessControlViewModel.SupremaStructures." + name)).FirstOrDefault(x => x != null);
                if (type == null)
                {
                    throw new InvalidOperationException("structure " + name + " not found");
                }
                structTypes[name] = type;
            }
            return type;
        }

        /// <summary>A zeroed structure with every fixed array allocated at its size.</summary>
        static object NewStruct(Type type)
        {
            object value = Activator.CreateInstance(type);
            foreach (FieldInfo field in type.GetFields())
            {
                MarshalAsAttribute marshal = field.GetCustomAttribute<MarshalAsAttribute>();
                if (field.FieldType.IsArray && marshal != null)
                {
                    Type element = field.FieldType.GetElementType();
                    Array array = Array.CreateInstance(element, marshal.SizeConst);
                    if (!element.IsPrimitive)
                    {
                        for (int i = 0; i < array.Length; i++)
                        {
                            array.SetValue(NewStruct(element), i);
                        }
                    }
                    field.SetValue(value, array);
                }
                else if (!field.FieldType.IsPrimitive && field.FieldType.IsValueType && !field.FieldType.IsEnum)
                {
                    field.SetValue(value, NewStruct(field.FieldType));
                }
            }
            return value;
        }

        /// <summary>
        /// Sets a field of a boxed structure when it has one: text goes into a byte array as ASCII (an
        /// address into a uint field packed, a MAC into a short array as bytes), numbers are converted.
        /// </summary>
        static void Set(object boxed, string name, object value)
        {
            FieldInfo field = boxed.GetType().GetField(name);
            if (field == null)
            {
                return;
            }
            if (field.FieldType == typeof(byte[]) && value is string text)
            {
                byte[] target = (byte[])field.GetValue(boxed);
                byte[] source = target.Length <= 8 && name == "macAddr" ? text.Split(':').Select(x => Convert.ToByte(x, 16)).ToArray() : Encoding.ASCII.GetBytes(text);
                Array.Clear(target, 0, target.Length);
                Array.Copy(source, target, Math.Min(source.Length, target.Length));
            }
            else if (value is string address)
            {
                field.SetValue(boxed, Convert.ChangeType(PackAddress(address), field.FieldType));
            }
            else
            {
                field.SetValue(boxed, field.FieldType == typeof(bool) ? Convert.ToBoolean(value) : Convert.ChangeType(value, field.FieldType));
            }
        }

        static object Get(object boxed, string name)
        {
            FieldInfo field = boxed.GetType().GetField(name);
            return field == null ? null : field.GetValue(boxed);
        }
    }
}
