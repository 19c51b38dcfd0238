// Stand-in for the ZalneNo terminal SDK (ZalneNo.API, ZalneNo.ViewModel, BiometricEnums), with only the members
// 001_Calmero calls. Its enums are the first commit's 003_ZalneNoCommonEnums, compiled into this library with it.
//
// InitSDK(localIP, commandPort) binds that address and port on this machine (a TCP listener, where terminals
// would connect to the server); IsInitialized tells whether it is bound; UnInitSDK releases it. GetUsers answers
// while the SDK is started, from the terminals the stand-in holds, keyed by device id. Nothing in the program
// writes users to these terminals, so a terminal's users start from the file TerminalsFile
// (zalneno-terminals.json beside the program), read when that device is first asked for. Layout (JSON):
//   { "<deviceId>": [ { "UserNumber": 1001, "Name": "A", "AdminLevel": "User", "Password": "1234",
//       "StartDate": 0, "ExpireDate": 0, "DuressFingers": 0, "AuthModes": [ "Finger", "Card" ],
//       "Fingers": [ { "Index": 0, "Template": "<base64, 384 bytes>" } ],
//       "Cards": [ { "Number": 123456789, "Type": "MifareCard" } ] } ] }
// AdminLevel, AuthModes and Type are the names of 003's AdminLevel, TrafficType and CardType; DuressFingers holds
// BiometricEnums.EnrollmentDataFlags bits. The terminal gives each finger as its 384 template bytes followed by
// their checksum (the sum of those bytes, int32 little-endian) at offset 384, and each card number as 8 bytes
// (uint64 little-endian); a user without cards has cards null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Serialization;
using ZalneNo.CommonEnums;
using ZalneNo.ViewModel;

namespace ZalneNo
{
    public static class API
    {
        public static string TerminalsFile = Path.Combine(AppContext.BaseDirectory, "zalneno-terminals.json");

        static readonly object sync = new object();
        static TcpListener listener;
        static readonly Dictionary<int, List<UserInfo>> terminals = new Dictionary<int, List<UserInfo>>();

        public static bool InitSDK(string localIP, ushort commandPort, out ActionResult result)
        {
            lock (sync)
            {
                if (listener != null)
                {
                    result = new ActionResult(Enums.ResultCode.Fail, "The SDK is already started");
                    return false;
                }
                IPAddress address;
                if (!IPAddress.TryParse(localIP ?? "", out address))
                {
                    result = new ActionResult(Enums.ResultCode.Fail, "Not an address: " + localIP);
                    return false;
                }
                try
                {
                    TcpListener bound = new TcpListener(address, commandPort);
                    bound.Start();
                    listener = bound;
                }
                catch (SocketException e)
                {
                    result = new ActionResult(Enums.ResultCode.Fail, "Cannot bind " + localIP + ":" + commandPort + ": " + e.Message);
                    return false;
                }
                result = new ActionResult(Enums.ResultCode.Success, "Listening on " + localIP + ":" + commandPort);
                return true;
            }
        }

        public static bool IsInitialized()
        {
            lock (sync)
            {
                return listener != null;
            }
        }

        public static bool UnInitSDK(out ActionResult result)
        {
            lock (sync)
            {
                if (listener == null)
                {
                    result = new ActionResult(Enums.ResultCode.Fail, "The SDK is not started");
                    return false;
                }
                listener.Stop();
                listener = null;
                result = new ActionResult(Enums.ResultCode.Success, "Stopped");
                return true;
            }
        }

        /// <summary>The asked users (by user number) that the terminal holds; mode is taken as the program gives it.</summary>
        public static bool GetUsers(int deviceId, List<string> userIds, int mode, out List<UserInfo> users, out ActionResult result)
        {
            lock (sync)
            {
                users = new List<UserInfo>();
                if (listener == null)
                {
                    result = new ActionResult(Enums.ResultCode.DeviceNotConnected, "The SDK is not started");
                    return false;
                }
                List<UserInfo> held;
                if (!terminals.TryGetValue(deviceId, out held))
                {
                    held = Load(deviceId);
                    if (held == null)
                    {
                        result = new ActionResult(Enums.ResultCode.DeviceNotConnected, "Device " + deviceId + " is not connected");
                        return false;
                    }
                    terminals[deviceId] = held;
                }
                users = held.Where(u => userIds != null && userIds.Contains(u.user.userNumber.ToString())).ToList();
                result = new ActionResult(Enums.ResultCode.Success, users.Count + " users");
                return true;
            }
        }

        class FileUser
        {
            public long UserNumber { get; set; }
            public string Name { get; set; }
            public Enums.AdminLevel AdminLevel { get; set; }
            public string Password { get; set; }
            public long StartDate { get; set; }
            public long ExpireDate { get; set; }
            public int DuressFingers { get; set; }
            public List<Enums.TrafficType> AuthModes { get; set; } = new List<Enums.TrafficType>();
            public List<FileFinger> Fingers { get; set; } = new List<FileFinger>();
            public List<FileCard> Cards { get; set; } = new List<FileCard>();
        }

        class FileFinger
        {
            public int Index { get; set; }
            public byte[] Template { get; set; }
        }

        class FileCard
        {
            public ulong Number { get; set; }
            public Enums.CardType Type { get; set; }
        }

        /// <summary>The users of that device in the terminals file, as the terminal gives them; null when the file has none.</summary>
        static List<UserInfo> Load(int deviceId)
        {
            if (!File.Exists(TerminalsFile))
            {
                return null;
            }
            JsonSerializerOptions options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            options.Converters.Add(new JsonStringEnumConverter());
            Dictionary<string, List<FileUser>> file = JsonSerializer.Deserialize<Dictionary<string, List<FileUser>>>(File.ReadAllText(TerminalsFile), options);
            List<FileUser> listed;
            if (file == null || !file.TryGetValue(deviceId.ToString(), out listed))
            {
                return null;
            }
            List<UserInfo> users = new List<UserInfo>();
            foreach (FileUser f in listed)
            {
                UserInfo u = new UserInfo
                {
                    user = new User
                    {
                        userNumber = f.UserNumber,
                        name = f.Name,
                        adminLevel = f.AdminLevel,
                        password = f.Password,
                        fingerCount = f.Fingers.Count,
                        fingerDuress = f.DuressFingers,
                        startDate = f.StartDate,
                        expireDate = f.ExpireDate
                    },
                    userAuthModes = f.AuthModes.Select(m => new UserAuthMode { trafficType = m }).ToList(),
                    cards = f.Cards.Count == 0 ? null : f.Cards.Select(c => new CardModel { byteNumber = BitConverter.GetBytes(c.Number), type = c.Type }).ToList(),
                    fingers = new List<FingerModel>()
                };
                foreach (FileFinger finger in f.Fingers)
                {
                    if (finger.Template == null || finger.Template.Length != 384)
                    {
                        throw new InvalidDataException("User " + f.UserNumber + ": a finger template is 384 bytes");
                    }
                    byte[] template = new byte[388];
                    Array.Copy(finger.Template, template, 384);
                    BitConverter.GetBytes(finger.Template.Sum(b => (int)b)).CopyTo(template, 384);
                    u.fingers.Add(new FingerModel { Index = finger.Index, bTemplate = template });
                }
                users.Add(u);
            }
            return users;
        }
    }

    public class BiometricEnums
    {
        /// <summary>Bits of User.fingerDuress.</summary>
        public enum EnrollmentDataFlags
        {
            unknown1 = 0x01,
            unknown2 = 0x02,
            FingerDuressIndex0 = 0x04,
            FingerDuressIndex1 = 0x08,
            FingerDuressIndex2 = 0x10
        }
    }
}

namespace ZalneNo.ViewModel
{
    public class ActionResult
    {
        public Enums.ResultCode resultCode;
        public string message = "";

        public ActionResult()
        {
        }

        public ActionResult(Enums.ResultCode code, string text)
        {
            resultCode = code;
            message = text;
        }

        public override string ToString()
        {
            return resultCode + ": " + message;
        }
    }

    public class User
    {
        public long userNumber;
        public string name;
        public Enums.AdminLevel adminLevel;
        public string password;
        public int fingerCount;
        public int fingerDuress;
        public long startDate;
        public long expireDate;
    }

    public class UserAuthMode
    {
        public Enums.TrafficType trafficType;
    }

    public class CardModel
    {
        public byte[] byteNumber;
        public Enums.CardType type;
    }

    public class FingerModel
    {
        public int Index;
        public byte[] bTemplate;
    }

    public class UserInfo
    {
        public User user;
        public List<UserAuthMode> userAuthModes = new List<UserAuthMode>();
        public List<CardModel> cards;
        public List<FingerModel> fingers = new List<FingerModel>();
    }
}
