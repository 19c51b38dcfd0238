/*
 * Runs commands on a fingerprint terminal and on its sensor by opening a connection, doing one job
 * and closing it again, so no connection lasts past the call that opened it. Terminal methods pass
 * a lambda to Run, which gets a handle, gives it to the lambda, closes the handle and turns a
 * nonzero code into Message. Whatever the lambda reads goes into a captured local, which is then
 * copied to the caller's ref parameter. Sensor methods work the same way through Sensor, which
 * opens and closes the SDK socket. The two user-list methods both build on ReadUsers, which loads
 * the sensor's user table into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Common;

namespace Z84SDK
{
    /// <summary>
    /// The Z84 (FP7000) terminal SDK: each call opens the terminal through the terminal library (Common.Z84), runs
    /// one command on the terminal at DevAddress and closes. The SFM_ calls reach the terminal's fingerprint sensor
    /// (in short mode) through SFM_SDK. Every call returns false with Message set when it fails.
    /// </summary>
    public class Z84Class
    {
        /// <summary>Opens the terminal at IP:Port (Protocol 0 UDP, else TCP), runs the command on the handle, closes.</summary>
        bool Run(string IP, int Port, byte Protocol, string Job, ref string Message, Func<int, int> Command)
        {
            int Handle = 0;
            // If the open returns nonzero, Command never runs and no handle is closed; Message
            // then gives only the address, with no code.
            if (Z84.FP_OpenEhternet(IP, Port, ref Handle, 10, Protocol != 0) != 0)
            {
                Message = Job + ": no answer from the terminal at " + IP + ":" + Port;
                return false;
            }
            int Code = Command(Handle);
            // The handle is closed before the code is checked, so a failing command still releases
            // it.
            Z84.FP_CloseEhternet(Handle);
            if (Code != 0)
            {
                // The code is printed as a plain decimal number, for example "SetDeviceDateTime:
                // the terminal returned 5".
                Message = Job + ": the terminal returned " + Code;
                return false;
            }
            // On success Message is left as the caller passed it.
            return true;
        }

        static List<LogRecords> ToLogRecords(List<Z84.LogRecord> Logs, byte DevAddress)
        {
            // DeviceID comes from the caller's DevAddress and not from the record, so every record
            // of one read carries the same address.
            return Logs.Select(x => new LogRecords { UserID = x.UserID, datetime = x.Time, DeviceID = DevAddress, TNA = x.TNA, cardID = x.Card }).ToList();
        }

        public bool ReadNewLogs(string IP, int Port, byte Protocol, byte DevAddress, ref List<LogRecords> Logs, ref string Message)
        {
            List<Z84.LogRecord> Read = new List<Z84.LogRecord>();
            // The lambda fills Read through its ref argument; Logs is replaced only after Run
            // succeeds, so on failure the caller's list is left as it was.
            if (!Run(IP, Port, Protocol, "ReadNewLogs", ref Message, h => Z84.FP_ReadNewLogs(h, DevAddress, ref Read)))
            {
                return false;
            }
            Logs = ToLogRecords(Read, DevAddress);
            return true;
        }

        public bool RecoverAllLogsOfOneDay(string IP, int Port, byte Protocol, byte DevAddress, DateTime Day, ref List<LogRecords> Logs, ref string Message)
        {
            return RecoverOnePersonLogsOfOneDay(IP, Port, Protocol, DevAddress, 0, Day, ref Logs, ref Message);
        }

        /// <summary>The logs of one day of one user (UserID 0: of every user); they replace Logs.</summary>
        public bool RecoverOnePersonLogsOfOneDay(string IP, int Port, byte Protocol, byte DevAddress, int UserID, DateTime Day, ref List<LogRecords> Logs, ref string Message)
        {
            List<Z84.LogRecord> Read = new List<Z84.LogRecord>();
            // A negative UserID wraps in the uint cast: -1 is sent as 4294967295.
            if (!Run(IP, Port, Protocol, "RecoverLogs", ref Message, h => Z84.FP_ReadLogsOfDay(h, DevAddress, Day, (uint)UserID, ref Read)))
            {
                return false;
            }
            Logs = ToLogRecords(Read, DevAddress);
            return true;
        }

        public bool TestConnectionToDevice(string IP, int Port, byte Protocol, byte DevAddress, ref string Message)
        {
            string Version = "";
            // The version string is read and thrown away; success only shows that the terminal
            // answered the version command.
            return Run(IP, Port, Protocol, "TestConnection", ref Message, h => Z84.FP_GetVersion(h, DevAddress, ref Version));
        }

        public bool GetDeviceDateTime(string IP, int Port, byte Protocol, byte DevAddress, ref DateTime DT, ref string Message)
        {
            // A C# lambda cannot capture a ref parameter, so the value goes through the local
            // Read. Read starts as DT and is copied back even when Run fails, so DT keeps its
            // input unless the library wrote to it.
            DateTime Read = DT;
            bool Done = Run(IP, Port, Protocol, "GetDeviceDateTime", ref Message, h => Z84.FP_GetDateTime(h, DevAddress, ref Read));
            DT = Read;
            return Done;
        }

        public bool SetDeviceDateTime(string IP, int Port, byte Protocol, byte DevAddress, DateTime DT, ref string Message)
        {
            return Run(IP, Port, Protocol, "SetDeviceDateTime", ref Message, h => Z84.FP_SetDateTime(h, DevAddress, DT));
        }

        public bool ResetDevice(string IP, int Port, byte Protocol, byte DevAddress, ref string Message)
        {
            return Run(IP, Port, Protocol, "ResetDevice", ref Message, h => Z84.FP_ResetStation(h, DevAddress));
        }

        public bool ActiveShortMode(string IP, int Port, byte Protocol, byte DevAddress, ref string Message)
        {
            return Run(IP, Port, Protocol, "ActiveShortMode", ref Message, h => Z84.FP_EnableShortMode(h, DevAddress));
        }

        public bool DeactiveShortMode(string IP, int Port, byte Protocol, byte DevAddress, ref string Message)
        {
            return Run(IP, Port, Protocol, "DeactiveShortMode", ref Message, h => Z84.FP_DisableShortMode(h, DevAddress));
        }

        public bool GetDeviceVersion(string IP, int Port, byte Protocol, byte DevAddress, ref string Version, ref string Message)
        {
            // Same copy-through-local pattern as GetDeviceDateTime, for the same reason.
            string Read = Version;
            bool Done = Run(IP, Port, Protocol, "GetDeviceVersion", ref Message, h => Z84.FP_GetVersion(h, DevAddress, ref Read));
            Version = Read;
            return Done;
        }

        public bool GetCardLimits(string IP, int Port, byte Protocol, byte DevAddress, ref List<string> From, ref List<string> To, ref string Message)
        {
            // Each list is passed in and copied back through its own local, so both From and To
            // are written back whether or not the call succeeds.
            List<string> ReadFrom = From, ReadTo = To;
            bool Done = Run(IP, Port, Protocol, "GetCardLimits", ref Message, h => Z84.FP_GetCardLimits(h, DevAddress, ref ReadFrom, ref ReadTo));
            From = ReadFrom;
            To = ReadTo;
            return Done;
        }

        public bool GetBlackListUsers(string IP, int Port, byte Protocol, byte DevAddress, ref List<string> Cards, ref string Message)
        {
            List<string> Read = Cards;
            bool Done = Run(IP, Port, Protocol, "GetBlackListUsers", ref Message, h => Z84.FP_GetBlackList(h, DevAddress, ref Read));
            Cards = Read;
            return Done;
        }

        public bool GetDeviceFunctionKeys(string IP, int Port, byte Protocol, byte DevAddress, ref List<int> Keys, ref string Message)
        {
            List<int> Read = Keys;
            bool Done = Run(IP, Port, Protocol, "GetDeviceFunctionKeys", ref Message, h => Z84.FP_GetFunctionKeys(h, DevAddress, ref Read));
            Keys = Read;
            return Done;
        }

        public bool EnableDisableFunctionKeys(string IP, int Port, byte Protocol, byte DevAddress, bool Enable, ref string Message)
        {
            // One bool turns all function keys on or off together.
            return Run(IP, Port, Protocol, "EnableDisableFunctionKeys", ref Message, h => Z84.FP_EnableFunctionKeys(h, DevAddress, Enable));
        }

        public bool SetDeviceFunctionKeys(string IP, int Port, byte Protocol, byte DevAddress, List<int> Keys, ref string Message)
        {
            return Run(IP, Port, Protocol, "SetDeviceFunctionKeys", ref Message, h => Z84.FP_SetFunctionKeys(h, DevAddress, Keys));
        }

        public bool ChangeDeviceAddress(string IP, int Port, byte Protocol, byte DevAddress, byte NewID, ref string Message)
        {
            return Run(IP, Port, Protocol, "ChangeDeviceAddress", ref Message, h => Z84.FP_ChangeAddress(h, DevAddress, NewID));
        }

        public bool GetDeviceWorkPeriod(string IP, int Port, byte Protocol, byte DevAddress, ref List<DateTime> Period, ref string Message)
        {
            List<DateTime> Read = Period;
            bool Done = Run(IP, Port, Protocol, "GetDeviceWorkPeriod", ref Message, h => Z84.FP_GetWorkPeriod(h, DevAddress, ref Read));
            Period = Read;
            return Done;
        }

        public bool SetDeviceWorkPeriod(string IP, int Port, byte Protocol, byte DevAddress, List<DateTime> Period, ref string Message)
        {
            return Run(IP, Port, Protocol, "SetDeviceWorkPeriod", ref Message, h => Z84.FP_SetWorkPeriod(h, DevAddress, Period));
        }

        public bool ChangeDevicePassword(string IP, int Port, byte Protocol, byte DevAddress, string NewPassword, ref string Message)
        {
            return Run(IP, Port, Protocol, "ChangeDevicePassword", ref Message, h => Z84.FP_ChangePassword(h, DevAddress, NewPassword));
        }

        /// <summary>Opens the sensor socket at IP:Port, runs the calls, closes; false with Message on a failing code.</summary>
        bool Sensor(string IP, int Port, string Job, ref string Message, Func<int> Calls)
        {
            // Calls run only if the socket opened, and only then is the socket closed. A failing
            // open code reaches the same message below as a failing call does.
            int Code = SFM_SDK.UF_InitSocket(IP, Port, 0);
            if (Code == 0)
            {
                Code = Calls();
                SFM_SDK.UF_CloseSocket();
            }
            if (Code != 0)
            {
                // The cast to UF_RET_CODE makes the message show the enum name when the code is
                // defined, and the bare number when it is not.
                Message = Job + ": the sensor at " + IP + ":" + Port + " returned " + (SFM_SDK.UF_RET_CODE)Code;
                return false;
            }
            return true;
        }

        public bool SFM_TestConnectionToSensor(string IP, int Port, byte Protocol, ref string Message)
        {
            return Sensor(IP, Port, "SFM_TestConnectionToSensor", ref Message, () =>
            {
                uint Size = 0;
                // The template size is read only to get an answer; Size is dropped, and a zero
                // code is taken to mean the sensor is reachable.
                return SFM_SDK.UF_GetSysParameter(SFM_SDK.UF_SYS_PARAM.UF_SYS_TEMPLATE_SIZE, ref Size);
            });
        }

        /// <summary>Every user of the sensor (records of UF_GetAllUserInfo), keyed by ID.</summary>
        static int ReadUsers(Dictionary<uint, SFM_SDK.UFUserInfo> Users)
        {
            uint Max = 0, NumOfUser = 0, NumOfTemplate = 0;
            // If the maximum cannot be read, its code is returned and no buffer is allocated.
            int Code = SFM_SDK.UF_GetMaxNumOfTemplate(ref Max);
            if (Code != 0)
            {
                return Code;
            }
            int Size = Marshal.SizeOf(typeof(SFM_SDK.UFUserInfo));
            // The buffer holds Max records of Size bytes each; for example, Max 500 with a 20-byte
            // record gives 10000 bytes.
            IntPtr Buffer = Marshal.AllocHGlobal((int)Max * Size);
            try
            {
                Code = SFM_SDK.UF_GetAllUserInfo(Buffer, ref NumOfUser, ref NumOfTemplate);
                // Records are read only when UF_GetAllUserInfo returned 0. Record i starts at
                // Buffer + i * Size, and a repeated userID keeps the last record read.
                for (int i = 0; Code == 0 && i < NumOfUser; i++)
                {
                    SFM_SDK.UFUserInfo Info = Marshal.PtrToStructure<SFM_SDK.UFUserInfo>(Buffer + i * Size);
                    Users[Info.userID] = Info;
                }
                return Code;
            }
            finally
            {
                // The buffer is freed in finally, so an exception from PtrToStructure cannot leak
                // the unmanaged memory.
                Marshal.FreeHGlobal(Buffer);
            }
        }

        /// <summary>Each user's ID, admin flag and finger count (two templates a finger: normal, then duress).</summary>
        public bool SFM_GetBasicUsersList(string IP, int Port, byte Protocol, ref List<SFMuserInfo> Users, ref string Message)
        {
            Dictionary<uint, SFM_SDK.UFUserInfo> Read = new Dictionary<uint, SFM_SDK.UFUserInfo>();
            if (!Sensor(IP, Port, "SFM_GetBasicUsersList", ref Message, () => ReadUsers(Read)))
            {
                return false;
            }
            // Integer division drops an odd template: 5 templates count as 2 fingers.
            Users = Read.Values.Select(x => new SFMuserInfo { UserID = x.userID, AdminLevel = x.adminLevel != 0, NumOfFinger = (byte)(x.numOfTemplate / 2) }).ToList();
            return true;
        }

        /// <summary>Fills each listed user that is on the sensor with its admin flag, finger count and 384-byte templates; drops the others.</summary>
        public bool SFM_GetSomeUsersList(string IP, int Port, byte Protocol, ref List<SFMuserInfo> Users, ref string Message)
        {
            // User is changed in place inside the loop, so the caller's objects get the new values
            // even when the method then returns false.
            List<SFMuserInfo> Wanted = Users;
            List<SFMuserInfo> Found = new List<SFMuserInfo>();
            bool Done = Sensor(IP, Port, "SFM_GetSomeUsersList", ref Message, () =>
            {
                Dictionary<uint, SFM_SDK.UFUserInfo> OnSensor = new Dictionary<uint, SFM_SDK.UFUserInfo>();
                int Code = ReadUsers(OnSensor);
                foreach (SFMuserInfo User in Wanted)
                {
                    // Once Code is nonzero, whether from ReadUsers or an earlier template read,
                    // every user after that point is skipped.
                    if (Code != 0 || !OnSensor.TryGetValue(User.UserID, out SFM_SDK.UFUserInfo Info))
                    {
                        continue;
                    }
                    uint NumOfTemplate = 0;
                    // The buffer is sized for 384 bytes per template: 4 templates need 1536 bytes.
                    byte[] Data = new byte[Info.numOfTemplate * 384];
                    Code = SFM_SDK.UF_ReadTemplate(User.UserID, ref NumOfTemplate, Data);
                    User.AdminLevel = Info.adminLevel != 0;
                    User.NumOfFinger = (byte)(NumOfTemplate / 2);
                    // Template i is bytes i*384 to i*384+383, so 2 templates split into bytes
                    // 0-383 and 384-767.
                    User.TemplateList = Enumerable.Range(0, (int)NumOfTemplate).Select(i => Data.Skip(i * 384).Take(384).ToArray()).ToList();
                    Found.Add(User);
                }
                return Code;
            });
            if (Done)
            {
                // The caller's list is replaced only on success; the new list keeps the order of
                // Wanted and leaves out users not found on the sensor.
                Users = Found;
            }
            return Done;
        }
    }
}
