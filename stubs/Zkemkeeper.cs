// Stands in for the ZK terminal SDK's COM class zkemkeeper.CZKEMClass (zkemkeeper.dll), with only the members
// 012_ZKTrapper calls. The terminals live in memory for the run, one per address ("ip:port"): every loopback
// address is served, any other fails Connect_Net with GetLastError's code. A terminal keeps its machine number
// (set by the first call that names one), comm key (set by its first connection), users with their fingers
// (0..9), face (slot 50) and card, attendance and operation logs, clock, daylight, settings slots and short keys.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace zkemkeeper
{
    public class CZKEMClass
    {
        public const int ErrorNoTerminal = -1;
        public const int ErrorCommKey = -2;
        public const int ErrorNotConnected = -3;
        public const int ErrorNoData = -4;

        class User
        {
            public string Name = "", Password = "", Card = "";
            public int Privilege;
            public bool Enabled = true;
            public string[] Fingers = new string[10];
            public int[] FingerFlags = new int[10];
            public string Face;
        }

        class LogRecord
        {
            public string EnrollNumber;
            public int VerifyMode, InOutMode, WorkCode;
            public DateTime Time;
        }

        class Terminal
        {
            public string Address;
            public int MachineNumber;
            public int CommKey;
            public bool PoweredOff;
            public readonly SortedDictionary<string, User> Users = new SortedDictionary<string, User>(StringComparer.Ordinal);
            public readonly List<LogRecord> GLog = new List<LogRecord>();
            public int GLogReadUpTo;
            public int SLogCount;
            public TimeSpan ClockOffset;
            public int DaylightSupport = 1;
            public string DaylightBegin = "03-21 00:00", DaylightEnd = "09-21 00:00";
            public readonly Dictionary<int, int> Info = new Dictionary<int, int> { { 1, 10 }, { 24, 10 }, { 75, 1 } };
            public readonly Dictionary<int, string> ShortKeys = new Dictionary<int, string>();
            public int LastVoice = -1;
            public string Platform = "ZEM560";
        }

        static readonly Dictionary<string, Terminal> Terminals = new Dictionary<string, Terminal>();

        Terminal terminal;
        int commPassword;
        int lastError;
        List<string> userCursor;
        int userCursorNext;
        User currentUser;
        string pendingCard;
        List<LogRecord> logCursor;
        int logCursorNext;

        /// <summary>
        /// A user's punch at the terminal at ip:port (made when new): what a real terminal logs when a user verifies.
        /// </summary>
        public static void Punch(string ip, int port, string enrollNumber, DateTime time, int verifyMode, int inOutMode)
        {
            Terminal t = TerminalAt(ip, port, 0);
            lock (t)
            {
                t.GLog.Add(new LogRecord { EnrollNumber = enrollNumber, Time = time, VerifyMode = verifyMode, InOutMode = inOutMode });
            }
        }

        static Terminal TerminalAt(string ip, int port, int commKey)
        {
            string address = ip + ":" + port;
            lock (Terminals)
            {
                if (!Terminals.TryGetValue(address, out Terminal t))
                {
                    t = new Terminal { Address = address, CommKey = commKey };
                    Terminals[address] = t;
                }
                return t;
            }
        }

        // The connected terminal, addressed with machine number m (a new terminal takes the first one it is given).
        Terminal T(int m)
        {
            if (terminal == null)
            {
                lastError = lastError != 0 ? lastError : ErrorNotConnected;
                return null;
            }
            if (terminal.MachineNumber == 0)
            {
                terminal.MachineNumber = m;
            }
            lastError = 0;
            return terminal;
        }

        public bool SetCommPassword(int CommKey)
        {
            commPassword = CommKey;
            return true;
        }

        /// <summary>
        /// Only loopback addresses reach a terminal here, unlike the SDK, which connects to any
        /// terminal reachable on the network. A new address takes the comm key set before this
        /// call, so the first connection fixes the key that every later one must match. A terminal
        /// first made by Punch keeps key 0.
        /// </summary>
        public bool Connect_Net(string IPAdd, int Port)
        {
            if (!IPAddress.TryParse(IPAdd, out IPAddress address) || !IPAddress.IsLoopback(address))
            {
                lastError = ErrorNoTerminal;
                return false;
            }
            Terminal t = TerminalAt(IPAdd, Port, commPassword);
            if (t.PoweredOff)
            {
                lastError = ErrorNoTerminal;
                return false;
            }
            if (t.CommKey != commPassword)
            {
                lastError = ErrorCommKey;
                return false;
            }
            terminal = t;
            lastError = 0;
            return true;
        }

        public void Disconnect()
        {
            terminal = null;
        }

        /// <summary>
        /// bFlag is ignored: the SDK's EnableDevice(false) stops users from operating the terminal
        /// until it is enabled again, but here nothing changes beyond the connection check.
        /// </summary>
        public bool EnableDevice(int dwMachineNumber, bool bFlag)
        {
            return T(dwMachineNumber) != null;
        }

        public bool RefreshData(int dwMachineNumber)
        {
            return T(dwMachineNumber) != null;
        }

        public bool GetLastError(ref int dwErrorCode)
        {
            dwErrorCode = lastError;
            return true;
        }

        public bool GetDeviceInfo(int dwMachineNumber, int dwInfo, ref int dwValue)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return false;
            }
            lock (t)
            {
                dwValue = dwInfo == 2 ? t.MachineNumber : t.Info.GetValueOrDefault(dwInfo);
            }
            return true;
        }

        public bool SetDeviceInfo(int dwMachineNumber, int dwInfo, int dwValue)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return false;
            }
            lock (t)
            {
                if (dwInfo == 2)
                {
                    t.MachineNumber = dwValue;
                }
                else
                {
                    t.Info[dwInfo] = dwValue;
                }
            }
            return true;
        }

        public bool GetSysOption(int dwMachineNumber, string option, out string value)
        {
            value = "";
            if (T(dwMachineNumber) == null)
            {
                return false;
            }
            value = option == "~ZKFPVersion" ? "10" : option == "ZKFaceVersion" ? "7" : "";
            return value != "";
        }

        public bool GetDeviceStrInfo(int dwMachineNumber, int dwInfo, out string value)
        {
            value = "";
            if (T(dwMachineNumber) == null || dwInfo != 1)
            {
                return false;
            }
            value = "2020-01-01 00:00:00";
            return true;
        }

        public bool GetDeviceStatus(int dwMachineNumber, int dwStatus, ref int dwValue)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return false;
            }
            lock (t)
            {
                IEnumerable<User> users = t.Users.Values;
                switch (dwStatus)
                {
                    case 1: dwValue = users.Count(u => u.Privilege > 0); break;
                    case 2: dwValue = t.Users.Count; break;
                    case 3: dwValue = users.Sum(u => u.Fingers.Count(f => f != null)); break;
                    case 4: dwValue = users.Count(u => u.Password != ""); break;
                    case 5: dwValue = t.SLogCount; break;
                    case 6: dwValue = t.GLog.Count; break;
                    case 21: dwValue = users.Count(u => u.Face != null); break;
                    default: return false;
                }
            }
            return true;
        }

        public bool GetDeviceMAC(int dwMachineNumber, ref string sMAC)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return false;
            }
            // String.GetHashCode is randomized per process in .NET, so this MAC and the serial
            // number below change from run to run, unlike a terminal's fixed ones.
            byte[] b = BitConverter.GetBytes(t.Address.GetHashCode());
            sMAC = "00:17:61:" + b[0].ToString("X2") + ":" + b[1].ToString("X2") + ":" + b[2].ToString("X2");
            return true;
        }

        public bool GetFirmwareVersion(int dwMachineNumber, ref string strVersion)
        {
            return GetDeviceFirmwareVersion(dwMachineNumber, ref strVersion);
        }

        public bool GetDeviceFirmwareVersion(int dwMachineNumber, ref string strVersion)
        {
            if (T(dwMachineNumber) == null)
            {
                return false;
            }
            // A fixed string is returned whatever terminal is connected, where the SDK reads the
            // terminal's own firmware version.
            strVersion = "Ver 6.60";
            return true;
        }

        public bool GetPlatform(int dwMachineNumber, ref string Platform)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return false;
            }
            Platform = t.Platform;
            return true;
        }

        public bool GetSerialNumber(int dwMachineNumber, out string dwSerialNumber)
        {
            Terminal t = T(dwMachineNumber);
            dwSerialNumber = t == null ? "" : "SN" + ((uint)t.Address.GetHashCode()).ToString("D10");
            return t != null;
        }

        public bool GetSDKVersion(ref string strVersion)
        {
            strVersion = "6.3.1";
            return true;
        }

        public bool GetSensorSN(int dwMachineNumber, ref string SensorSN)
        {
            string sn;
            bool ok = GetSerialNumber(dwMachineNumber, out sn);
            SensorSN = ok ? "FP" + sn : "";
            return ok;
        }

        public bool IsTFTMachine(int dwMachineNumber)
        {
            return T(dwMachineNumber) != null;
        }

        public bool GetCardFun(int dwMachineNumber, ref int CardFun)
        {
            if (T(dwMachineNumber) == null)
            {
                return false;
            }
            CardFun = 2;
            return true;
        }

        public bool GetDoorState(int dwMachineNumber, ref int State)
        {
            if (T(dwMachineNumber) == null)
            {
                return false;
            }
            State = 0;
            return true;
        }

        public bool GetDeviceTime(int dwMachineNumber, ref int dwYear, ref int dwMonth, ref int dwDay, ref int dwHour, ref int dwMinute, ref int dwSecond)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return false;
            }
            DateTime now = DateTime.Now + t.ClockOffset;
            dwYear = now.Year;
            dwMonth = now.Month;
            dwDay = now.Day;
            dwHour = now.Hour;
            dwMinute = now.Minute;
            dwSecond = now.Second;
            return true;
        }

        public bool SetDeviceTime(int dwMachineNumber)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return false;
            }
            t.ClockOffset = TimeSpan.Zero;
            return true;
        }

        public bool SetDeviceTime2(int dwMachineNumber, int dwYear, int dwMonth, int dwDay, int dwHour, int dwMinute, int dwSecond)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return false;
            }
            try
            {
                t.ClockOffset = new DateTime(dwYear, dwMonth, dwDay, dwHour, dwMinute, dwSecond) - DateTime.Now;
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                lastError = ErrorNoData;
                return false;
            }
        }

        public bool GetDaylight(int dwMachineNumber, ref int Support, ref string BeginTime, ref string EndTime)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return false;
            }
            Support = t.DaylightSupport;
            BeginTime = t.DaylightBegin;
            EndTime = t.DaylightEnd;
            return true;
        }

        public bool SetDaylight(int dwMachineNumber, int Support, string BeginTime, string EndTime)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return false;
            }
            t.DaylightSupport = Support;
            t.DaylightBegin = BeginTime;
            t.DaylightEnd = EndTime;
            return true;
        }

        public bool SetShortkey(int dwMachineNumber, int ShortKeyID, string ShortKeyName, string FunctionName, int ShortKeyFun,
            int StateCode, string StateName, string Description, int StateAutoChange, string StateAutoChangeTime)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return false;
            }
            lock (t)
            {
                t.ShortKeys[ShortKeyID] = ShortKeyName + ";" + FunctionName + ";" + ShortKeyFun + ";" + StateCode + ";" + StateName + ";"
                    + Description + ";" + StateAutoChange + ";" + StateAutoChangeTime;
            }
            return true;
        }

        /// <summary>
        /// The SDK reboots the terminal and its connection drops; here the connection, users, logs
        /// and settings all stay as they were.
        /// </summary>
        public bool RestartDevice(int dwMachineNumber)
        {
            return T(dwMachineNumber) != null;
        }

        /// <summary>The terminal goes off: it serves no connection until PowerOnAllDevice.</summary>
        public bool PowerOffDevice(int dwMachineNumber)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return false;
            }
            // The current connection stays usable after this; only later Connect_Net calls to this
            // address fail, and they keep failing until PowerOnAllDevice clears the flag on every
            // terminal.
            t.PoweredOff = true;
            return true;
        }

        public bool PowerOnAllDevice()
        {
            lock (Terminals)
            {
                foreach (Terminal t in Terminals.Values)
                {
                    t.PoweredOff = false;
                }
            }
            return true;
        }

        public bool ClearAdministrators(int dwMachineNumber)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return false;
            }
            lock (t)
            {
                foreach (User u in t.Users.Values)
                {
                    u.Privilege = 0;
                }
                t.SLogCount++;
            }
            return true;
        }

        public bool ClearGLog(int dwMachineNumber)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return false;
            }
            lock (t)
            {
                t.GLog.Clear();
                t.GLogReadUpTo = 0;
            }
            return true;
        }

        public bool ClearSLog(int dwMachineNumber)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return false;
            }
            t.SLogCount = 0;
            return true;
        }

        public bool PlayVoice(int Position, int Length)
        {
            if (terminal == null)
            {
                lastError = ErrorNotConnected;
                return false;
            }
            // No sound plays and Length is ignored; only the position is kept in the terminal's
            // LastVoice.
            terminal.LastVoice = Position;
            return true;
        }

        bool StartLogCursor(int dwMachineNumber, Func<Terminal, List<LogRecord>> select)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return false;
            }
            lock (t)
            {
                logCursor = select(t);
            }
            logCursorNext = 0;
            if (logCursor.Count == 0)
            {
                lastError = ErrorNoData;
                return false;
            }
            return true;
        }

        /// <summary>The logs not read by an earlier ReadNewGLogData.</summary>
        public bool ReadNewGLogData(int dwMachineNumber)
        {
            return StartLogCursor(dwMachineNumber, t =>
            {
                List<LogRecord> unread = t.GLog.Skip(t.GLogReadUpTo).ToList();
                t.GLogReadUpTo = t.GLog.Count;
                return unread;
            });
        }

        public bool ReadGeneralLogData(int dwMachineNumber)
        {
            return StartLogCursor(dwMachineNumber, t => t.GLog.ToList());
        }

        /// <summary>The logs from sTime to eTime ("yyyy-MM-dd HH:mm:ss"), both included.</summary>
        public bool ReadTimeGLogData(int dwMachineNumber, string sTime, string eTime)
        {
            DateTime from, to;
            if (!DateTime.TryParseExact(sTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out from)
                || !DateTime.TryParseExact(eTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out to))
            {
                lastError = ErrorNoData;
                return false;
            }
            return StartLogCursor(dwMachineNumber, t => t.GLog.Where(l => l.Time >= from && l.Time <= to).ToList());
        }

        public bool SSR_GetGeneralLogData(int dwMachineNumber, out string dwEnrollNumber, out int dwVerifyMode, out int dwInOutMode,
            out int dwYear, out int dwMonth, out int dwDay, out int dwHour, out int dwMinute, out int dwSecond, ref int dwWorkCode)
        {
            dwEnrollNumber = "";
            dwVerifyMode = dwInOutMode = dwYear = dwMonth = dwDay = dwHour = dwMinute = dwSecond = 0;
            if (logCursor == null || logCursorNext >= logCursor.Count)
            {
                return false;
            }
            LogRecord l = logCursor[logCursorNext++];
            dwEnrollNumber = l.EnrollNumber;
            dwVerifyMode = l.VerifyMode;
            dwInOutMode = l.InOutMode;
            dwYear = l.Time.Year;
            dwMonth = l.Time.Month;
            dwDay = l.Time.Day;
            dwHour = l.Time.Hour;
            dwMinute = l.Time.Minute;
            dwSecond = l.Time.Second;
            dwWorkCode = l.WorkCode;
            return true;
        }

        /// <summary>Answers a UDP search with the terminals this process serves, "MAC,IP;" each.</summary>
        public int SearchDevice(string commType, string address, ref string buffer, int bufferSize)
        {
            // commType, address and bufferSize are ignored. The answer lists every terminal this
            // process has created, whether through Connect_Net or Punch, including ones that are
            // powered off.
            lock (Terminals)
            {
                buffer = string.Concat(Terminals.Values.Select(t => "IP=" + t.Address + ";"));
                return Terminals.Count;
            }
        }

        /// <summary>Takes the user list for SSR_GetAllUserInfo.</summary>
        public bool ReadAllUserID(int dwMachineNumber)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return false;
            }
            lock (t)
            {
                userCursor = t.Users.Keys.ToList();
            }
            userCursorNext = 0;
            return true;
        }

        public bool ReadAllTemplate(int dwMachineNumber)
        {
            return T(dwMachineNumber) != null;
        }

        public bool GetUserInfo(int dwMachineNumber, int dwEnrollNumber, ref string Name, ref string Password, ref int Privilege, ref bool Enabled)
        {
            User u = FindUser(dwMachineNumber, dwEnrollNumber.ToString());
            if (u == null)
            {
                return false;
            }
            Name = u.Name;
            Password = u.Password;
            Privilege = u.Privilege;
            Enabled = u.Enabled;
            return true;
        }

        public bool SSR_GetAllUserInfo(int dwMachineNumber, out string dwEnrollNumber, out string Name, out string Password, out int Privilege, out bool Enabled)
        {
            dwEnrollNumber = Name = Password = "";
            Privilege = 0;
            Enabled = false;
            currentUser = null;
            while (userCursor != null && userCursorNext < userCursor.Count)
            {
                string enrollNumber = userCursor[userCursorNext++];
                User u = FindUser(dwMachineNumber, enrollNumber);
                if (u == null)
                {
                    continue;
                }
                currentUser = u;
                dwEnrollNumber = enrollNumber;
                Name = u.Name;
                Password = u.Password;
                Privilege = u.Privilege;
                Enabled = u.Enabled;
                return true;
            }
            return false;
        }

        /// <summary>The card of the user SSR_GetAllUserInfo gave last ("" when none).</summary>
        public bool GetStrCardNumber(out string ACardNumber)
        {
            ACardNumber = currentUser == null ? "" : currentUser.Card;
            return currentUser != null;
        }

        /// <summary>The card the next SSR_SetUserInfo gives its user.</summary>
        public bool SetStrCardNumber(string ACardNumber)
        {
            pendingCard = ACardNumber;
            return true;
        }

        public bool SSR_SetUserInfo(int dwMachineNumber, string dwEnrollNumber, string Name, string Password, int Privilege, bool Enabled)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null || string.IsNullOrEmpty(dwEnrollNumber))
            {
                return false;
            }
            lock (t)
            {
                if (!t.Users.TryGetValue(dwEnrollNumber, out User u))
                {
                    u = new User();
                    t.Users[dwEnrollNumber] = u;
                }
                u.Name = Name ?? "";
                u.Password = Password ?? "";
                u.Privilege = Privilege;
                u.Enabled = Enabled;
                u.Card = pendingCard == null || pendingCard == "0" ? "" : pendingCard;
                t.SLogCount++;
            }
            pendingCard = null;
            return true;
        }

        public bool GetUserTmpExStr(int dwMachineNumber, string dwEnrollNumber, int dwFingerIndex, out int Flag, out string TmpData, out int TmpLength)
        {
            Flag = TmpLength = 0;
            TmpData = "";
            User u = FindUser(dwMachineNumber, dwEnrollNumber);
            if (u == null || dwFingerIndex < 0 || dwFingerIndex > 9 || u.Fingers[dwFingerIndex] == null)
            {
                lastError = ErrorNoData;
                return false;
            }
            Flag = u.FingerFlags[dwFingerIndex];
            TmpData = u.Fingers[dwFingerIndex];
            TmpLength = TmpData.Length;
            return true;
        }

        public bool SetUserTmpExStr(int dwMachineNumber, string dwEnrollNumber, int dwFingerIndex, int Flag, string TmpData)
        {
            User u = FindUser(dwMachineNumber, dwEnrollNumber);
            if (u == null || dwFingerIndex < 0 || dwFingerIndex > 9 || string.IsNullOrEmpty(TmpData))
            {
                return false;
            }
            u.Fingers[dwFingerIndex] = TmpData;
            u.FingerFlags[dwFingerIndex] = Flag;
            return true;
        }

        public bool GetUserFaceStr(int dwMachineNumber, string dwEnrollNumber, int dwFaceIndex, ref string TmpData, ref int TmpLength)
        {
            User u = FindUser(dwMachineNumber, dwEnrollNumber);
            if (u == null || dwFaceIndex != 50 || u.Face == null)
            {
                lastError = ErrorNoData;
                return false;
            }
            TmpData = u.Face;
            TmpLength = u.Face.Length;
            return true;
        }

        public bool SetUserFaceStr(int dwMachineNumber, string dwEnrollNumber, int dwFaceIndex, string TmpData, int TmpLength)
        {
            User u = FindUser(dwMachineNumber, dwEnrollNumber);
            if (u == null || dwFaceIndex != 50 || string.IsNullOrEmpty(TmpData))
            {
                return false;
            }
            u.Face = TmpData.Substring(0, Math.Min(TmpLength, TmpData.Length));
            return true;
        }

        /// <summary>Deletes the user (backup number 12: the user with all templates and card).</summary>
        public bool SSR_DeleteEnrollData(int dwMachineNumber, string dwEnrollNumber, int dwBackupNumber)
        {
            // The SDK also takes other backup numbers, which delete single items of a user's
            // enrollment data. Here every number but 12 returns false without setting an error
            // code.
            Terminal t = T(dwMachineNumber);
            if (t == null || dwBackupNumber != 12)
            {
                return false;
            }
            lock (t)
            {
                if (!t.Users.Remove(dwEnrollNumber))
                {
                    lastError = ErrorNoData;
                    return false;
                }
                t.SLogCount++;
            }
            return true;
        }

        public bool BeginBatchUpdate(int dwMachineNumber, int UpdateFlag)
        {
            // Between BeginBatchUpdate and BatchUpdate the SDK holds writes and sends them
            // together at BatchUpdate. Here each user, template and face write takes effect at
            // once, so these two calls only check the connection.
            return T(dwMachineNumber) != null;
        }

        public bool BatchUpdate(int dwMachineNumber)
        {
            return T(dwMachineNumber) != null;
        }

        User FindUser(int dwMachineNumber, string enrollNumber)
        {
            Terminal t = T(dwMachineNumber);
            if (t == null)
            {
                return null;
            }
            lock (t)
            {
                return t.Users.TryGetValue(enrollNumber ?? "", out User u) ? u : null;
            }
        }
    }
}
