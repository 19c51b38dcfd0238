// Stand-in for the Talrilia terminal SDK (namespace TalriliaSDK: TalriliaWrapper, Settings, UserInfo, FkeyTzone,
// Log, Common, Enums), with only the members 007_Talrilia calls.
//
// Terminals: each one is kept in memory for the run, keyed by its address "ip:port". A terminal is served on an
// address of this machine (127.0.0.0/8, ::1 or localhost) with the communication password 0 (the factory
// default); another address or password gives a failed connection. A terminal is made on the first connection to
// its address and takes that call's device id. It keeps its users (fingers, faces, card, password, image), logs,
// clock, settings and function-key time zones; what one call writes the next one reads. It holds at most 3000
// templates (fingers and faces). Its model is BioStar until SetSettings gives another.
//
// Push listener: InitRealTimeLog(serverPort) listens on 127.0.0.1:serverPort for what terminals send, one line
// each, and answers "ok" or "error: ...":
//   log <LogID> <DeviceID> <UserID> <EventType> <PreCard> [<yyyy-MM-ddTHH:mm:ss>]
//       a log from a terminal: kept in the logs of the terminal with that device id (if one was reached), set as
//       Common.log, and Common.OnLogRecived raised. EventType and PreCard: name or number; date: now if left off.
//   card <ip:port> <CardNumber>      a card held to that terminal, read by the next ScanCard (within its timeout)
//   face <ip:port> <base64 template>  a face shown to that terminal, read by the next ScanFace
//
// Files:
//   RecoverLogsFromFile: plain text, one log a line: <LogID> <DeviceID> <UserID> <EventType> <PreCard>
//       <yyyy-MM-ddTHH:mm:ss>; blank lines and lines starting with '#' are skipped.
//   getUserListFromFile: JSON, an array of users with the fields of UserInfo: {"userID":1,"name":"A",
//       "AdminLevel":0,"isActivePassword":true,"Password":1234,"Card":5678,"fingers":[{"index":0,
//       "template":"<base64>","isDuress":false}],"faces":[{"template":"<base64>"}],"image":"<base64 jpeg>"};
//       fingerCount, faceCount and cardCount follow from the lists and the card.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;

namespace TalriliaSDK
{
    public class Enums
    {
        public enum Model { Unknown = 0, BioStar = 1, BioLite = 2, FaceStation = 3, FaceLite = 4, Xpass = 5, XpassSlim = 6 }
        public enum ManagerMaxCount { One = 1, Two = 2, Three = 3, Four = 4, Five = 5 }
        public enum Language { Persian = 0, English = 1 }
        public enum RelayTimeOut { Sec1 = 1, Sec3 = 3, Sec5 = 5, Sec10 = 10 }
        public enum SerialBaudRate { B9600 = 9600, B19200 = 19200, B38400 = 38400, B57600 = 57600, B115200 = 115200 }
        public enum SerialParity { None = 0, Odd = 1, Even = 2 }
        public enum VerificationMode { Finger = 0, Card = 1, Password = 2, Face = 3, CardAndFinger = 4 }
        public enum DateSeperator { Slash = 0, Dash = 1, Dot = 2 }
        public enum DoorControllingMode { Relay = 0, Wiegand = 1 }
        public enum DoorSensorType { None = 0, NormallyOpen = 1, NormallyClosed = 2 }
        public enum AntiPassBack { Disabled = 0, Soft = 1, Hard = 2 }
        public enum DaylightOffset { None = 0, OneHour = 1 }
        public enum PhotoSettings { None = 0, Always = 1, OnFail = 2 }
        public enum DoorStatus { Closed = 0, Open = 1 }
        public enum Trf_Precard { NoAction = 0, In = 1, Out = 2, Break = 3, Break_Return = 4, OverTime = 5 }
        public enum Trf_AntiPassback { None = 0, In = 1, Out = 2 }
        public enum Trf_EventType { Unknown = 0, Finger = 1, Card = 2, Password = 3, Face = 4, Denied = 5 }
    }

    public class Settings
    {
        public uint id;
        public string productCode;
        public string serialNumber;
        public int BackupNumber;
        public Enums.Model Model;
        public int UserCount;
        public int FingerCount;
        public int PasswordCount;
        public int SysLogCount;
        public int TrafficLogCount;
        public int CardCount;
        public int FaceCount;
        public Enums.ManagerMaxCount ManagerMaxCount = Enums.ManagerMaxCount.One;
        public Enums.Language language;
        public bool AutoPowerOff;
        public DateTime datetime;
        public string companyName = "";
        public string companyName1 = "";
        public List<string> departmentsList = new List<string>();
        public Enums.RelayTimeOut RelayTimeOut = Enums.RelayTimeOut.Sec3;
        public int TrafficLogCountWarning;
        public int MinTwoTrafficDuration;
        public int AutoSleepTime;
        public bool UseFailedLog;
        public Enums.PhotoSettings PhotoSettings;
        public Enums.SerialBaudRate SerialBaudRate = Enums.SerialBaudRate.B9600;
        public Enums.SerialParity SerialParity;
        public Enums.DateSeperator DateSeperator;
        public Enums.VerificationMode VerificationMode;
        public Enums.DoorControllingMode DoorControllingMode;
        public Enums.DoorSensorType DoorSensorType;
        public int DoorOpenTimeOut;
        public bool AntiPassBackEnabled;
        public int SystemLogCountWarning;

        internal Settings Copy()
        {
            return (Settings)MemberwiseClone();
        }
    }

    public class UserInfo
    {
        public int userID;
        public string name;
        public byte AdminLevel;
        public bool isActivePassword;
        public int Password;
        public int cardCount;
        public int Card;
        public byte fingerCount;
        public byte faceCount;
        public List<Finger> fingers;
        public List<Face> faces;
        public byte[] image;
        public string result;

        public class Finger
        {
            public int index;
            public byte[] template;
            public bool isDuress;
        }

        public class Face
        {
            public byte[] template;
        }

        internal UserInfo Copy(bool withTemplates)
        {
            UserInfo u = (UserInfo)MemberwiseClone();
            u.fingers = withTemplates && fingers != null ? fingers.Select(f => new Finger { index = f.index, template = (byte[])f.template.Clone(), isDuress = f.isDuress }).ToList() : null;
            u.faces = withTemplates && faces != null ? faces.Select(f => new Face { template = (byte[])f.template.Clone() }).ToList() : null;
            u.image = withTemplates && image != null ? (byte[])image.Clone() : null;
            return u;
        }
    }

    public class FkeyTzone
    {
        public TimeSpan From;
        public TimeSpan To;
        public int LabelID;
    }

    public class Log
    {
        public uint LogID;
        public uint DeviceID;
        public DateTime dt;
        public Enums.Trf_EventType eventType;
        public Enums.Trf_Precard preCard;
        public uint userID;
    }

    /// <summary>The push model: the SDK sets log and then raises OnLogRecived.</summary>
    public static class Common
    {
        public delegate void dgEventRaiser();

        public static event dgEventRaiser OnLogRecived;

        public static Log log;

        internal static void Raise(Log received)
        {
            log = received;
            dgEventRaiser handler = OnLogRecived;
            if (handler != null)
            {
                handler();
            }
        }
    }

    public class TalriliaWrapper
    {
        public const int MaxTemplateCount = 3000;

        class Terminal
        {
            public Settings Settings = new Settings();
            public int Password;
            public TimeSpan ClockOffset;
            public int SysLogCount;
            public List<UserInfo> Users = new List<UserInfo>();
            public List<Log> Logs = new List<Log>();
            public int ReadLogCount;
            public List<FkeyTzone> Fkeys = new List<FkeyTzone>();
            public Queue<int> Cards = new Queue<int>();
            public Queue<byte[]> Faces = new Queue<byte[]>();
        }

        static readonly object sync = new object();
        static readonly Dictionary<string, Terminal> terminals = new Dictionary<string, Terminal>();
        static readonly Dictionary<int, TcpListener> listeners = new Dictionary<int, TcpListener>();

        static string Address(string ip, int port)
        {
            return (ip ?? "").Trim() + ":" + port;
        }

        static bool OnThisMachine(string ip)
        {
            IPAddress address;
            return ip == "localhost" || (IPAddress.TryParse(ip ?? "", out address) && IPAddress.IsLoopback(address));
        }

        /// <summary>Connects to the terminal at ip:port (made on the first connection), or gives the failure text.</summary>
        static Terminal Connect(uint devId, string ip, int port, int password, ref string errorMessage, out Exception ex)
        {
            ex = null;
            if (!OnThisMachine(ip) || port <= 0 || port > 65535)
            {
                errorMessage = "Cannot connect to " + Address(ip, port);
                ex = new SocketException((int)SocketError.HostUnreachable);
                return null;
            }
            Terminal t;
            if (!terminals.TryGetValue(Address(ip, port), out t))
            {
                t = new Terminal();
                t.Settings.id = devId;
                t.Settings.Model = Enums.Model.BioStar;
                t.Settings.productCode = "TL-" + t.Settings.Model;
                t.Settings.serialNumber = "TL" + port.ToString("D5") + devId.ToString("D4");
                terminals[Address(ip, port)] = t;
            }
            if (password != t.Password)
            {
                errorMessage = "Wrong communication password for " + Address(ip, port);
                return null;
            }
            return t;
        }

        static int TemplateCount(UserInfo u)
        {
            return (u.fingers == null ? 0 : u.fingers.Count) + (u.faces == null ? 0 : u.faces.Count);
        }

        static Settings Current(Terminal t)
        {
            Settings s = t.Settings.Copy();
            s.departmentsList = new List<string>(t.Settings.departmentsList ?? new List<string>());
            s.UserCount = t.Users.Count;
            s.FingerCount = t.Users.Sum(u => u.fingers == null ? 0 : u.fingers.Count);
            s.FaceCount = t.Users.Sum(u => u.faces == null ? 0 : u.faces.Count);
            s.PasswordCount = t.Users.Count(u => u.isActivePassword);
            s.CardCount = t.Users.Count(u => u.cardCount > 0);
            s.TrafficLogCount = t.Logs.Count;
            s.SysLogCount = t.SysLogCount;
            s.datetime = DateTime.Now + t.ClockOffset;
            return s;
        }

        public bool TestConnectionToDevice(uint devId, string ip, int port, int password, ref string serialNumber, ref int backupNumber, ref string productCode, ref string errorMessage, out Exception ex)
        {
            lock (sync)
            {
                Terminal t = Connect(devId, ip, port, password, ref errorMessage, out ex);
                if (t == null)
                {
                    return false;
                }
                serialNumber = t.Settings.serialNumber;
                backupNumber = t.Settings.BackupNumber;
                productCode = t.Settings.productCode;
                return true;
            }
        }

        public bool GetSettings(uint devId, string ip, int port, int password, ref Settings settings, ref string errorMessage, out Exception ex)
        {
            lock (sync)
            {
                Terminal t = Connect(devId, ip, port, password, ref errorMessage, out ex);
                if (t == null)
                {
                    return false;
                }
                settings = Current(t);
                return true;
            }
        }

        /// <summary>Keeps the configurable values and the model; the counters follow the terminal's contents and the clock has its own calls.</summary>
        public bool SetSettings(uint devId, string ip, int port, int password, Settings settings, ref string errorMessage, out Exception ex)
        {
            lock (sync)
            {
                Terminal t = Connect(devId, ip, port, password, ref errorMessage, out ex);
                if (t == null)
                {
                    return false;
                }
                if (settings == null)
                {
                    errorMessage = "No settings given";
                    return false;
                }
                Settings kept = t.Settings;
                t.Settings = settings;
                settings.id = kept.id;
                settings.serialNumber = kept.serialNumber;
                settings.productCode = "TL-" + settings.Model;
                settings.BackupNumber = kept.BackupNumber;
                t.SysLogCount++;
                return true;
            }
        }

        public bool GetDateTime(uint devId, string ip, int port, int password, ref DateTime dateTime, ref string errorMessage, out Exception ex)
        {
            lock (sync)
            {
                Terminal t = Connect(devId, ip, port, password, ref errorMessage, out ex);
                if (t == null)
                {
                    return false;
                }
                dateTime = DateTime.Now + t.ClockOffset;
                return true;
            }
        }

        public bool SetDateTime(uint devId, string ip, int port, int password, DateTime dateTime, ref string errorMessage, out Exception ex)
        {
            lock (sync)
            {
                Terminal t = Connect(devId, ip, port, password, ref errorMessage, out ex);
                if (t == null)
                {
                    return false;
                }
                t.ClockOffset = dateTime - DateTime.Now;
                t.SysLogCount++;
                return true;
            }
        }

        /// <summary>Sets the clock like SetDateTime, without the terminal's notice (no system log).</summary>
        public bool SetDateTimeSilent(uint devId, string ip, int port, int password, DateTime dateTime, ref string errorMessage, out Exception ex)
        {
            lock (sync)
            {
                Terminal t = Connect(devId, ip, port, password, ref errorMessage, out ex);
                if (t == null)
                {
                    return false;
                }
                t.ClockOffset = dateTime - DateTime.Now;
                return true;
            }
        }

        /// <summary>The logs kept since the last call.</summary>
        public bool ReadNewLogs(uint devId, string ip, int port, int password, ref List<Log> logs, ref string errorMessage, out Exception ex)
        {
            lock (sync)
            {
                Terminal t = Connect(devId, ip, port, password, ref errorMessage, out ex);
                if (t == null)
                {
                    return false;
                }
                logs = t.Logs.Skip(t.ReadLogCount).Select(l => Copy(l)).ToList();
                t.ReadLogCount = t.Logs.Count;
                return true;
            }
        }

        public bool RecoverLogs(uint devId, string ip, int port, int password, DateTime fromDate, DateTime toDate, List<uint> userIds, ref List<Log> logs, ref string errorMessage, out Exception ex)
        {
            lock (sync)
            {
                Terminal t = Connect(devId, ip, port, password, ref errorMessage, out ex);
                if (t == null)
                {
                    return false;
                }
                logs = t.Logs.Where(l => l.dt >= fromDate && l.dt <= toDate && (userIds == null || userIds.Count == 0 || userIds.Contains(l.userID)))
                    .Select(l => Copy(l)).ToList();
                return true;
            }
        }

        public bool RecoverLogs2(uint devId, string ip, int port, int password, DateTime fromDate, DateTime toDate, List<uint> userIds, ref List<Log> logs, ref string errorMessage, out Exception ex)
        {
            return RecoverLogs(devId, ip, port, password, fromDate, toDate, userIds, ref logs, ref errorMessage, out ex);
        }

        public bool DeleteAllLogs(uint devId, string ip, int port, int password, ref string errorMessage, out Exception ex)
        {
            lock (sync)
            {
                Terminal t = Connect(devId, ip, port, password, ref errorMessage, out ex);
                if (t == null)
                {
                    return false;
                }
                t.Logs.Clear();
                t.ReadLogCount = 0;
                t.SysLogCount++;
                return true;
            }
        }

        public bool GetFkeysTzoneSettings(uint devId, string ip, int port, int password, ref List<FkeyTzone> fkeys, ref string errorMessage, out Exception ex)
        {
            lock (sync)
            {
                Terminal t = Connect(devId, ip, port, password, ref errorMessage, out ex);
                if (t == null)
                {
                    return false;
                }
                fkeys = t.Fkeys.Select(f => new FkeyTzone { From = f.From, To = f.To, LabelID = f.LabelID }).ToList();
                return true;
            }
        }

        public bool SetFkeysTzoneSettings(uint devId, string ip, int port, int password, List<FkeyTzone> fkeys, ref string errorMessage, out Exception ex)
        {
            lock (sync)
            {
                Terminal t = Connect(devId, ip, port, password, ref errorMessage, out ex);
                if (t == null)
                {
                    return false;
                }
                if (fkeys == null || fkeys.Any(f => f.From > f.To))
                {
                    errorMessage = "A time zone ends before it starts";
                    return false;
                }
                t.Fkeys = fkeys.Select(f => new FkeyTzone { From = f.From, To = f.To, LabelID = f.LabelID }).ToList();
                t.SysLogCount++;
                return true;
            }
        }

        /// <summary>The users without their templates and images.</summary>
        public bool GetAllUserList(uint devId, string ip, int port, int password, ref List<UserInfo> users, ref string errorMessage, out Exception ex)
        {
            lock (sync)
            {
                Terminal t = Connect(devId, ip, port, password, ref errorMessage, out ex);
                if (t == null)
                {
                    return false;
                }
                users = t.Users.Select(u => u.Copy(false)).ToList();
                return true;
            }
        }

        /// <summary>The asked users that the terminal holds, with templates and image.</summary>
        public bool GetUsersData(uint devId, string ip, int port, int password, List<int> userIds, ref List<UserInfo> users, ref string errorMessage, out Exception ex)
        {
            lock (sync)
            {
                Terminal t = Connect(devId, ip, port, password, ref errorMessage, out ex);
                if (t == null)
                {
                    return false;
                }
                users = t.Users.Where(u => userIds != null && userIds.Contains(u.userID)).Select(u => u.Copy(true)).ToList();
                return true;
            }
        }

        /// <summary>Deletes the users by userID; each one's result tells whether it was there.</summary>
        public bool DeleteUsers(uint devId, string ip, int port, int password, ref List<UserInfo> users, ref string errorMessage, out Exception ex)
        {
            lock (sync)
            {
                Terminal t = Connect(devId, ip, port, password, ref errorMessage, out ex);
                if (t == null)
                {
                    return false;
                }
                foreach (UserInfo u in users)
                {
                    u.result = t.Users.RemoveAll(x => x.userID == u.userID) > 0 ? "Success" : "NotFound";
                }
                t.SysLogCount++;
                return true;
            }
        }

        public bool DeleteAllUsers(uint devId, string ip, int port, int password, ref string errorMessage, out Exception ex)
        {
            lock (sync)
            {
                Terminal t = Connect(devId, ip, port, password, ref errorMessage, out ex);
                if (t == null)
                {
                    return false;
                }
                t.Users.Clear();
                t.SysLogCount++;
                return true;
            }
        }

        /// <summary>
        /// Adds or replaces the users (all deleted first when deleteAllFirst), each one's result "Success". Fails with
        /// "MaxTemplateCountReaches" when the terminal would hold more than 3000 templates.
        /// </summary>
        public bool EnrollUserData(uint devId, string ip, int port, int password, bool deleteAllFirst, ref List<UserInfo> users, ref string errorMessage, out Exception ex)
        {
            lock (sync)
            {
                Terminal t = Connect(devId, ip, port, password, ref errorMessage, out ex);
                if (t == null)
                {
                    return false;
                }
                List<int> ids = users.Select(u => u.userID).ToList();
                int kept = deleteAllFirst ? 0 : t.Users.Where(u => !ids.Contains(u.userID)).Sum(u => TemplateCount(u));
                if (kept + users.Sum(u => TemplateCount(u)) > MaxTemplateCount)
                {
                    errorMessage = "MaxTemplateCountReaches";
                    return false;
                }
                if (deleteAllFirst)
                {
                    t.Users.Clear();
                }
                foreach (UserInfo u in users)
                {
                    UserInfo stored = u.Copy(true);
                    stored.fingerCount = (byte)(stored.fingers == null ? 0 : stored.fingers.Count);
                    stored.faceCount = (byte)(stored.faces == null ? 0 : stored.faces.Count);
                    stored.cardCount = stored.Card != 0 ? 1 : 0;
                    t.Users.RemoveAll(x => x.userID == u.userID);
                    t.Users.Add(stored);
                    u.result = "Success";
                }
                t.SysLogCount++;
                return true;
            }
        }

        /// <summary>Waits up to timeoutSec for a face shown to the terminal (a "face" line to the push listener).</summary>
        public bool ScanFace(uint devId, string ip, int port, int password, int timeoutSec, ref UserInfo user, ref string errorMessage, out Exception ex)
        {
            byte[] face = null;
            if (!Scan(devId, ip, port, password, timeoutSec, t => t.Faces.Count > 0 ? t.Faces.Dequeue() : null, ref face, ref errorMessage, out ex))
            {
                return false;
            }
            user.faces = new List<UserInfo.Face> { new UserInfo.Face { template = face } };
            user.faceCount = 1;
            return true;
        }

        /// <summary>Waits up to timeoutSec for a card held to the terminal (a "card" line to the push listener).</summary>
        public bool ScanCard(uint devId, string ip, int port, int password, int timeoutSec, ref UserInfo user, ref string errorMessage, out Exception ex)
        {
            object card = null;
            if (!Scan(devId, ip, port, password, timeoutSec, t => t.Cards.Count > 0 ? (object)t.Cards.Dequeue() : null, ref card, ref errorMessage, out ex))
            {
                return false;
            }
            user.Card = (int)card;
            user.cardCount = 1;
            return true;
        }

        static bool Scan<T>(uint devId, string ip, int port, int password, int timeoutSec, Func<Terminal, T> take, ref T value, ref string errorMessage, out Exception ex) where T : class
        {
            DateTime end = DateTime.Now.AddSeconds(timeoutSec);
            while (true)
            {
                lock (sync)
                {
                    Terminal t = Connect(devId, ip, port, password, ref errorMessage, out ex);
                    if (t == null)
                    {
                        return false;
                    }
                    value = take(t);
                    if (value != null)
                    {
                        return true;
                    }
                }
                if (DateTime.Now >= end)
                {
                    errorMessage = "Timeout";
                    return false;
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>Starts listening on 127.0.0.1:serverPort for what terminals send (see the top of this file).</summary>
        public bool InitRealTimeLog(int serverPort)
        {
            lock (sync)
            {
                if (listeners.ContainsKey(serverPort))
                {
                    return true;
                }
                try
                {
                    TcpListener listener = new TcpListener(IPAddress.Loopback, serverPort);
                    listener.Start();
                    listeners[serverPort] = listener;
                    new Thread(() => Listen(listener)) { IsBackground = true }.Start();
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }

        static void Listen(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim() != "")
                        {
                            writer.WriteLine(Received(line.Trim()));
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        static string Received(string line)
        {
            string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (w[0].ToLowerInvariant())
                {
                    case "log":
                        Log log = ParseLog(w.Skip(1).ToArray(), DateTime.Now);
                        lock (sync)
                        {
                            Terminal t = terminals.Values.FirstOrDefault(x => x.Settings.id == log.DeviceID);
                            if (t != null)
                            {
                                t.Logs.Add(Copy(log));
                            }
                            Common.Raise(log);
                        }
                        return "ok";
                    case "card":
                    case "face":
                        lock (sync)
                        {
                            Terminal t;
                            if (w.Length != 3 || !terminals.TryGetValue(w[1], out t))
                            {
                                return "error: no terminal was reached at " + (w.Length > 1 ? w[1] : "");
                            }
                            if (w[0].ToLowerInvariant() == "card")
                            {
                                t.Cards.Enqueue(int.Parse(w[2], CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                t.Faces.Enqueue(Convert.FromBase64String(w[2]));
                            }
                        }
                        return "ok";
                    default:
                        return "error: unknown line";
                }
            }
            catch (Exception e)
            {
                return "error: " + e.Message;
            }
        }

        static Log ParseLog(string[] w, DateTime now)
        {
            if (w.Length < 5)
            {
                throw new FormatException("a log is <LogID> <DeviceID> <UserID> <EventType> <PreCard> [<date>]");
            }
            return new Log
            {
                LogID = uint.Parse(w[0], CultureInfo.InvariantCulture),
                DeviceID = uint.Parse(w[1], CultureInfo.InvariantCulture),
                userID = uint.Parse(w[2], CultureInfo.InvariantCulture),
                eventType = (Enums.Trf_EventType)Enum.Parse(typeof(Enums.Trf_EventType), w[3], true),
                preCard = (Enums.Trf_Precard)Enum.Parse(typeof(Enums.Trf_Precard), w[4], true),
                dt = w.Length > 5 ? DateTime.Parse(w[5], CultureInfo.InvariantCulture) : now
            };
        }

        static Log Copy(Log l)
        {
            return new Log { LogID = l.LogID, DeviceID = l.DeviceID, dt = l.dt, eventType = l.eventType, preCard = l.preCard, userID = l.userID };
        }

        /// <summary>Reads the logs of a log file (see the top of this file) in the date range, of the given users (all if none).</summary>
        public bool RecoverLogsFromFile(string path, DateTime fromDate, DateTime toDate, List<ulong> userIds, ref List<Log> logs, ref string message, out Exception ex)
        {
            ex = null;
            try
            {
                List<Log> read = new List<Log>();
                foreach (string line in File.ReadAllLines(path))
                {
                    if (line.Trim() == "" || line.TrimStart().StartsWith("#"))
                    {
                        continue;
                    }
                    string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (w.Length < 6)
                    {
                        throw new FormatException("line without a date: " + line);
                    }
                    Log log = ParseLog(w, DateTime.MinValue);
                    if (log.dt >= fromDate && log.dt <= toDate && (userIds == null || userIds.Count == 0 || userIds.Contains(log.userID)))
                    {
                        read.Add(log);
                    }
                }
                logs = read;
                message = read.Count + " logs read";
                return true;
            }
            catch (Exception e)
            {
                ex = e;
                message = e.Message;
                return false;
            }
        }

        /// <summary>Reads the users of an enrolment file (JSON, see the top of this file).</summary>
        public bool getUserListFromFile(string path, ref List<UserInfo> users, out Exception ex)
        {
            ex = null;
            try
            {
                List<UserInfo> read = JsonSerializer.Deserialize<List<UserInfo>>(File.ReadAllText(path), new JsonSerializerOptions { IncludeFields = true })
                    ?? new List<UserInfo>();
                foreach (UserInfo u in read)
                {
                    u.fingerCount = (byte)(u.fingers == null ? 0 : u.fingers.Count);
                    u.faceCount = (byte)(u.faces == null ? 0 : u.faces.Count);
                    u.cardCount = u.Card != 0 ? 1 : 0;
                }
                users = read;
                return true;
            }
            catch (Exception e)
            {
                ex = e;
                return false;
            }
        }
    }
}
