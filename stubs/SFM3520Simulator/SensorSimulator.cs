// Simulator of the SFM3520 fingerprint sensor that 004 SFM3520Rapper.SFM talks to over TCP (its FP7000 terminal
// in short mode), on 127.0.0.1 at the port given as the first argument. It answers the 15-byte (0x41) and 13-byte
// (0x40) frames from an in-memory sensor: users with their templates (384 bytes each, with a duress flag), an
// admin level, and the system parameters. Each connection is served on its own thread, and each whole reply is
// sent with one write. User IDs are kept as the 4 bytes the host sends.
// Its console is the keypad of the FP7000 terminals at that address: a line "<address> punch <user> [tna]",
// "<address> cardlimit <from> <to>" or "<address> blacklist <card>" is kept, with the time it was typed, until the
// terminal library stand-in (stubs/Z84.cs) asks for that address's lines (a 0x50 frame: 0x50, address).
// Usage: dotnet run --project stubs/SFM3520Simulator -- 5005
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SFM3520Simulator
{
    public class Sensor
    {
        public const int TemplateSize = 384;
        public const int MaxTemplates = 500;
        const byte Ok = 0x61, NotFound = 0x69, Exists = 0x6E, Continue = 0x74, Error = 0x65;

        class User
        {
            public byte AdminLevel;
            public List<(byte[] Data, bool Duress)> Templates = new List<(byte[], bool)>();
        }

        readonly SortedDictionary<uint, User> users = new SortedDictionary<uint, User>();
        readonly Dictionary<byte, List<string>> keypad = new Dictionary<byte, List<string>>();
        readonly TcpListener listener;

        public int Port { get; }
        public string Firmware = "1.2A";
        public int SerialNumber = 35200001;
        public int TemplateType = 0;

        public Sensor(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            Sensor sensor = new Sensor(args.Length > 0 ? int.Parse(args[0]) : 5005);
            Console.WriteLine("SFM3520 sensor simulator on 127.0.0.1:" + sensor.Port + "; type \"<address> punch <user> [tna]\" for a terminal, Ctrl+C stops it.");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', 2);
                if (words.Length == 2 && byte.TryParse(words[0], out byte address))
                {
                    sensor.Keypad(address, words[1]);
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Keeps a line typed at the keypad of the terminal at that address, with the time it was typed.</summary>
        void Keypad(byte address, string line)
        {
            lock (keypad)
            {
                if (!keypad.ContainsKey(address))
                {
                    keypad[address] = new List<string>();
                }
                keypad[address].Add(DateTime.Now.ToString("s") + " " + line);
            }
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>Answers frame after frame until the host closes the connection (or never does).</summary>
        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte[] first = new byte[1];
                    while (ReadAll(stream, first, 0, 1))
                    {
                        byte[] reply;
                        if (first[0] == 0x41)
                        {
                            byte[] frame = new byte[15];
                            frame[0] = 0x41;
                            if (!ReadAll(stream, frame, 1, 14))
                            {
                                return;
                            }
                            reply = Answer15(frame);
                        }
                        else if (first[0] == 0x40)
                        {
                            byte[] frame = new byte[13];
                            frame[0] = 0x40;
                            if (!ReadAll(stream, frame, 1, 12))
                            {
                                return;
                            }
                            byte[] data = null;
                            if (frame[1] == 0x07)
                            {
                                data = new byte[TemplateSize + 1];
                                if (!ReadAll(stream, data, 0, data.Length))
                                {
                                    return;
                                }
                            }
                            reply = Answer13(frame, data);
                        }
                        else if (first[0] == 0x50)
                        {
                            // The lines typed for one terminal address: u16 length, then the lines as UTF-8.
                            byte[] address = new byte[1];
                            if (!ReadAll(stream, address, 0, 1))
                            {
                                return;
                            }
                            string text;
                            lock (keypad)
                            {
                                text = keypad.TryGetValue(address[0], out List<string> lines) ? string.Join("\n", lines) : "";
                                keypad.Remove(address[0]);
                            }
                            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
                            reply = BitConverter.GetBytes((ushort)bytes.Length).Concat(bytes).ToArray();
                        }
                        else
                        {
                            continue;
                        }
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        static bool ReadAll(NetworkStream stream, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = stream.Read(buffer, offset, count);
                if (n == 0)
                {
                    return false;
                }
                offset += n;
                count -= n;
            }
            return true;
        }

        static bool ChecksumOk(byte[] frame, int checksumAt)
        {
            int sum = 0;
            for (int i = 0; i < checksumAt; i++)
            {
                sum += frame[i];
            }
            return frame[checksumAt] == (byte)sum && frame[checksumAt + 1] == 0x0A;
        }

        /// <summary>A 15-byte reply: 0x41, terminal 1, command, param, size, flag, checksum, 0x0A.</summary>
        static byte[] Frame15(byte command, int param, int size, byte flag)
        {
            byte[] r = new byte[15];
            r[0] = 0x41;
            r[1] = 1;
            r[3] = command;
            BitConverter.GetBytes(param).CopyTo(r, 4);
            BitConverter.GetBytes(size).CopyTo(r, 8);
            r[12] = flag;
            r[13] = (byte)r.Take(13).Sum(b => b);
            r[14] = 0x0A;
            return r;
        }

        /// <summary>A 13-byte reply header: 0x40, command, param, size, status, checksum, 0x0A.</summary>
        static byte[] Frame13(byte command, uint param, int size, byte status)
        {
            byte[] r = new byte[13];
            r[0] = 0x40;
            r[1] = command;
            BitConverter.GetBytes(param).CopyTo(r, 2);
            BitConverter.GetBytes(size).CopyTo(r, 6);
            r[10] = status;
            r[11] = (byte)r.Take(11).Sum(b => b);
            r[12] = 0x0A;
            return r;
        }

        byte[] Answer15(byte[] f)
        {
            byte command = f[3];
            byte flag = f[12];
            if (!ChecksumOk(f, 13))
            {
                return Frame15(command, 0, 0, Error);
            }
            lock (users)
            {
                int enrolled = users.Values.Sum(u => u.Templates.Count);
                switch (command)
                {
                    case 0x04:
                        // System status: 48 when the sensor is ready.
                        return Frame15(command, 48, 0, Ok);
                    case 0x03:
                        switch (flag)
                        {
                            case 0x6E:
                                // The version's characters, last one first, so that the host's reversal reads it.
                                char[] text = Firmware.PadRight(4).Substring(0, 4).Reverse().ToArray();
                                return Frame15(command, 0, BitConverter.ToInt32(text.Select(c => (byte)c).ToArray(), 0), Ok);
                            case 0x6F:
                                return Frame15(command, 0, SerialNumber, Ok);
                            case 0x73:
                                return Frame15(command, 0, enrolled, Ok);
                            case 0x74:
                                return Frame15(command, 0, MaxTemplates - enrolled, Ok);
                            case 0x64:
                                return Frame15(command, 0, TemplateSize, Ok);
                            case 0x96:
                                return Frame15(command, 0, TemplateType, Ok);
                        }
                        return Frame15(command, 0, 0, Error);
                }
            }
            return Frame15(command, 0, 0, Error);
        }

        byte[] Answer13(byte[] f, byte[] data)
        {
            byte command = f[1];
            uint id = BitConverter.ToUInt32(f, 2);
            int size = BitConverter.ToInt32(f, 6);
            byte flag = f[10];
            if (!ChecksumOk(f, 11) || (data != null && data[TemplateSize] != 0x0A))
            {
                return Frame13(command, id, 0, Error);
            }
            lock (users)
            {
                users.TryGetValue(id, out User user);
                switch (command)
                {
                    case 0x18:
                    {
                        // One 4-byte ID per template, then 0x0A.
                        List<byte> r = new List<byte>();
                        foreach (var u in users)
                        {
                            foreach (var t in u.Value.Templates)
                            {
                                r.AddRange(BitConverter.GetBytes(u.Key));
                            }
                        }
                        int count = r.Count / 4;
                        r.InsertRange(0, Frame13(command, (uint)count, r.Count, Ok));
                        r.Add(0x0A);
                        return r.ToArray();
                    }
                    case 0x86:
                    {
                        // A header, a data header, then one 8-byte record per template: ID, duress, admin, 2 spare.
                        List<byte> r = new List<byte>();
                        foreach (var u in users)
                        {
                            foreach (var t in u.Value.Templates)
                            {
                                r.AddRange(BitConverter.GetBytes(u.Key));
                                r.Add((byte)(t.Duress ? 1 : 0));
                                r.Add(u.Value.AdminLevel);
                                r.AddRange(new byte[2]);
                            }
                        }
                        int count = r.Count / 8;
                        r.InsertRange(0, Frame13(command, (uint)count, r.Count, Ok));
                        r.InsertRange(0, Frame13(command, (uint)count, 0, Ok));
                        r.Add(0x0A);
                        return r.ToArray();
                    }
                    case 0x19:
                        return user == null ? Frame13(command, id, 0, NotFound) : Frame13(command, id, user.Templates.Count, Exists);
                    case 0x14:
                    {
                        // One frame per template (header, 384 bytes, 0x0A): 0x74 while more follow, 0x61 on the last.
                        if (user == null || user.Templates.Count == 0)
                        {
                            return Frame13(command, id, 0, NotFound);
                        }
                        List<byte> r = new List<byte>();
                        for (int i = 0; i < user.Templates.Count; i++)
                        {
                            r.AddRange(Frame13(command, id, TemplateSize, i == user.Templates.Count - 1 ? Ok : Continue));
                            r.AddRange(user.Templates[i].Data);
                            r.Add(0x0A);
                        }
                        return r.ToArray();
                    }
                    case 0x16:
                        return Frame13(command, id, 0, users.Remove(id) ? Ok : NotFound);
                    case 0x07:
                    {
                        // Option 0 makes a new user; 0x71 (add new) and 0x92 (duress) add a template to a user.
                        if (size != TemplateSize)
                        {
                            return Frame13(command, id, 0, Error);
                        }
                        if (users.Values.Sum(u => u.Templates.Count) >= MaxTemplates)
                        {
                            return Frame13(command, id, 0, Error);
                        }
                        if (flag == 0)
                        {
                            if (user != null)
                            {
                                return Frame13(command, id, 0, Exists);
                            }
                            user = new User();
                            users[id] = user;
                        }
                        else if (flag != 0x71 && flag != 0x92)
                        {
                            return Frame13(command, id, 0, Error);
                        }
                        else if (user == null)
                        {
                            return Frame13(command, id, 0, NotFound);
                        }
                        user.Templates.Add((data.Take(TemplateSize).ToArray(), flag == 0x92));
                        return Frame13(command, id, user.Templates.Count, Ok);
                    }
                    case 0x65:
                        if (user == null)
                        {
                            return Frame13(command, id, 0, NotFound);
                        }
                        user.AdminLevel = (byte)size;
                        return Frame13(command, id, size, Ok);
                }
            }
            return Frame13(command, id, 0, Error);
        }
    }
}
