// Stand-in for the FP7000 (Z84) terminal library that 004 SFM.cs and 010 Z84SDK.Z84Class call as the static
// class Common.Z84. Each terminal (IP, port and device address) keeps its clock, logs and settings in memory for
// the run. A terminal answers when something accepts a TCP connection at its IP and port (the sensor simulator,
// stubs/SFM3520Simulator); the open connection is the handle. In short mode a terminal passes its link through to
// its sensor and answers none of its own commands but leaving short mode and a reset. Before each command the
// terminal takes what was typed at its keypad (the simulator's console: punches, card limits, black list) over the link.
// Every FP_ call returns 0 on success: -1 no answer at the address, -2 unknown handle, -3 terminal in short mode,
// -4 bad argument.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace Common
{
    public static class Z84
    {
        /// <summary>One entry of a terminal's log.</summary>
        public class LogRecord
        {
            public uint UserID;
            public DateTime Time;
            public byte TNA;
            public string Card = "";
        }

        /// <summary>The memory of one terminal.</summary>
        public class Terminal
        {
            public TimeSpan ClockOffset;
            public List<LogRecord> Logs = new List<LogRecord>();
            public int NextNewLog;
            public bool ShortMode;
            public string Version = "FP7000-F2GRE 2.10";
            public List<string> CardLimitsFrom = new List<string>();
            public List<string> CardLimitsTo = new List<string>();
            public List<string> BlackList = new List<string>();
            public List<int> FunctionKeys = new List<int>();
            public bool FunctionKeysEnabled = true;
            public List<DateTime> WorkPeriod = new List<DateTime>();
            public string Password = "0";
            public int Resets;

            /// <summary>A user identified at the terminal: a new log entry at the terminal's clock.</summary>
            public void Punch(uint UserID, byte TNA, string Card = "")
            {
                Punch(UserID, TNA, Card, DateTime.Now);
            }

            void Punch(uint UserID, byte TNA, string Card, DateTime When)
            {
                lock (terminals)
                {
                    Logs.Add(new LogRecord { UserID = UserID, Time = When + ClockOffset, TNA = TNA, Card = Card });
                }
            }

            /// <summary>One line typed at the keypad at a time: "punch user [tna]", "cardlimit from to" or "blacklist card".</summary>
            internal void Keypad(DateTime When, string Line)
            {
                string[] w = Line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (w.Length >= 2 && w[0] == "punch" && uint.TryParse(w[1], out uint user))
                {
                    Punch(user, w.Length > 2 && byte.TryParse(w[2], out byte tna) ? tna : (byte)0, "", When);
                }
                else if (w.Length == 3 && w[0] == "cardlimit")
                {
                    CardLimitsFrom.Add(w[1]);
                    CardLimitsTo.Add(w[2]);
                }
                else if (w.Length == 2 && w[0] == "blacklist")
                {
                    BlackList.Add(w[1]);
                }
            }
        }

        static readonly Dictionary<string, Terminal> terminals = new Dictionary<string, Terminal>();
        static readonly Dictionary<int, (string Endpoint, TcpClient Link)> links = new Dictionary<int, (string, TcpClient)>();
        static int lastHandle;

        /// <summary>The terminal at that IP, port and address (what a person at its keypad sees).</summary>
        public static Terminal Find(string IP, int Port, byte DeviceID)
        {
            lock (terminals)
            {
                string key = IP + ":" + Port + "#" + DeviceID;
                if (!terminals.TryGetValue(key, out Terminal t))
                {
                    t = new Terminal();
                    terminals[key] = t;
                }
                return t;
            }
        }

        public static int FP_OpenEhternet(string IP, int Port, ref int Handle, int TimeOut, bool Tcp)
        {
            TcpClient link = new TcpClient();
            try
            {
                if (!link.ConnectAsync(IP, Port).Wait(Math.Max(TimeOut, 1) * 100))
                {
                    link.Dispose();
                    return -1;
                }
            }
            catch (Exception)
            {
                link.Dispose();
                return -1;
            }
            lock (terminals)
            {
                Handle = ++lastHandle;
                links[Handle] = (IP + ":" + Port, link);
            }
            return 0;
        }

        public static int FP_CloseEhternet(int Handle)
        {
            lock (terminals)
            {
                if (!links.TryGetValue(Handle, out var l))
                {
                    return -2;
                }
                l.Link.Dispose();
                links.Remove(Handle);
                return 0;
            }
        }

        /// <summary>Runs one command on the terminal behind the handle; a terminal in short mode takes only those that may.</summary>
        static int Run(int Handle, byte DeviceID, bool InShortMode, Func<Terminal, int> Command)
        {
            lock (terminals)
            {
                if (!links.TryGetValue(Handle, out var l))
                {
                    return -2;
                }
                int colon = l.Endpoint.LastIndexOf(':');
                Terminal t = Find(l.Endpoint.Substring(0, colon), int.Parse(l.Endpoint.Substring(colon + 1)), DeviceID);
                TakeKeypad(l.Link, DeviceID, t);
                if (t.ShortMode && !InShortMode)
                {
                    return -3;
                }
                return Command(t);
            }
        }

        /// <summary>Asks the other end of the link for the lines typed at this terminal's keypad; none where it cannot tell.</summary>
        static void TakeKeypad(TcpClient Link, byte DeviceID, Terminal t)
        {
            try
            {
                NetworkStream stream = Link.GetStream();
                stream.ReadTimeout = 1000;
                stream.Write(new byte[] { 0x50, DeviceID }, 0, 2);
                byte[] length = new byte[2];
                stream.ReadExactly(length, 0, 2);
                byte[] text = new byte[BitConverter.ToUInt16(length, 0)];
                stream.ReadExactly(text, 0, text.Length);
                foreach (string line in System.Text.Encoding.UTF8.GetString(text).Split('\n', StringSplitOptions.RemoveEmptyEntries))
                {
                    t.Keypad(DateTime.Parse(line.Substring(0, 19), System.Globalization.CultureInfo.InvariantCulture), line.Substring(20));
                }
            }
            catch (Exception)
            {
            }
        }

        public static int FP_EnableShortMode(int Handle, byte DeviceID)
        {
            return Run(Handle, DeviceID, false, t => { t.ShortMode = true; return 0; });
        }

        public static int FP_DisableShortMode(int Handle, byte DeviceID)
        {
            return Run(Handle, DeviceID, true, t => { t.ShortMode = false; return 0; });
        }

        /// <summary>Restarts the terminal: it leaves short mode and drops the link.</summary>
        public static int FP_ResetStation(int Handle, byte DeviceID)
        {
            int code = Run(Handle, DeviceID, true, t => { t.ShortMode = false; t.Resets++; return 0; });
            if (code == 0)
            {
                FP_CloseEhternet(Handle);
            }
            return code;
        }

        public static int FP_GetDateTime(int Handle, byte DeviceID, ref DateTime DT)
        {
            DateTime now = DateTime.Now;
            int code = Run(Handle, DeviceID, false, t => { now += t.ClockOffset; return 0; });
            if (code == 0)
            {
                DT = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            }
            return code;
        }

        public static int FP_SetDateTime(int Handle, byte DeviceID, DateTime DT)
        {
            return Run(Handle, DeviceID, false, t => { t.ClockOffset = DT - DateTime.Now; return 0; });
        }

        /// <summary>The logs not read before, oldest first; they then count as read.</summary>
        public static int FP_ReadNewLogs(int Handle, byte DeviceID, ref List<LogRecord> Logs)
        {
            List<LogRecord> read = new List<LogRecord>();
            int code = Run(Handle, DeviceID, false, t =>
            {
                read.AddRange(t.Logs.Skip(t.NextNewLog));
                t.NextNewLog = t.Logs.Count;
                return 0;
            });
            Logs = read;
            return code;
        }

        /// <summary>The logs of one day, of every user (UserID 0) or of one user.</summary>
        public static int FP_ReadLogsOfDay(int Handle, byte DeviceID, DateTime Day, uint UserID, ref List<LogRecord> Logs)
        {
            List<LogRecord> read = new List<LogRecord>();
            int code = Run(Handle, DeviceID, false, t =>
            {
                read.AddRange(t.Logs.Where(x => x.Time.Date == Day.Date && (UserID == 0 || x.UserID == UserID)));
                return 0;
            });
            Logs = read;
            return code;
        }

        public static int FP_GetVersion(int Handle, byte DeviceID, ref string Version)
        {
            string v = null;
            int code = Run(Handle, DeviceID, false, t => { v = t.Version; return 0; });
            Version = v ?? Version;
            return code;
        }

        public static int FP_GetCardLimits(int Handle, byte DeviceID, ref List<string> From, ref List<string> To)
        {
            List<string> f = null, to = null;
            int code = Run(Handle, DeviceID, false, t => { f = t.CardLimitsFrom.ToList(); to = t.CardLimitsTo.ToList(); return 0; });
            From = f ?? From;
            To = to ?? To;
            return code;
        }

        public static int FP_GetBlackList(int Handle, byte DeviceID, ref List<string> Cards)
        {
            List<string> c = null;
            int code = Run(Handle, DeviceID, false, t => { c = t.BlackList.ToList(); return 0; });
            Cards = c ?? Cards;
            return code;
        }

        public static int FP_GetFunctionKeys(int Handle, byte DeviceID, ref List<int> Keys)
        {
            List<int> k = null;
            int code = Run(Handle, DeviceID, false, t => { k = t.FunctionKeys.ToList(); return 0; });
            Keys = k ?? Keys;
            return code;
        }

        public static int FP_EnableFunctionKeys(int Handle, byte DeviceID, bool Enable)
        {
            return Run(Handle, DeviceID, false, t => { t.FunctionKeysEnabled = Enable; return 0; });
        }

        public static int FP_SetFunctionKeys(int Handle, byte DeviceID, List<int> Keys)
        {
            return Run(Handle, DeviceID, false, t => { t.FunctionKeys = Keys.ToList(); return 0; });
        }

        /// <summary>Gives the terminal a new address; the address must be free on that link.</summary>
        public static int FP_ChangeAddress(int Handle, byte DeviceID, byte NewID)
        {
            return Run(Handle, DeviceID, false, t =>
            {
                string endpoint = links[Handle].Endpoint;
                if (NewID == 0 || terminals.ContainsKey(endpoint + "#" + NewID))
                {
                    return -4;
                }
                terminals.Remove(endpoint + "#" + DeviceID);
                terminals[endpoint + "#" + NewID] = t;
                return 0;
            });
        }

        public static int FP_GetWorkPeriod(int Handle, byte DeviceID, ref List<DateTime> Period)
        {
            List<DateTime> p = null;
            int code = Run(Handle, DeviceID, false, t => { p = t.WorkPeriod.ToList(); return 0; });
            Period = p ?? Period;
            return code;
        }

        public static int FP_SetWorkPeriod(int Handle, byte DeviceID, List<DateTime> Period)
        {
            return Run(Handle, DeviceID, false, t => { t.WorkPeriod = Period.ToList(); return 0; });
        }

        /// <summary>Sets the terminal's password: digits only.</summary>
        public static int FP_ChangePassword(int Handle, byte DeviceID, string Password)
        {
            if (string.IsNullOrEmpty(Password) || !Password.All(char.IsDigit))
            {
                return -4;
            }
            return Run(Handle, DeviceID, false, t => { t.Password = Password; return 0; });
        }
    }
}
