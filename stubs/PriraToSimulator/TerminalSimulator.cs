// Stands in for the PriraTo access-control terminal (GP7 / OBVIDOR / OBVIDOR2) that 008_PriraTo's SDK talks to
// over TCP: frames 0x50 ... BCC 0x0A, one terminal's clock, users (card, password, fingers), logs, settings,
// finger-module settings, message and background image, kept in memory for the run. Replies use the codes of
// SDK.GP_Return. Written from the SDK's requests and checks only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PriraToSimulator
{
    public class Person
    {
        public long Number;
        public int Password;
        public uint Card;
        public byte AuthMode;
        public byte AdminLevel;
        public byte FingersCount;
        public byte Relay;
        public byte Group;
        public bool Enabled = true;
        public List<byte[]> Templates = new List<byte[]>();
    }

    public class Log
    {
        public uint Time;
        public long User;
        public byte Event;
        public byte AccessLevel;
    }

    public class Terminal
    {
        const byte STX = 0x50, ETX = 0x0A;
        const byte Done = 3, Finish = 6, Ack = 8, PacketError = 2, Fail = 4, TimedOut = 5, FingerRepeated = 10, InvalidParameter = 13, Unsupported = 117, FingerParamOk = 0x61;
        const int PageSize = 20;

        public readonly object Lock = new object();
        public readonly int Port;
        public byte Model = 5;
        public byte Name = 2;
        /// <summary>Answers GetUserInfo with templates and the template scan in the older chunked form (status 8 ... 6).</summary>
        public bool V1;
        public readonly List<Person> Persons = new List<Person>();
        public readonly List<Log> Logs = new List<Log>();
        public TimeSpan ClockOffset;
        public DateTime DisabledUntil;
        public string Message = "";
        public byte MessageKind;
        public byte MessageMode;
        public List<byte> Background = new List<byte>();
        public byte[] Settings;
        public Dictionary<byte, byte> FingerModule;
        public uint LiveCard;
        public byte[] LiveFinger;
        public string LastIdentify = "";

        readonly TcpListener listener;

        class Session
        {
            public List<byte[]> Pages;
            public Person Enrolling;
            public int Expected;
            public int Received;
            public byte Refusal;
            public Person Reading;
            public int ChunkKey = -1;
            public int ChunkOffset;
        }

        public Terminal(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            FactorySettings();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public DateTime Now
        {
            get { return DateTime.Now + ClockOffset; }
        }

        void FactorySettings()
        {
            Settings = new byte[71];
            Settings[0] = Settings[1] = Settings[2] = 1;
            Settings[8] = 1;
            Settings[11] = 127;
            Settings[16] = 1;
            Settings[19] = 127;
            Settings[20] = 1;
            Settings[23] = 127;
            BitConverter.GetBytes(Port).CopyTo(Settings, 24);
            Settings[31] = 255;
            Settings[36] = 5;
            Settings[48] = 5;
            Settings[49] = 10;
            Settings[51] = 1;
            Settings[59] = 1;
            Settings[68] = 1;
            Settings[70] = 1;
            FingerModule = new Dictionary<byte, byte> { { 0x96, 0x30 }, { 0x78, 0 }, { 0x66, 5 }, { 0x80, 7 }, { 0x93, 0 }, { 0x90, 0 }, { 0x91, 0 }, { 0x81, 0 }, { 0x88, 10 }, { 0x77, 0x30 } };
        }

        public void AddLog(long user, byte eventId)
        {
            lock (Lock)
            {
                Person p = Persons.FirstOrDefault(x => x.Number == user);
                Logs.Add(new Log { Time = (uint)(Now - new DateTime(2000, 1, 1)).TotalSeconds, User = user, Event = eventId, AccessLevel = p == null ? (byte)0 : p.AdminLevel });
            }
        }

        public static byte[] Template(int seed)
        {
            Random random = new Random(seed);
            byte[] t = new byte[384];
            random.NextBytes(t);
            return t;
        }

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            client.NoDelay = true;
            using (client)
            {
                NetworkStream stream = client.GetStream();
                Session session = new Session();
                byte[] buffer = new byte[65536];
                List<byte> pending = new List<byte>();
                while (true)
                {
                    int n;
                    try
                    {
                        n = stream.Read(buffer, 0, buffer.Length);
                    }
                    catch (IOException)
                    {
                        return;
                    }
                    if (n <= 0)
                    {
                        return;
                    }
                    pending.AddRange(new ArraySegment<byte>(buffer, 0, n));
                    int start = pending.IndexOf(STX);
                    if (start < 0)
                    {
                        pending.Clear();
                        continue;
                    }
                    pending.RemoveRange(0, start);
                    if (pending.Count < 15)
                    {
                        continue;
                    }
                    int len = pending[14] == 0xFF ? pending[2] | pending[3] << 8 : pending[14];
                    if (pending.Count < len + 17)
                    {
                        continue;
                    }
                    byte[] frame = pending.GetRange(0, len + 17).ToArray();
                    // The SDK sends one request and waits for its answer; what follows the frame in the same write
                    // is the rest of its zero-padded buffer.
                    pending.Clear();
                    byte[] reply;
                    lock (Lock)
                    {
                        reply = Valid(frame) ? Answer(frame, len, session) : Reply(frame, PacketError, 0, null);
                    }
                    stream.Write(reply, 0, reply.Length);
                }
            }
        }

        static byte Bcc(byte[] f, int end)
        {
            byte bcc = 0;
            for (int i = 1; i < end; i++)
            {
                bcc ^= f[i];
            }
            return bcc;
        }

        static bool Valid(byte[] f)
        {
            return f[f.Length - 1] == ETX && f[f.Length - 2] == Bcc(f, f.Length - 2);
        }

        static byte[] Reply(byte[] request, byte status, int extra, byte[] data)
        {
            int len = data == null ? 0 : data.Length;
            byte[] f = new byte[len + 17];
            f[0] = STX;
            f[1] = 2;
            if (len > 128)
            {
                f[2] = (byte)len;
                f[3] = (byte)(len >> 8);
            }
            f[6] = request[6];
            f[7] = request[7];
            f[8] = request[8];
            f[9] = status;
            BitConverter.GetBytes(extra).CopyTo(f, 10);
            f[14] = len > 128 ? (byte)0xFF : (byte)len;
            if (data != null)
            {
                data.CopyTo(f, 15);
            }
            f[len + 15] = Bcc(f, len + 15);
            f[len + 16] = ETX;
            return f;
        }

        static byte[] Record(Person p)
        {
            byte[] r = new byte[24];
            BitConverter.GetBytes((uint)p.Number).CopyTo(r, 0);
            BitConverter.GetBytes(p.Password).CopyTo(r, 4);
            BitConverter.GetBytes((uint)p.Number).CopyTo(r, 8);
            BitConverter.GetBytes(p.Card).CopyTo(r, 12);
            r[16] = p.AuthMode;
            r[17] = (byte)(p.AdminLevel & 0x0F | (int)(p.Number >> 32 & 0x0F) << 4);
            r[18] = p.FingersCount;
            r[19] = p.Relay;
            r[20] = p.Group;
            return r;
        }

        static byte[] LogRecord(Log l)
        {
            byte[] r = new byte[12];
            BitConverter.GetBytes(l.Time).CopyTo(r, 0);
            BitConverter.GetBytes((uint)l.User).CopyTo(r, 4);
            r[8] = l.Event;
            r[10] = (byte)(l.AccessLevel & 0x0F | (int)(l.User >> 32 & 0x0F) << 4);
            return r;
        }

        static byte[] WithSum(byte[] template, int sumBytes)
        {
            byte[] d = new byte[384 + sumBytes];
            template.CopyTo(d, 0);
            Array.Copy(BitConverter.GetBytes(template.Sum(b => (int)b)), 0, d, 384, sumBytes);
            return d;
        }

        /// <summary>
        /// The next page of a paged transfer (users, logs): status 3 with n records while some are left, then 6 with none.
        /// </summary>
        static byte[] Page(byte[] request, Session s)
        {
            List<byte[]> page = s.Pages.Take(PageSize).ToList();
            s.Pages.RemoveRange(0, page.Count);
            if (page.Count == 0)
            {
                return Reply(request, Finish, 0, null);
            }
            return Reply(request, Done, page.Count, page.SelectMany(r => r).ToArray());
        }

        /// <summary>
        /// One chunk of a blob sent in the older form: status 8 while more than 128 bytes are left, then 6 with the rest.
        /// </summary>
        static byte[] Chunk(byte[] request, Session s, int key, byte[] blob)
        {
            if (s.ChunkKey != key)
            {
                s.ChunkKey = key;
                s.ChunkOffset = 0;
            }
            int rest = blob.Length - s.ChunkOffset;
            byte[] part = blob.Skip(s.ChunkOffset).Take(Math.Min(rest, 128)).ToArray();
            s.ChunkOffset += part.Length;
            if (rest > 128)
            {
                return Reply(request, Ack, 0, part);
            }
            s.ChunkKey = -1;
            return Reply(request, Finish, 0, part);
        }

        Person Find(uint low)
        {
            return Persons.FirstOrDefault(p => (uint)p.Number == low);
        }

        byte[] Answer(byte[] f, int len, Session s)
        {
            byte status = f[9];
            int extra = BitConverter.ToInt32(f, 10);
            byte[] data = f.Skip(15).Take(len).ToArray();
            DateTime now = Now;
            switch (f[8])
            {
                case 0x00:
                    return Reply(f, Done, 0, null);
                case 0x01:
                    if (f[12] > 23 || f[11] > 59 || f[10] > 59)
                    {
                        return Reply(f, InvalidParameter, 0, null);
                    }
                    ClockOffset = now.Date.Add(new TimeSpan(f[12], f[11], f[10])) - DateTime.Now;
                    return Reply(f, Done, 0, null);
                case 0x02:
                    try
                    {
                        ClockOffset = new DateTime(f[12] | f[13] << 8, f[11], f[10]).Add(now.TimeOfDay) - DateTime.Now;
                    }
                    catch (ArgumentException)
                    {
                        return Reply(f, InvalidParameter, 0, null);
                    }
                    return Reply(f, Done, 0, null);
                case 0x03:
                    return Reply(f, Done, now.Second | now.Minute << 8 | now.Hour << 16, null);
                case 0x04:
                    return Reply(f, Done, now.Day | now.Month << 8 | now.Year << 16, null);
                case 0x07:
                    DisabledUntil = DateTime.MinValue;
                    return Reply(f, Done, 0, null);
                case 0x1C:
                    DisabledUntil = DateTime.Now.AddMilliseconds(extra);
                    return Reply(f, Done, 0, null);
                case 0x0C:
                    if (status == 0)
                    {
                        uint from = BitConverter.ToUInt32(data, 0), to = BitConverter.ToUInt32(data, 4);
                        s.Pages = Logs.Where(l => l.Time >= from && l.Time <= to).OrderBy(l => l.Time).Select(LogRecord).ToList();
                        if (s.Pages.Count == 0)
                        {
                            return Reply(f, Finish, 0, null);
                        }
                    }
                    return s.Pages == null ? Reply(f, InvalidParameter, 0, null) : Page(f, s);
                case 0x0D:
                    return Reply(f, Done, Model | Name << 8, null);
                case 0x0E:
                    return Reply(f, Done, Persons.Count, null);
                case 0x0F:
                    if (status == 0)
                    {
                        s.Pages = Persons.OrderBy(p => p.Number).Select(Record).ToList();
                        if (s.Pages.Count == 0)
                        {
                            return Reply(f, Finish, 0, null);
                        }
                    }
                    return s.Pages == null ? Reply(f, InvalidParameter, 0, null) : Page(f, s);
                case 0x12:
                    if (len != Settings.Length)
                    {
                        return Reply(f, InvalidParameter, 0, null);
                    }
                    Settings = data;
                    return Reply(f, Done, 0, null);
                case 0x13:
                    return Reply(f, Done, 0, Settings);
                case 0x14:
                    if (status == 0)
                    {
                        Background.Clear();
                    }
                    else
                    {
                        Background.AddRange(data.Skip(12));
                    }
                    return Reply(f, Done, 0, null);
                case 0x16:
                    LastIdentify = "success " + BitConverter.ToUInt32(data, 0);
                    return Reply(f, 0, 0, null);
                case 0x17:
                    LastIdentify = "failed";
                    return Reply(f, Done, 0, null);
                case 0x18:
                    Message = f[1] == 0x22 ? "" : Encoding.UTF8.GetString(data);
                    MessageKind = (byte)extra;
                    MessageMode = f[1];
                    return Reply(f, Done, 0, null);
                case 0x1D:
                    return Enroll(f, status, extra, data, s);
                case 0x1E:
                    return PersonInfo(f, status, extra, s);
                case 0x1F:
                    return Reply(f, Persons.Remove(Find((uint)extra)) ? Done : InvalidParameter, 0, null);
                case 0x20:
                    Persons.Clear();
                    return Reply(f, Done, 0, null);
                case 0x23:
                    FactorySettings();
                    return Reply(f, Done, 0, null);
                case 0x24:
                    Persons.Clear();
                    Logs.Clear();
                    Background.Clear();
                    return Reply(f, Done, 0, null);
                case 0x25:
                    DisabledUntil = DateTime.MinValue;
                    Message = "";
                    return Reply(f, Done, 0, null);
                case 0x26:
                    if (extra == 0)
                    {
                        return LiveCard == 0 ? Reply(f, TimedOut, 0, null) : Reply(f, Done, (int)LiveCard, null);
                    }
                    if (LiveFinger == null)
                    {
                        return Reply(f, TimedOut, 0, null);
                    }
                    if (V1)
                    {
                        if (status == 0)
                        {
                            s.ChunkKey = -1;
                        }
                        return Chunk(f, s, -2, WithSum(LiveFinger, 2));
                    }
                    return Reply(f, Done, 0, WithSum(LiveFinger, 4));
                case 0x2B:
                case 0x2C:
                    Person person = Persons.FirstOrDefault(p => p.Number == ((uint)extra | (long)(f[3] & 0x0F) << 32));
                    if (person == null)
                    {
                        return Reply(f, InvalidParameter, 0, null);
                    }
                    person.Enabled = f[8] == 0x2B;
                    return Reply(f, Done, 0, null);
                case 0x2D:
                    return Reply(f, Done, Logs.Count, null);
                case 0x2E:
                    byte op = f[10], value = f[11], param = f[12];
                    if (op == 2)
                    {
                        return Reply(f, FingerParamOk, 2, null);
                    }
                    if (!FingerModule.ContainsKey(param) || op != 1 && op != 3)
                    {
                        return Reply(f, InvalidParameter, 0, null);
                    }
                    if (op == 1)
                    {
                        FingerModule[param] = value;
                    }
                    return Reply(f, FingerParamOk, op | FingerModule[param] << 8, null);
                default:
                    return Reply(f, Unsupported, 0, null);
            }
        }

        byte[] Enroll(byte[] f, byte status, int extra, byte[] data, Session s)
        {
            if (status == 0 && data.Length == 24)
            {
                Person p = new Person
                {
                    Number = BitConverter.ToUInt32(data, 0) | (long)(data[17] >> 4) << 32,
                    Password = BitConverter.ToInt32(data, 4),
                    Card = BitConverter.ToUInt32(data, 12),
                    AuthMode = data[16],
                    AdminLevel = (byte)(data[17] & 0x0F),
                    FingersCount = data[18],
                    Relay = data[19],
                    Group = data[20]
                };
                if (extra <= 0)
                {
                    Store(p);
                    return Reply(f, Done, 0, null);
                }
                s.Enrolling = p;
                s.Expected = extra;
                s.Received = 0;
                s.Refusal = 0;
                return Reply(f, Ack, 0, null);
            }
            if (s.Enrolling == null || data.Length != 388)
            {
                return Reply(f, Fail, 0, null);
            }
            byte[] template = data.Take(384).ToArray();
            s.Received++;
            if (s.Refusal == 0 && template.Sum(b => (int)b) != BitConverter.ToInt32(data, 384))
            {
                s.Refusal = PacketError;
            }
            // Condition 0x02 asks the terminal to refuse a finger that another person already has.
            if (s.Refusal == 0 && f[1] == 0x02 && Persons.Any(p => p.Number != s.Enrolling.Number && p.Templates.Any(t => t.SequenceEqual(template))))
            {
                s.Refusal = FingerRepeated;
            }
            s.Enrolling.Templates.Add(template);
            if (s.Received < s.Expected)
            {
                return Reply(f, s.Refusal != 0 ? s.Refusal : Ack, 0, null);
            }
            // The refusal is repeated for the rest of the person's templates and the person is not stored.
            byte answer = s.Refusal != 0 ? s.Refusal : Done;
            if (s.Refusal == 0)
            {
                Store(s.Enrolling);
            }
            s.Enrolling = null;
            return Reply(f, answer, 0, null);
        }

        void Store(Person p)
        {
            Persons.RemoveAll(x => x.Number == p.Number);
            Persons.Add(p);
        }

        byte[] PersonInfo(byte[] f, byte status, int extra, Session s)
        {
            if (status == 0)
            {
                s.Reading = Find((uint)extra);
                if (s.Reading == null)
                {
                    return Reply(f, InvalidParameter, 0, null);
                }
                int count = s.Reading.Templates.Count;
                return Reply(f, count == 0 ? Finish : V1 ? Ack : Done, count, Record(s.Reading));
            }
            if (s.Reading == null || extra < 0 || extra >= s.Reading.Templates.Count)
            {
                return Reply(f, InvalidParameter, 0, null);
            }
            if (status == Ack)
            {
                return Chunk(f, s, extra, WithSum(s.Reading.Templates[extra], 2));
            }
            return Reply(f, Done, extra, WithSum(s.Reading.Templates[extra], 4));
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 && !args[0].StartsWith("--") ? int.Parse(args[0]) : 1161;
            Terminal t = new Terminal(port);
            t.V1 = args.Contains("--v1");
            Console.WriteLine("PriraTo terminal simulator on 127.0.0.1:" + t.Port + (t.V1 ? " (older forms)" : ""));
            Console.WriteLine("commands: card <number> | finger <seed> | log <user> <event> | show | quit (0 takes the card or finger away)");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0)
                {
                    continue;
                }
                try
                {
                    lock (t.Lock)
                    {
                        switch (w[0])
                        {
                            case "card":
                                t.LiveCard = uint.Parse(w[1]);
                                break;
                            case "finger":
                                t.LiveFinger = w[1] == "0" ? null : Template(int.Parse(w[1]));
                                break;
                            case "log":
                                t.AddLog(long.Parse(w[1]), byte.Parse(w[2]));
                                break;
                            case "show":
                                Console.WriteLine("clock " + t.Now.ToString("s") + ", users " + t.Persons.Count + ", logs " + t.Logs.Count
                                    + ", peripherals " + (DateTime.Now < t.DisabledUntil ? "off" : "on") + ", message \"" + t.Message
                                    + "\", background " + t.Background.Count + " bytes, identify " + t.LastIdentify);
                                foreach (Person p in t.Persons)
                                {
                                    Console.WriteLine("  " + p.Number + " card " + p.Card + " fingers " + p.FingersCount + " templates " + p.Templates.Count + (p.Enabled ? "" : " disabled"));
                                }
                                break;
                            case "quit":
                                return;
                            default:
                                Console.WriteLine("unknown command");
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
