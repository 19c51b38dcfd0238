// Stand-in for the BioStar 2 device SDK (the native BioStar 2 library behind the static class Suprema.API): an SDK
// context, connections to the in-memory terminals (Suprema2Terminals, by address), and every call that
// Suprema.Biostar2SDKCommonMethods makes, doing the work on the terminal's state. Lists handed out (device IDs, user
// IDs, records, events, images) are native memory released with BS2_ReleaseObject. A context that monitors the
// log gets each event a connected terminal records through its log callback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Suprema
{
    public static class API
    {
        public delegate void OnProgressChanged(uint deviceId, uint progressPercentage);
        public delegate int IsAcceptableUserID(string uid);
        public delegate void OnReadyToScan(uint deviceId, uint sequence);
        /// <summary>A log record that a monitored terminal sent; log points to a BS2Event valid during the call.</summary>
        public delegate void OnLogReceived(uint deviceId, IntPtr log);

        /// <summary>configMask bits of BS2Configs.</summary>
        public const uint CONFIG_MASK_FACTORY = 0x1, CONFIG_MASK_SYSTEM = 0x2, CONFIG_MASK_AUTH = 0x4, CONFIG_MASK_WLAN = 0x10,
            CONFIG_MASK_IP = 0x20, CONFIG_MASK_CARD = 0x40, CONFIG_MASK_FINGERPRINT = 0x80, CONFIG_MASK_FACE = 0x100,
            CONFIG_MASK_DISPLAY = 0x400, CONFIG_MASK_WIEGAND = 0x2000, CONFIG_MASK_WIEGAND_IO = 0x100000, CONFIG_MASK_TNA = 0x200000;

        /// <summary>User-record parts that BS2_GetUserDatas fills (its mask).</summary>
        public const uint USER_MASK_DATA = 0x1, USER_MASK_PHOTO = 0x2, USER_MASK_NAME = 0x4, USER_MASK_PIN = 0x10, USER_MASK_CARD = 0x20,
            USER_MASK_FINGER = 0x40, USER_MASK_FACE = 0x80, USER_MASK_ACCESS_GROUP = 0x100, USER_MASK_SETTING_EX = 0x800, USER_MASK_FACE_EX = 0x1000;

        class Context
        {
            public bool Initialised;
            public readonly HashSet<uint> Known = new HashSet<uint>();
            public readonly HashSet<uint> Connected = new HashSet<uint>();
            public OnLogReceived LogCallback;
            public uint MonitoredDevice;
        }

        static readonly Dictionary<IntPtr, Context> contexts = new Dictionary<IntPtr, Context>();
        static readonly HashSet<IntPtr> objects = new HashSet<IntPtr>();
        static long nextContext = 0x5B2000;

        const int SUCCESS = (int)BS2ErrorCode.BS_SDK_SUCCESS;

        static int Fail(BS2ErrorCode code)
        {
            return (int)code;
        }

        static Context Get(IntPtr context)
        {
            lock (contexts)
            {
                Context c;
                return contexts.TryGetValue(context, out c) && c.Initialised ? c : null;
            }
        }

        /// <summary>The terminal of an open connection (or one in server mode).</summary>
        static int Device(IntPtr context, uint deviceId, out Suprema2Terminal terminal)
        {
            terminal = null;
            Context c = Get(context);
            if (c == null)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_INITIALIZED);
            }
            terminal = Suprema2Terminals.Find(deviceId);
            lock (c)
            {
                if (!c.Connected.Contains(deviceId) && (terminal == null || !terminal.ServerMode))
                {
                    terminal = null;
                    return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_CONNECTED);
                }
            }
            return terminal == null ? Fail(BS2ErrorCode.BS_SDK_ERROR_CANNOT_FIND_DEVICE) : SUCCESS;
        }

        static IntPtr Allocate(int size)
        {
            IntPtr p = Marshal.AllocHGlobal(Math.Max(size, 1));
            Marshal.Copy(new byte[Math.Max(size, 1)], 0, p, Math.Max(size, 1));
            lock (objects)
            {
                objects.Add(p);
            }
            return p;
        }

        static IntPtr AllocateArray<T>(IList<T> items)
        {
            if (items.Count == 0)
            {
                return IntPtr.Zero;
            }
            int size = Marshal.SizeOf(typeof(T));
            IntPtr p = Allocate(size * items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                Marshal.StructureToPtr(items[i], p + i * size, false);
            }
            return p;
        }

        static IntPtr AllocateBytes(IList<byte[]> records, int recordSize)
        {
            if (records.Count == 0)
            {
                return IntPtr.Zero;
            }
            IntPtr p = Allocate(recordSize * records.Count);
            for (int i = 0; i < records.Count; i++)
            {
                Marshal.Copy(records[i], 0, p + i * recordSize, Math.Min(records[i].Length, recordSize));
            }
            return p;
        }

        static List<byte[]> ReadRecords(IntPtr p, int count, int recordSize)
        {
            List<byte[]> records = new List<byte[]>();
            for (int i = 0; p != IntPtr.Zero && i < count; i++)
            {
                byte[] record = new byte[recordSize];
                Marshal.Copy(p + i * recordSize, record, 0, recordSize);
                records.Add(record);
            }
            return records;
        }

        static byte[] Pad(byte[] source, int length)
        {
            byte[] result = new byte[length];
            if (source != null)
            {
                Array.Copy(source, result, Math.Min(source.Length, length));
            }
            return result;
        }

        static string Text(byte[] bytes)
        {
            return bytes == null ? "" : Encoding.ASCII.GetString(bytes).TrimEnd('\0');
        }

        static string UserId(IntPtr uids, int index)
        {
            byte[] id = new byte[BS2Environment.BS2_USER_ID_SIZE];
            Marshal.Copy(uids + index * BS2Environment.BS2_USER_ID_SIZE, id, 0, id.Length);
            return Text(id);
        }

        /// <summary>Hands an event to every context that monitors the terminal over an open connection.</summary>
        internal static void Deliver(Suprema2Terminal terminal, BS2Event e)
        {
            List<Context> monitoring;
            lock (contexts)
            {
                monitoring = contexts.Values.Where(c => c.Initialised && c.LogCallback != null
                    && (c.MonitoredDevice == 0 || c.MonitoredDevice == terminal.Id) && (c.Connected.Contains(terminal.Id) || terminal.ServerMode)).ToList();
            }
            foreach (Context c in monitoring)
            {
                IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2Event)));
                try
                {
                    Marshal.StructureToPtr(e, p, false);
                    c.LogCallback(terminal.Id, p);
                }
                finally
                {
                    Marshal.FreeHGlobal(p);
                }
            }
        }

        #region Context and connections

        /// <summary>
        /// Returns a running counter cast to a pointer, not native memory, so the handle means
        /// something only to this class. The SDK hands back a pointer to a native context.
        /// </summary>
        public static IntPtr BS2_AllocateContext()
        {
            lock (contexts)
            {
                IntPtr handle = (IntPtr)(nextContext++);
                contexts[handle] = new Context();
                return handle;
            }
        }

        /// <summary>Readies the context; the terminals listed in Suprema2Terminals.json beside the program join the network.</summary>
        public static int BS2_Initialize(IntPtr context)
        {
            lock (contexts)
            {
                Context c;
                if (!contexts.TryGetValue(context, out c))
                {
                    return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_INITIALIZED);
                }
                Suprema2Terminals.Load(Path.Combine(AppContext.BaseDirectory, "Suprema2Terminals.json"));
                c.Initialised = true;
                return SUCCESS;
            }
        }

        public static void BS2_ReleaseContext(IntPtr context)
        {
            lock (contexts)
            {
                contexts.Remove(context);
            }
        }

        /// <summary>Sends every event of the device (0: of every connected device) to the callback.</summary>
        public static int BS2_StartMonitoringLog(IntPtr context, uint deviceId, OnLogReceived cbOnLogReceived)
        {
            Context c = Get(context);
            if (c == null)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_INITIALIZED);
            }
            c.MonitoredDevice = deviceId;
            c.LogCallback = cbOnLogReceived;
            return SUCCESS;
        }

        public static int BS2_ReleaseObject(IntPtr obj)
        {
            lock (objects)
            {
                if (obj == IntPtr.Zero || !objects.Remove(obj))
                {
                    return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
                }
            }
            Marshal.FreeHGlobal(obj);
            return SUCCESS;
        }

        /// <summary>
        /// No search goes over the network. Every terminal that Suprema2Terminals lists at the time
        /// of the call becomes known to the context at once.
        /// </summary>
        public static int BS2_SearchDevices(IntPtr context)
        {
            Context c = Get(context);
            if (c == null)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_INITIALIZED);
            }
            lock (c)
            {
                foreach (Suprema2Terminal t in Suprema2Terminals.All())
                {
                    c.Known.Add(t.Id);
                }
            }
            return SUCCESS;
        }

        public static int BS2_GetDevices(IntPtr context, out IntPtr deviceListObj, out uint numDevice)
        {
            deviceListObj = IntPtr.Zero;
            numDevice = 0;
            Context c = Get(context);
            if (c == null)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_INITIALIZED);
            }
            List<uint> ids;
            lock (c)
            {
                ids = c.Known.Where(id => Suprema2Terminals.Find(id) != null).OrderBy(id => id).ToList();
            }
            deviceListObj = Allocate(ids.Count * 4);
            for (int i = 0; i < ids.Count; i++)
            {
                Marshal.WriteInt32(deviceListObj, i * 4, (int)ids[i]);
            }
            numDevice = (uint)ids.Count;
            return SUCCESS;
        }

        /// <summary>
        /// No socket is opened. The ANSI address and the port are looked up among the in-memory
        /// terminals, and an unlisted pair gives BS_SDK_ERROR_CANNOT_CONNECT straight away, without
        /// the SDK's connection timeout.
        /// </summary>
        public static int BS2_ConnectDeviceViaIP(IntPtr context, IntPtr deviceAddress, ushort devicePort, out uint deviceId)
        {
            deviceId = 0;
            Context c = Get(context);
            if (c == null)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_INITIALIZED);
            }
            Suprema2Terminal t = Suprema2Terminals.Find(Marshal.PtrToStringAnsi(deviceAddress), devicePort);
            if (t == null)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_CANNOT_CONNECT);
            }
            lock (c)
            {
                c.Known.Add(t.Id);
                c.Connected.Add(t.Id);
            }
            deviceId = t.Id;
            return SUCCESS;
        }

        public static int BS2_DisconnectDevice(IntPtr context, uint deviceId)
        {
            Context c = Get(context);
            if (c == null)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_INITIALIZED);
            }
            lock (c)
            {
                return c.Connected.Remove(deviceId) ? SUCCESS : Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_CONNECTED);
            }
        }

        static void Drop(uint deviceId)
        {
            lock (contexts)
            {
                foreach (Context c in contexts.Values)
                {
                    c.Connected.Remove(deviceId);
                }
            }
        }

        /// <summary>The info of a device the context knows (found by a search, connected once, or in server mode).</summary>
        public static int BS2_GetDeviceInfo(IntPtr context, uint deviceId, out BS2SimpleDeviceInfo deviceInfo)
        {
            // The user name, user photo, T&A and trigger-action flags are fixed at 1 here for
            // every terminal, where the SDK reports what the device itself supports. The other
            // flags follow the terminal's declared features.
            deviceInfo = new BS2SimpleDeviceInfo();
            Context c = Get(context);
            if (c == null)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_INITIALIZED);
            }
            Suprema2Terminal t = Suprema2Terminals.Find(deviceId);
            lock (c)
            {
                if (t == null || (!c.Known.Contains(deviceId) && !t.ServerMode))
                {
                    return Fail(BS2ErrorCode.BS_SDK_ERROR_CANNOT_FIND_DEVICE);
                }
            }
            deviceInfo.id = t.Id;
            deviceInfo.type = t.Type;
            deviceInfo.connectionMode = t.Configs.ipConfig.connectionMode;
            deviceInfo.ipv4Address = BitConverter.ToUInt32(IPAddress.Parse(t.Ip).GetAddressBytes(), 0);
            deviceInfo.port = t.Port;
            deviceInfo.maxNumOfUser = t.MaxUsers;
            deviceInfo.userNameSupported = 1;
            deviceInfo.userPhotoSupported = 1;
            deviceInfo.pinSupported = (byte)(t.Pin ? 1 : 0);
            deviceInfo.cardSupported = (byte)(t.Card ? 1 : 0);
            deviceInfo.fingerSupported = (byte)(t.Finger ? 1 : 0);
            deviceInfo.faceSupported = (byte)(t.Face || t.FaceEx ? 1 : 0);
            deviceInfo.wlanSupported = (byte)(t.Wlan ? 1 : 0);
            deviceInfo.tnaSupported = 1;
            deviceInfo.triggerActionSupported = 1;
            deviceInfo.wiegandSupported = (byte)(t.Wiegand ? 1 : 0);
            return SUCCESS;
        }

        #endregion

        #region Configuration

        static uint Supported(Suprema2Terminal t)
        {
            uint mask = CONFIG_MASK_FACTORY | CONFIG_MASK_SYSTEM | CONFIG_MASK_AUTH | CONFIG_MASK_IP | CONFIG_MASK_DISPLAY | CONFIG_MASK_TNA;
            mask |= t.Card ? CONFIG_MASK_CARD : 0;
            mask |= t.Finger ? CONFIG_MASK_FINGERPRINT : 0;
            mask |= t.Face || t.FaceEx ? CONFIG_MASK_FACE : 0;
            mask |= t.Wlan ? CONFIG_MASK_WLAN : 0;
            mask |= t.Wiegand ? CONFIG_MASK_WIEGAND | CONFIG_MASK_WIEGAND_IO : 0;
            return mask;
        }

        public static int BS2_GetSupportedConfigMask(IntPtr context, uint deviceId, out uint configMask)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            configMask = r == SUCCESS ? Supported(t) : 0;
            return r;
        }

        /// <summary>Fills the sections configMask selects (those the device has); the others come back zero.</summary>
        public static int BS2_GetConfig(IntPtr context, uint deviceId, ref BS2Configs configs)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            uint mask = configs.configMask & Supported(t);
            BS2Configs result = Util.AllocateStructure<BS2Configs>();
            result.configMask = configs.configMask;
            lock (t)
            {
                BS2Configs c = Util.Copy(t.Configs);
                if ((mask & CONFIG_MASK_FACTORY) != 0) result.factoryConfig = c.factoryConfig;
                if ((mask & CONFIG_MASK_SYSTEM) != 0) result.systemConfig = c.systemConfig;
                if ((mask & CONFIG_MASK_AUTH) != 0) result.authConfig = c.authConfig;
                if ((mask & CONFIG_MASK_DISPLAY) != 0) result.displayConfig = c.displayConfig;
                if ((mask & CONFIG_MASK_IP) != 0) result.ipConfig = c.ipConfig;
                if ((mask & CONFIG_MASK_TNA) != 0) result.tnaConfig = c.tnaConfig;
                if ((mask & CONFIG_MASK_CARD) != 0) result.cardConfig = c.cardConfig;
                if ((mask & CONFIG_MASK_FINGERPRINT) != 0) result.fingerprintConfig = c.fingerprintConfig;
                if ((mask & (CONFIG_MASK_WIEGAND | CONFIG_MASK_WIEGAND_IO)) != 0) result.wiegandConfig = c.wiegandConfig;
                if ((mask & CONFIG_MASK_WLAN) != 0) result.wlanConfig = c.wlanConfig;
            }
            configs = result;
            return SUCCESS;
        }

        /// <summary>Writes the sections configMask selects that the device has; a record of the wrong shape fails.</summary>
        public static int BS2_SetConfig(IntPtr context, uint deviceId, ref BS2Configs configs)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            uint mask = configs.configMask & Supported(t);
            BS2Configs c;
            try
            {
                c = Util.Copy(configs);
            }
            catch (ArgumentException)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
            }
            lock (t)
            {
                if ((mask & CONFIG_MASK_SYSTEM) != 0) t.Configs.systemConfig = c.systemConfig;
                if ((mask & CONFIG_MASK_AUTH) != 0) t.Configs.authConfig = c.authConfig;
                if ((mask & CONFIG_MASK_DISPLAY) != 0) t.Configs.displayConfig = c.displayConfig;
                if ((mask & CONFIG_MASK_IP) != 0) t.Configs.ipConfig = c.ipConfig;
                if ((mask & CONFIG_MASK_TNA) != 0) t.Configs.tnaConfig = c.tnaConfig;
                if ((mask & CONFIG_MASK_CARD) != 0) t.Configs.cardConfig = c.cardConfig;
                if ((mask & CONFIG_MASK_FINGERPRINT) != 0) t.Configs.fingerprintConfig = c.fingerprintConfig;
                if ((mask & (CONFIG_MASK_WIEGAND | CONFIG_MASK_WIEGAND_IO)) != 0) t.Configs.wiegandConfig = c.wiegandConfig;
                if ((mask & CONFIG_MASK_WLAN) != 0) t.Configs.wlanConfig = c.wlanConfig;
            }
            return SUCCESS;
        }

        public static int BS2_GetFactoryConfig(IntPtr context, uint deviceId, out BS2FactoryConfig config)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            config = r == SUCCESS ? Util.Copy(t.Configs.factoryConfig) : Util.AllocateStructure<BS2FactoryConfig>();
            return r;
        }

        public static int BS2_GetIPConfig(IntPtr context, uint deviceId, out BS2IpConfig config)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            config = r == SUCCESS ? Util.Copy(t.Configs.ipConfig) : Util.AllocateStructure<BS2IpConfig>();
            return r;
        }

        static int GetSection<T>(IntPtr context, uint deviceId, Func<Suprema2Terminal, bool> has, Func<Suprema2Terminal, T> read, out T config) where T : struct
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r == SUCCESS && !has(t))
            {
                r = Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_SUPPORTED);
            }
            config = r == SUCCESS ? Util.Copy(read(t)) : Util.AllocateStructure<T>();
            return r;
        }

        static int SetSection<T>(IntPtr context, uint deviceId, Func<Suprema2Terminal, bool> has, T config, Action<Suprema2Terminal, T> write) where T : struct
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r == SUCCESS && !has(t))
            {
                r = Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_SUPPORTED);
            }
            if (r != SUCCESS)
            {
                return r;
            }
            try
            {
                config = Util.Copy(config);
            }
            catch (ArgumentException)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
            }
            lock (t)
            {
                write(t, config);
            }
            return SUCCESS;
        }

        static bool Any(Suprema2Terminal t) { return true; }
        static bool HasFace(Suprema2Terminal t) { return t.Face || t.FaceEx; }
        static bool HasFaceEx(Suprema2Terminal t) { return t.FaceEx; }
        static bool HasFinger(Suprema2Terminal t) { return t.Finger; }

        public static int BS2_GetSystemConfig(IntPtr context, uint deviceId, out BS2SystemConfig config)
        {
            return GetSection(context, deviceId, Any, t => t.Configs.systemConfig, out config);
        }

        public static int BS2_SetSystemConfig(IntPtr context, uint deviceId, ref BS2SystemConfig config)
        {
            return SetSection(context, deviceId, Any, config, (t, c) => t.Configs.systemConfig = c);
        }

        public static int BS2_GetDisplayConfig(IntPtr context, uint deviceId, out BS2DisplayConfig config)
        {
            return GetSection(context, deviceId, Any, t => t.Configs.displayConfig, out config);
        }

        public static int BS2_SetDisplayConfig(IntPtr context, uint deviceId, ref BS2DisplayConfig config)
        {
            return SetSection(context, deviceId, Any, config, (t, c) => t.Configs.displayConfig = c);
        }

        public static int BS2_GetAuthConfig(IntPtr context, uint deviceId, out BS2AuthConfig config)
        {
            return GetSection(context, deviceId, Any, t => t.Configs.authConfig, out config);
        }

        public static int BS2_SetAuthConfig(IntPtr context, uint deviceId, ref BS2AuthConfig config)
        {
            return SetSection(context, deviceId, Any, config, (t, c) => t.Configs.authConfig = c);
        }

        public static int BS2_GetFingerprintConfig(IntPtr context, uint deviceId, out BS2FingerprintConfig config)
        {
            return GetSection(context, deviceId, HasFinger, t => t.Configs.fingerprintConfig, out config);
        }

        public static int BS2_SetFingerprintConfig(IntPtr context, uint deviceId, ref BS2FingerprintConfig config)
        {
            return SetSection(context, deviceId, HasFinger, config, (t, c) => t.Configs.fingerprintConfig = c);
        }

        public static int BS2_GetFaceConfig(IntPtr context, uint deviceId, out BS2FaceConfig config)
        {
            return GetSection(context, deviceId, HasFace, t => t.FaceConfig, out config);
        }

        public static int BS2_SetFaceConfig(IntPtr context, uint deviceId, ref BS2FaceConfig config)
        {
            return SetSection(context, deviceId, HasFace, config, (t, c) => t.FaceConfig = c);
        }

        public static int BS2_GetFaceConfigExt(IntPtr context, uint deviceId, out BS2FaceConfigExt config)
        {
            return GetSection(context, deviceId, HasFaceEx, t => t.FaceConfigExt, out config);
        }

        public static int BS2_SetFaceConfigExt(IntPtr context, uint deviceId, ref BS2FaceConfigExt config)
        {
            return SetSection(context, deviceId, HasFaceEx, config, (t, c) => t.FaceConfigExt = c);
        }

        public static int BS2_GetAuthConfigExt(IntPtr context, uint deviceId, out BS2AuthConfigExt config)
        {
            return GetSection(context, deviceId, HasFaceEx, t => t.AuthConfigExt, out config);
        }

        public static int BS2_SetAuthConfigExt(IntPtr context, uint deviceId, ref BS2AuthConfigExt config)
        {
            return SetSection(context, deviceId, HasFaceEx, config, (t, c) => t.AuthConfigExt = c);
        }

        public static int BS2_GetThermalCameraConfig(IntPtr context, uint deviceId, out BS2ThermalCameraConfig config)
        {
            return GetSection(context, deviceId, HasFaceEx, t => t.ThermalConfig, out config);
        }

        public static int BS2_SetThermalCameraConfig(IntPtr context, uint deviceId, ref BS2ThermalCameraConfig config)
        {
            return SetSection(context, deviceId, HasFaceEx, config, (t, c) => t.ThermalConfig = c);
        }

        #endregion

        #region Time, resources, firmware, device operations

        public static int BS2_GetDeviceTime(IntPtr context, uint deviceId, out uint gmtTime)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            gmtTime = r == SUCCESS ? t.Now : 0;
            return r;
        }

        public static int BS2_SetDeviceTime(IntPtr context, uint deviceId, uint gmtTime)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r == SUCCESS)
            {
                t.SetClock(gmtTime);
            }
            return r;
        }

        /// <summary>Puts a resource on the screen: type 0 the background image, type 1 the notice text.</summary>
        public static int BS2_UpdateResource(IntPtr context, uint deviceId, ref BS2ResourceElement resourceObj, byte noBlocking, OnProgressChanged cbProgressChanged)
        {
            // noBlocking is ignored and the work is done before the call returns. Only the first
            // resData element is used, and the progress callback gets a single call at 100
            // percent, where the SDK reports progress as the upload goes on.
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            if (resourceObj.numResData < 1 || resourceObj.resData == null || resourceObj.resData[0].data == IntPtr.Zero || resourceObj.type > 1)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
            }
            byte[] data = new byte[resourceObj.resData[0].dataLen];
            Marshal.Copy(resourceObj.resData[0].data, data, 0, data.Length);
            if (resourceObj.type == 0)
            {
                t.BackgroundImage = data;
            }
            else
            {
                t.Notice = Encoding.UTF8.GetString(data);
            }
            if (cbProgressChanged != null)
            {
                cbProgressChanged(deviceId, 100);
            }
            return SUCCESS;
        }

        /// <summary>
        /// keepVerifyingSignal is ignored and the bytes are stored as they are, with no check of
        /// their content. Progress is reported once at 100 percent, where the SDK reports it during
        /// the transfer.
        /// </summary>
        public static int BS2_UpgradeFirmware(IntPtr context, uint deviceId, IntPtr firmwareData, uint firmwareDataSize, byte keepVerifyingSignal, OnProgressChanged cbProgressChanged)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            if (firmwareData == IntPtr.Zero || firmwareDataSize == 0)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
            }
            byte[] data = new byte[firmwareDataSize];
            Marshal.Copy(firmwareData, data, 0, data.Length);
            t.Firmware = data;
            if (cbProgressChanged != null)
            {
                cbProgressChanged(deviceId, 100);
            }
            return SUCCESS;
        }

        public static int BS2_FactoryReset(IntPtr context, uint deviceId)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r == SUCCESS)
            {
                lock (t)
                {
                    t.Reset(true);
                    t.Reboots++;
                }
                Drop(deviceId);
            }
            return r;
        }

        public static int BS2_ResetConfig(IntPtr context, uint deviceId, bool includingDB)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r == SUCCESS)
            {
                lock (t)
                {
                    t.Reset(includingDB);
                }
            }
            return r;
        }

        public static int BS2_RebootDevice(IntPtr context, uint deviceId)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r == SUCCESS)
            {
                t.Reboots++;
                Drop(deviceId);
            }
            return r;
        }

        #endregion

        #region Access control

        static int GetAll<T>(IntPtr context, uint deviceId, Func<Suprema2Terminal, IEnumerable<T>> read, out IntPtr objs, out uint count) where T : struct
        {
            objs = IntPtr.Zero;
            count = 0;
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            List<T> items;
            lock (t)
            {
                items = read(t).ToList();
            }
            objs = AllocateArray(items);
            count = (uint)items.Count;
            return SUCCESS;
        }

        static int RemoveAll(IntPtr context, uint deviceId, Action<Suprema2Terminal> clear)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r == SUCCESS)
            {
                lock (t)
                {
                    clear(t);
                }
            }
            return r;
        }

        static List<T> ReadArray<T>(IntPtr objs, uint count) where T : struct
        {
            List<T> items = new List<T>();
            int size = Marshal.SizeOf(typeof(T));
            for (int i = 0; objs != IntPtr.Zero && i < count; i++)
            {
                items.Add(Marshal.PtrToStructure<T>(objs + i * size));
            }
            return items;
        }

        public static int BS2_GetAllAccessGroup(IntPtr context, uint deviceId, out IntPtr accessGroupObjs, out uint numAccessGroup)
        {
            return GetAll(context, deviceId, t => t.Groups.Values, out accessGroupObjs, out numAccessGroup);
        }

        public static int BS2_GetAllAccessLevel(IntPtr context, uint deviceId, out IntPtr accessLevelObjs, out uint numAccessLevel)
        {
            return GetAll(context, deviceId, t => t.Levels.Values, out accessLevelObjs, out numAccessLevel);
        }

        public static int BS2_GetAllDoor(IntPtr context, uint deviceId, out IntPtr doorObjs, out uint numDoor)
        {
            return GetAll(context, deviceId, t => t.Doors.Values, out doorObjs, out numDoor);
        }

        public static int BS2_RemoveAllAccessGroup(IntPtr context, uint deviceId)
        {
            return RemoveAll(context, deviceId, t => t.Groups.Clear());
        }

        public static int BS2_RemoveAllAccessLevel(IntPtr context, uint deviceId)
        {
            return RemoveAll(context, deviceId, t => t.Levels.Clear());
        }

        public static int BS2_RemoveAllDoor(IntPtr context, uint deviceId)
        {
            return RemoveAll(context, deviceId, t => t.Doors.Clear());
        }

        public static int BS2_RemoveAllAccessSchedule(IntPtr context, uint deviceId)
        {
            return RemoveAll(context, deviceId, t => t.Schedules.Clear());
        }

        /// <summary>Writes groups; each level a group names must be on the device.</summary>
        public static int BS2_SetAccessGroup(IntPtr context, uint deviceId, IntPtr accessGroups, uint accessGroupCount)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            lock (t)
            {
                foreach (BS2AccessGroup g in ReadArray<BS2AccessGroup>(accessGroups, accessGroupCount))
                {
                    if (g.id == 0 || g.levelUnion.accessLevels.Take(g.numOflevelUnion.numAccessLevels).Any(l => !t.Levels.ContainsKey(l)))
                    {
                        return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
                    }
                    t.Groups[g.id] = g;
                }
            }
            return SUCCESS;
        }

        /// <summary>Writes levels; each door and schedule a level names must be on the device.</summary>
        public static int BS2_SetAccessLevel(IntPtr context, uint deviceId, IntPtr accessLevels, uint accessLevelCount)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            lock (t)
            {
                foreach (BS2AccessLevel l in ReadArray<BS2AccessLevel>(accessLevels, accessLevelCount))
                {
                    if (l.id == 0 || l.doorSchedules.Take(l.numDoorSchedules).Any(d => !t.Doors.ContainsKey(d.doorID) || !t.Schedules.ContainsKey(d.scheduleID)))
                    {
                        return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
                    }
                    t.Levels[l.id] = l;
                }
            }
            return SUCCESS;
        }

        public static int BS2_SetDoor(IntPtr context, uint deviceId, IntPtr doors, uint doorCount)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            lock (t)
            {
                foreach (BS2Door d in ReadArray<BS2Door>(doors, doorCount))
                {
                    if (d.doorID == 0)
                    {
                        return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
                    }
                    t.Doors[d.doorID] = d;
                }
            }
            return SUCCESS;
        }

        static CSP_BS2DaySchedule[] CopyDays(CSP_BS2DaySchedule[] days, int count)
        {
            CSP_BS2DaySchedule[] copy = new CSP_BS2DaySchedule[count];
            for (int i = 0; i < count; i++)
            {
                copy[i].numPeriods = days != null && i < days.Length ? days[i].numPeriods : (byte)0;
                copy[i].periods = new CSP_BS2TimePeriod[5];
                if (days != null && i < days.Length && days[i].periods != null)
                {
                    Array.Copy(days[i].periods, copy[i].periods, Math.Min(5, days[i].periods.Length));
                }
            }
            return copy;
        }

        static CSP_BS2Schedule CopySchedule(CSP_BS2Schedule s)
        {
            CSP_BS2Schedule copy = s;
            copy.name = Pad(s.name, 48);
            copy.scheduleUnion.daily.schedule = CopyDays(s.scheduleUnion.daily.schedule, Math.Max((int)s.scheduleUnion.daily.numDays, 1));
            copy.scheduleUnion.weekly.schedule = CopyDays(s.scheduleUnion.weekly.schedule, 7);
            return copy;
        }

        public static BS2ErrorCode CSP_BS2_GetAllAccessSchedule(IntPtr context, uint deviceId, out CSP_BS2Schedule[] schedules, out uint numSchedule)
        {
            schedules = new CSP_BS2Schedule[0];
            numSchedule = 0;
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return (BS2ErrorCode)r;
            }
            lock (t)
            {
                schedules = t.Schedules.Values.Select(CopySchedule).ToArray();
            }
            numSchedule = (uint)schedules.Length;
            return BS2ErrorCode.BS_SDK_SUCCESS;
        }

        /// <summary>Writes schedules: a daily one needs its numDays days, each day at most 5 periods, each empty (00:00-00:00) or ending after it starts.</summary>
        public static BS2ErrorCode CSP_BS2_SetAccessSchedule(IntPtr context, uint deviceId, CSP_BS2Schedule[] schedules, uint numSchedule)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return (BS2ErrorCode)r;
            }
            if (schedules == null || numSchedule > schedules.Length)
            {
                return BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM;
            }
            lock (t)
            {
                for (int i = 0; i < numSchedule; i++)
                {
                    CSP_BS2Schedule s = schedules[i];
                    CSP_BS2DaySchedule[] days = s.isDaily == 1 ? s.scheduleUnion.daily.schedule : s.scheduleUnion.weekly.schedule;
                    int numDays = s.isDaily == 1 ? s.scheduleUnion.daily.numDays : 7;
                    if (s.id == 0 || days == null || days.Length < numDays || days.Take(numDays).Any(d => d.numPeriods > 5
                        || (d.numPeriods > 0 && (d.periods == null || d.periods.Take(d.numPeriods).Any(p => (p.startTime.minutes != 0 || p.endTime.minutes != 0)
                        && (p.endTime.minutes <= p.startTime.minutes || p.endTime.minutes > 1440))))))
                    {
                        return BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM;
                    }
                    t.Schedules[s.id] = CopySchedule(s);
                }
            }
            return BS2ErrorCode.BS_SDK_SUCCESS;
        }

        #endregion

        #region Users

        /// <summary>The 32-byte hash of a PIN (plain text in ANSI).</summary>
        public static int BS2_MakePinCode(IntPtr context, IntPtr plainText, IntPtr cipherText)
        {
            if (Get(context) == null)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_INITIALIZED);
            }
            string pin = Marshal.PtrToStringAnsi(plainText);
            if (string.IsNullOrEmpty(pin) || pin.Length > 16)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
            }
            Marshal.Copy(SHA256.HashData(Encoding.ASCII.GetBytes(pin)), 0, cipherText, BS2Environment.BS2_PIN_HASH_SIZE);
            return SUCCESS;
        }

        static int Store(Suprema2Terminal t, BS2User user, BS2UserSetting setting, BS2UserSettingEx settingEx, byte[] name, byte[] pin, byte[] photo,
            uint[] accessGroups, IntPtr cards, IntPtr fingers, IntPtr faces, IntPtr facesEx, byte overwrite)
        {
            string uid = Text(user.userID);
            if (uid == "" || (uid.Length > 0 && !uid.All(char.IsDigit)))
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
            }
            Suprema2StoredUser u = new Suprema2StoredUser();
            u.Cards = ReadRecords(cards, user.numCards, Marshal.SizeOf(typeof(BS2CSNCard)));
            u.Fingers = ReadRecords(fingers, user.numFingers, Marshal.SizeOf(typeof(BS2Fingerprint)));
            u.Faces = ReadRecords(faces, facesEx == IntPtr.Zero ? user.numFaces : 0, Marshal.SizeOf(typeof(BS2Face)));
            u.FacesEx = ReadRecords(facesEx, user.numFaces, Marshal.SizeOf(typeof(BS2FaceExWarped)));
            lock (t)
            {
                Suprema2StoredUser old;
                bool exists = t.Users.TryGetValue(uid, out old);
                if (exists && overwrite == 0)
                {
                    return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
                }
                if (!exists && t.Users.Count >= t.MaxUsers)
                {
                    return Fail(BS2ErrorCode.BS_SDK_ERROR_USER_FULL);
                }
                if (!t.Finger)
                {
                    u.Fingers.Clear();
                }
                if (t.Users.Where(p => p.Key != uid).Sum(p => p.Value.Fingers.Count) + u.Fingers.Count > t.MaxFingers)
                {
                    return Fail(BS2ErrorCode.BS_SDK_ERROR_FINGERPRINT_FULL);
                }
                foreach (byte[] card in u.Cards)
                {
                    if (t.Users.Any(p => p.Key != uid && p.Value.Cards.Any(c => c.AsSpan(2).SequenceEqual(card.AsSpan(2)))))
                    {
                        return Fail(BS2ErrorCode.BS_SDK_ERROR_DUPLICATE_CARD);
                    }
                }
                u.User = user;
                u.User.userID = Pad(user.userID, 32);
                u.User.numCards = (byte)u.Cards.Count;
                u.User.numFingers = (byte)u.Fingers.Count;
                u.User.numFaces = (byte)(u.Faces.Count + u.FacesEx.Count);
                u.Setting = setting;
                u.SettingEx = settingEx;
                u.Name = Pad(name, BS2Environment.BS2_USER_NAME_LEN);
                u.Pin = Pad(pin, BS2Environment.BS2_PIN_HASH_SIZE);
                u.Photo = photo ?? new byte[0];
                u.AccessGroups = accessGroups == null ? new uint[16] : accessGroups.Concat(new uint[16]).Take(16).ToArray();
                t.Users[uid] = u;
            }
            t.RecordEvent(Suprema2Terminal.EVENT_USER_ENROLL, uid);
            return SUCCESS;
        }

        /// <summary>Enrols users (overwriting those of the same ID when overwrite is 1), with the cards, fingers and faces behind each blob's pointers.</summary>
        public static int BS2_EnrolUser(IntPtr context, uint deviceId, BS2UserBlob[] userBlob, uint userCount, byte overwrite)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            if (userBlob == null || userCount > userBlob.Length)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
            }
            for (int i = 0; i < userCount; i++)
            {
                BS2UserBlob b = userBlob[i];
                byte[] photo = b.photo.data == null ? null : b.photo.data.Take((int)Math.Min(b.photo.size, (uint)b.photo.data.Length)).ToArray();
                r = Store(t, b.user, b.setting, new BS2UserSettingEx(), b.name, b.pin, photo, b.accessGroupId, b.cardObjs, b.fingerObjs, b.faceObjs, IntPtr.Zero, overwrite);
                if (r != SUCCESS)
                {
                    return r;
                }
            }
            return SUCCESS;
        }

        /// <summary>Enrols users of a visual-face terminal: their faces are BS2FaceExWarped records behind faceExObjs.</summary>
        public static int BS2_EnrollUserFaceEx(IntPtr context, uint deviceId, BS2UserFaceExBlob[] userBlob, uint userCount, byte overwrite)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            if (!t.FaceEx)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_SUPPORTED);
            }
            if (userBlob == null || userCount > userBlob.Length)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
            }
            for (int i = 0; i < userCount; i++)
            {
                BS2UserFaceExBlob b = userBlob[i];
                byte[] photo = null;
                if (b.user_photo_obj != IntPtr.Zero)
                {
                    BS2UserPhoto p = Marshal.PtrToStructure<BS2UserPhoto>(b.user_photo_obj);
                    photo = p.data.Take((int)Math.Min(p.size, (uint)p.data.Length)).ToArray();
                }
                r = Store(t, b.user, b.setting, b.settingEx, b.name, b.pin, photo, b.accessGroupId, b.cardObjs, b.fingerObjs, IntPtr.Zero,
                    b.faceExObjs != IntPtr.Zero ? b.faceExObjs : IntPtr.Zero, overwrite);
                if (r != SUCCESS)
                {
                    return r;
                }
            }
            return SUCCESS;
        }

        /// <summary>The IDs of the users (32 bytes each, ASCII padded with NULs); no list when there is none.</summary>
        public static int BS2_GetUserList(IntPtr context, uint deviceId, out IntPtr outUidObjs, out uint outNumUids, IsAcceptableUserID cbIsAcceptableUserID)
        {
            outUidObjs = IntPtr.Zero;
            outNumUids = 0;
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            List<byte[]> ids;
            lock (t)
            {
                ids = t.Users.Keys.Where(k => cbIsAcceptableUserID == null || cbIsAcceptableUserID(k) != 0)
                    .Select(k => Pad(Encoding.ASCII.GetBytes(k), BS2Environment.BS2_USER_ID_SIZE)).ToList();
            }
            outUidObjs = AllocateBytes(ids, BS2Environment.BS2_USER_ID_SIZE);
            outNumUids = (uint)ids.Count;
            return SUCCESS;
        }

        static Suprema2StoredUser[] Find(Suprema2Terminal t, IntPtr uids, uint count)
        {
            Suprema2StoredUser[] users = new Suprema2StoredUser[count];
            lock (t)
            {
                for (int i = 0; i < count; i++)
                {
                    if (!t.Users.TryGetValue(UserId(uids, i), out users[i]))
                    {
                        return null;
                    }
                }
            }
            return users;
        }

        /// <summary>Fills the blobs with the users named (the parts the mask selects); card, finger and face records come as SDK objects.</summary>
        public static int BS2_GetUserDatas(IntPtr context, uint deviceId, IntPtr uids, uint uidCount, BS2UserBlob[] userBlob, uint userMask)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            if (uids == IntPtr.Zero || userBlob == null || uidCount > userBlob.Length)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
            }
            Suprema2StoredUser[] users = Find(t, uids, uidCount);
            if (users == null)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_FOUND);
            }
            for (int i = 0; i < uidCount; i++)
            {
                Suprema2StoredUser u = users[i];
                BS2UserBlob b = Util.AllocateStructure<BS2UserBlob>();
                b.user = Util.Copy(u.User);
                b.setting = (userMask & USER_MASK_DATA) != 0 ? u.Setting : b.setting;
                if ((userMask & USER_MASK_NAME) != 0) b.name = Pad(u.Name, 192);
                if ((userMask & USER_MASK_PHOTO) != 0)
                {
                    b.photo.size = (uint)u.Photo.Length;
                    b.photo.data = Pad(u.Photo, BS2Environment.BS2_USER_PHOTO_SIZE);
                }
                if ((userMask & USER_MASK_PIN) != 0) b.pin = Pad(u.Pin, 32);
                if ((userMask & USER_MASK_CARD) != 0) b.cardObjs = AllocateBytes(u.Cards, Marshal.SizeOf(typeof(BS2CSNCard)));
                if ((userMask & USER_MASK_FINGER) != 0) b.fingerObjs = AllocateBytes(u.Fingers, Marshal.SizeOf(typeof(BS2Fingerprint)));
                if ((userMask & USER_MASK_FACE) != 0) b.faceObjs = AllocateBytes(u.Faces, Marshal.SizeOf(typeof(BS2Face)));
                if ((userMask & USER_MASK_ACCESS_GROUP) != 0) b.accessGroupId = (uint[])u.AccessGroups.Clone();
                userBlob[i] = b;
            }
            return SUCCESS;
        }

        public static int BS2_GetUserDatasFaceEx(IntPtr context, uint deviceId, IntPtr uids, uint uidCount, BS2UserFaceExBlob[] userBlob, uint userMask)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            if (uids == IntPtr.Zero || userBlob == null || uidCount > userBlob.Length)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
            }
            Suprema2StoredUser[] users = Find(t, uids, uidCount);
            if (users == null)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_FOUND);
            }
            for (int i = 0; i < uidCount; i++)
            {
                Suprema2StoredUser u = users[i];
                BS2UserFaceExBlob b = Util.AllocateStructure<BS2UserFaceExBlob>();
                b.user = Util.Copy(u.User);
                b.setting = (userMask & USER_MASK_DATA) != 0 ? u.Setting : b.setting;
                b.settingEx = (userMask & USER_MASK_SETTING_EX) != 0 ? u.SettingEx : b.settingEx;
                if ((userMask & USER_MASK_NAME) != 0) b.name = Pad(u.Name, 192);
                if ((userMask & USER_MASK_PHOTO) != 0 && u.Photo.Length > 0)
                {
                    BS2UserPhoto photo = Util.AllocateStructure<BS2UserPhoto>();
                    photo.size = (uint)u.Photo.Length;
                    photo.data = Pad(u.Photo, BS2Environment.BS2_USER_PHOTO_SIZE);
                    b.user_photo_obj = AllocateArray(new[] { photo });
                }
                if ((userMask & USER_MASK_PIN) != 0) b.pin = Pad(u.Pin, 32);
                if ((userMask & USER_MASK_CARD) != 0) b.cardObjs = AllocateBytes(u.Cards, Marshal.SizeOf(typeof(BS2CSNCard)));
                if ((userMask & USER_MASK_FINGER) != 0) b.fingerObjs = AllocateBytes(u.Fingers, Marshal.SizeOf(typeof(BS2Fingerprint)));
                if ((userMask & USER_MASK_FACE_EX) != 0) b.faceExObjs = AllocateBytes(u.FacesEx, Marshal.SizeOf(typeof(BS2FaceExWarped)));
                if ((userMask & USER_MASK_ACCESS_GROUP) != 0) b.accessGroupId = (uint[])u.AccessGroups.Clone();
                userBlob[i] = b;
            }
            return SUCCESS;
        }

        /// <summary>Removes the users named (32 bytes an ID); a user the device lacks fails.</summary>
        public static int BS2_RemoveUser(IntPtr context, uint deviceId, IntPtr uids, uint uidCount)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            for (int i = 0; i < uidCount; i++)
            {
                string uid = UserId(uids, i);
                bool removed;
                lock (t)
                {
                    removed = t.Users.Remove(uid);
                }
                if (!removed)
                {
                    return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_FOUND);
                }
                t.RecordEvent(Suprema2Terminal.EVENT_USER_DELETE, uid);
            }
            return SUCCESS;
        }

        public static int BS2_RemoveAllUser(IntPtr context, uint deviceId)
        {
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r == SUCCESS)
            {
                lock (t)
                {
                    t.Users.Clear();
                }
                t.RecordEvent(Suprema2Terminal.EVENT_USER_DELETE_ALL);
            }
            return r;
        }

        #endregion

        #region Logs

        static List<BS2Event> Filter(IEnumerable<BS2Event> events, IntPtr uid, ushort eventCode, uint start, uint end, byte tnaKey)
        {
            string user = uid == IntPtr.Zero ? null : UserId(uid, 0);
            return events.Where(e => (user == null || Text(e.userID) == user) && (eventCode == 0 || e.code == eventCode)
                && (start == 0 || e.dateTime >= start) && (end == 0 || e.dateTime <= end) && (tnaKey == 0 || e.param == tnaKey)).ToList();
        }

        /// <summary>The events of a user (uid zero: of all), of a code (0: all), between two times in the terminal's UTC seconds (0: open), of a T&amp;A key (0: all).</summary>
        public static int BS2_GetFilteredLog(IntPtr context, uint deviceId, IntPtr uid, ushort eventCode, uint start, uint end, byte tnaKey, out IntPtr logObjs, out uint numLog)
        {
            logObjs = IntPtr.Zero;
            numLog = 0;
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            List<BS2Event> events;
            lock (t)
            {
                events = Filter(t.Logs, uid, eventCode, start, end, tnaKey);
            }
            logObjs = AllocateArray(events);
            numLog = (uint)events.Count;
            return SUCCESS;
        }

        /// <summary>The events of a USB log export folder (events.csv: id,dateTime,deviceID,userID,code,param a line).</summary>
        public static int BS2_GetFilteredLogFromDir(IntPtr context, IntPtr szDir, IntPtr uid, ushort eventCode, uint start, uint end, byte tnaKey, out IntPtr logObjs, out uint numLog)
        {
            logObjs = IntPtr.Zero;
            numLog = 0;
            if (Get(context) == null)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_INITIALIZED);
            }
            string file = Path.Combine(Marshal.PtrToStringAnsi(szDir) ?? "", "events.csv");
            if (!File.Exists(file))
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_CANNOT_OPEN_FILE);
            }
            List<BS2Event> all = new List<BS2Event>();
            foreach (string line in File.ReadAllLines(file).Where(l => l.Trim() != ""))
            {
                string[] f = line.Split(',');
                if (f.Length < 6)
                {
                    return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
                }
                BS2Event e = Util.AllocateStructure<BS2Event>();
                e.id = uint.Parse(f[0]);
                e.dateTime = uint.Parse(f[1]);
                e.deviceID = uint.Parse(f[2]);
                e.userID = Pad(Encoding.ASCII.GetBytes(f[3]), 32);
                e.code = ushort.Parse(f[4]);
                e.param = byte.Parse(f[5]);
                all.Add(e);
            }
            List<BS2Event> events = Filter(all, uid, eventCode, start, end, tnaKey);
            logObjs = AllocateArray(events);
            numLog = (uint)events.Count;
            return SUCCESS;
        }

        public static int BS2_GetImageLog(IntPtr context, uint deviceId, uint eventId, out IntPtr imageObj, out uint imageSize)
        {
            imageObj = IntPtr.Zero;
            imageSize = 0;
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            byte[] image;
            lock (t)
            {
                if (!t.ImageLogs.TryGetValue(eventId, out image))
                {
                    return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_FOUND);
                }
            }
            imageObj = AllocateBytes(new[] { image }, image.Length);
            imageSize = (uint)image.Length;
            return SUCCESS;
        }

        public static int BS2_ClearLog(IntPtr context, uint deviceId)
        {
            return RemoveAll(context, deviceId, t =>
            {
                t.Logs.Clear();
                t.ImageLogs.Clear();
            });
        }

        #endregion

        #region Capture

        /// <summary>What the sensor reads from the finger (or face) that a number stands for: the same number gives the same bytes.</summary>
        static byte[] Reading(int who, int salt, int length)
        {
            byte[] bytes = new byte[length];
            new Random(who * 7919 + salt).NextBytes(bytes);
            return bytes;
        }

        static bool Take(List<int> presented, out int who)
        {
            lock (presented)
            {
                who = presented.Count > 0 ? presented[0] : 0;
                if (presented.Count == 0)
                {
                    return false;
                }
                presented.RemoveAt(0);
                return true;
            }
        }

        /// <summary>Scans the finger on the sensor into template slot templateIndex (0 or 1) of the record, in format 0, 1 or 2.</summary>
        public static int BS2_ScanFingerprintEx(IntPtr context, uint deviceId, ref BS2Fingerprint fingerprint, uint templateIndex, uint quality, byte templateFormat, out uint outquality, OnReadyToScan cbReadyToScan)
        {
            // No sensor is read here. The next number queued in PresentedFingers seeds random
            // bytes, so the same number with the same format always gives the same template. The
            // quality argument is never compared and outquality is always 80. An empty queue fails
            // at once with BS_SDK_ERROR_CAPTURE_TIMEOUT instead of after a wait for a finger.
            outquality = 0;
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            if (!t.Finger)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_SUPPORTED);
            }
            if (templateIndex > 1 || templateFormat > 2)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
            }
            if (cbReadyToScan != null)
            {
                cbReadyToScan(deviceId, templateIndex);
            }
            int who;
            if (!Take(t.PresentedFingers, out who))
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_CAPTURE_TIMEOUT);
            }
            if (fingerprint.data == null || fingerprint.data.Length < 768)
            {
                fingerprint.data = Pad(fingerprint.data, 768);
            }
            Array.Copy(Reading(who, templateFormat, 384), 0, fingerprint.data, (int)templateIndex * 384, 384);
            outquality = 80;
            return SUCCESS;
        }

        /// <summary>Succeeds when both templates of the record come from the same finger.</summary>
        public static int BS2_VerifyFingerprint(IntPtr context, uint deviceId, ref BS2Fingerprint fingerprint)
        {
            // The two 384-byte templates are compared byte for byte, so only two scans of the same
            // queued number in the same format match. The SDK uses a fingerprint matcher that can
            // accept two different reads of one finger.
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            if (fingerprint.data == null || fingerprint.data.Length < 768)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
            }
            return fingerprint.data.AsSpan(0, 384).SequenceEqual(fingerprint.data.AsSpan(384, 384)) ? SUCCESS
                : Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_SAME_FINGERPRINT);
        }

        /// <summary>Reads the card held to the reader: a CSN card, its number big-endian in the last 8 data bytes.</summary>
        public static int BS2_ScanCard(IntPtr context, uint deviceId, out BS2Card card, OnReadyToScan cbReadyToScan)
        {
            // Each scan builds a CSN card from the next number in PresentedCards. Other card types
            // the SDK can read never come back. An empty queue fails at once with
            // BS_SDK_ERROR_CAPTURE_TIMEOUT, where the SDK waits for a card until its timeout.
            card = Util.AllocateStructure<BS2Card>();
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            if (!t.Card)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_SUPPORTED);
            }
            if (cbReadyToScan != null)
            {
                cbReadyToScan(deviceId, 0);
            }
            ulong number;
            lock (t.PresentedCards)
            {
                if (t.PresentedCards.Count == 0)
                {
                    return Fail(BS2ErrorCode.BS_SDK_ERROR_CAPTURE_TIMEOUT);
                }
                number = t.PresentedCards[0];
                t.PresentedCards.RemoveAt(0);
            }
            card.cardUnion[0] = 1;
            card.cardUnion[1] = (byte)BS2Environment.BS2_CSN_CARD_SIZE;
            byte[] bigEndian = BitConverter.GetBytes(number).Reverse().ToArray();
            Array.Copy(bigEndian, 0, card.cardUnion, 2 + BS2Environment.BS2_CSN_CARD_SIZE - 8, 8);
            return SUCCESS;
        }

        /// <summary>The face before the camera of a terminal that has the camera (has), for a capture into faces[0].</summary>
        static int TakeFace(IntPtr context, uint deviceId, Func<Suprema2Terminal, bool> has, Array faces, OnReadyToScan cbReadyToScan, out int who)
        {
            who = 0;
            Suprema2Terminal t;
            int r = Device(context, deviceId, out t);
            if (r != SUCCESS)
            {
                return r;
            }
            if (!has(t))
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_NOT_SUPPORTED);
            }
            if (faces == null || faces.Length < 1)
            {
                return Fail(BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM);
            }
            if (cbReadyToScan != null)
            {
                cbReadyToScan(deviceId, 0);
            }
            return Take(t.PresentedFaces, out who) ? SUCCESS : Fail(BS2ErrorCode.BS_SDK_ERROR_CAPTURE_TIMEOUT);
        }

        /// <summary>Captures the face before the camera into faces[0]: image and template.</summary>
        public static int BS2_ScanFace(IntPtr context, uint deviceId, BS2Face[] faces, byte enrollmentThreshold, OnReadyToScan cbReadyToScan)
        {
            // enrollmentThreshold is ignored, and no camera is used. The image and the single
            // template are random bytes seeded by the queued number, so the same number gives
            // identical data on each capture.
            int who;
            int r = TakeFace(context, deviceId, t => t.Face, faces, cbReadyToScan, out who);
            if (r != SUCCESS)
            {
                return r;
            }
            BS2Face face = Util.AllocateStructure<BS2Face>();
            face.numOfTemplate = 1;
            face.imageLen = 4096;
            Array.Copy(Reading(who, 10, 4096), face.imageData, 4096);
            Array.Copy(Reading(who, 11, 552), face.templateData, 552);
            faces[0] = face;
            return SUCCESS;
        }

        /// <summary>Captures the face before the visual camera into faces[0]: image, IR image and a visual and an IR template.</summary>
        public static int BS2_ScanFaceEx(IntPtr context, uint deviceId, BS2FaceExWarped[] faces, byte enrollmentThreshold, OnReadyToScan cbReadyToScan)
        {
            // enrollmentThreshold is ignored here as well. The visual image, the IR image and both
            // templates are seeded random bytes of the queued number rather than camera output,
            // and the second template is marked as IR.
            int who;
            int r = TakeFace(context, deviceId, t => t.FaceEx, faces, cbReadyToScan, out who);
            if (r != SUCCESS)
            {
                return r;
            }
            BS2FaceExWarped face = Util.AllocateStructure<BS2FaceExWarped>();
            face.numOfTemplate = 2;
            face.imageLen = 8192;
            face.irImageLen = 4096;
            Array.Copy(Reading(who, 20, 8192), face.imageData, 8192);
            Array.Copy(Reading(who, 21, 4096), face.irImageData, 4096);
            face.templateEx[0].data = Reading(who, 22, 552);
            face.templateEx[1].data = Reading(who, 23, 552);
            face.templateEx[1].isIR = 1;
            faces[0] = face;
            return SUCCESS;
        }

        #endregion
    }
}
