// Stands in for the BioStar 1 SDK's config blocks (part of Suprema.BSSDK): each terminal keeps one
// block a structure, made from its address, model and versions on first read and replaced by each write.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Suprema
{
    public static partial class BSSDK
    {
        /// <summary>The structures of the generic config IDs (BS_ReadConfig, BS_ReadConfigUDP, BS_WriteConfig).</summary>
        static readonly Dictionary<int, string> configIds = new Dictionary<int, string>
        {
            { 16, "BSIPConfig" }, { 65, "BSSysInfoConfig" }, { 80, "BEConfigData" }, { 81, "BESysInfoData" },
            { 112, "BEConfigDataBLN" }, { 113, "BESysInfoDataBLN" }
        };

        static object Block(Terminal t, string name)
        {
            object block;
            if (!t.Blocks.TryGetValue(name, out block))
            {
                // Unlike the SDK, which returns the settings stored on the device, a block read
                // before any write is built here from the terminal's fields with fixed gateway,
                // subnet, server and connection values; the MAC comes from the low three bytes of
                // the terminal ID, so ID 0x010203 gives 00:17:FC:01:02:03.
                block = NewStruct(StructType(name));
                Set(block, "macAddr", "00:17:FC:" + ((t.Id >> 16) & 0xFF).ToString("X2") + ":" + ((t.Id >> 8) & 0xFF).ToString("X2") + ":" + (t.Id & 0xFF).ToString("X2"));
                Set(block, "productName", t.ProductName);
                Set(block, "firmwareVer", t.FirmwareVersion);
                Set(block, "kernelVer", t.KernelVersion);
                Set(block, "boardVer", "BSR-3.0");
                Set(block, "ipAddr", t.Ip);
                Set(block, "port", t.Port);
                Set(block, "gateway", "127.0.0.1");
                Set(block, "subnetMask", "255.255.255.0");
                Set(block, "serverIP", "127.0.0.1");
                Set(block, "serverIpAddr", "127.0.0.1");
                Set(block, "serverPort", 1480);
                Set(block, "maxConnection", 4);
                t.Blocks[name] = block;
            }
            return block;
        }

        static int ReadBlock(int handle, string name, IntPtr config)
        {
            return On(handle, t => { Marshal.StructureToPtr(Block(t, name), config, false); return BS_SDK_SUCCESS; });
        }

        /// <summary>Stores a written block; a new IPv4 address or port in it moves the terminal there.</summary>
        static int WriteBlock(int handle, string name, IntPtr config)
        {
            return On(handle, t =>
            {
                // The SDK sends the block to the device; here it only replaces the stored copy,
                // and only its ipAddr (an IPv4 address whose first byte is not zero) and a
                // positive port change the terminal.
                object block = Marshal.PtrToStructure(config, StructType(name));
                t.Blocks[name] = block;
                object ip = Get(block, "ipAddr");
                string text = ip is byte[] bytes ? System.Text.Encoding.ASCII.GetString(bytes).TrimEnd('\0') : ip is uint packed ? new System.Net.IPAddress(packed).ToString() : null;
                System.Net.IPAddress parsed;
                if (text != null && System.Net.IPAddress.TryParse(text, out parsed) && parsed.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && parsed.GetAddressBytes()[0] != 0)
                {
                    t.Ip = parsed.ToString();
                }
                int port = Convert.ToInt32(Get(block, "port") ?? 0);
                if (port > 0)
                {
                    t.Port = port;
                }
                return BS_SDK_SUCCESS;
            });
        }

        public static int BS_ReadConfig(int handle, int configType, ref int size, IntPtr data)
        {
            string name;
            if (!configIds.TryGetValue(configType, out name))
            {
                return (int)BSErr.BS_ERR_INVALID_PARAM;
            }
            int r = ReadBlock(handle, name, data);
            if (r == BS_SDK_SUCCESS)
            {
                size = Marshal.SizeOf(StructType(name));
            }
            return r;
        }

        public static int BS_WriteConfig(int handle, int configType, int size, IntPtr data)
        {
            string name;
            if (!configIds.TryGetValue(configType, out name) || size < Marshal.SizeOf(StructType(name)))
            {
                return (int)BSErr.BS_ERR_INVALID_PARAM;
            }
            return WriteBlock(handle, name, data);
        }

        /// <summary>Reads a block of the terminal at a LAN address and ID, over the UDP handle.</summary>
        public static int BS_ReadConfigUDP(int handle, uint targetAddr, uint targetID, int configType, ref int size, IntPtr data)
        {
            string name;
            lock (gate)
            {
                Session s;
                if (!sessions.TryGetValue(handle, out s) || !s.Udp)
                {
                    return (int)BSErr.BS_ERR_INVALID_HANDLE;
                }
                // The SDK asks the LAN over UDP; this stub looks the terminal up in memory by ID
                // and packed address, and terminals with a USB drive never match.
                Terminal t = terminals.Find(x => x.UsbDrive == null && x.Id == targetID && PackAddress(x.Ip) == targetAddr);
                if (t == null)
                {
                    return (int)BSErr.BS_ERR_CANNOT_CONNECT;
                }
                if (!configIds.TryGetValue(configType, out name))
                {
                    return (int)BSErr.BS_ERR_INVALID_PARAM;
                }
                Marshal.StructureToPtr(Block(t, name), data, false);
                size = Marshal.SizeOf(StructType(name));
                return BS_SDK_SUCCESS;
            }
        }

        public static int BS_ReadSysInfoConfig(int handle, IntPtr config) { return ReadBlock(handle, "BSSysInfoConfig", config); }
        public static int BS_ReadIPConfig(int handle, IntPtr config) { return ReadBlock(handle, "BSIPConfig", config); }
        public static int BS_WriteIPConfig(int handle, IntPtr config) { return WriteBlock(handle, "BSIPConfig", config); }
        public static int BS_ReadOPModeConfig(int handle, IntPtr config) { return ReadBlock(handle, "BSOPModeConfig", config); }
        public static int BS_WriteOPModeConfig(int handle, IntPtr config) { return WriteBlock(handle, "BSOPModeConfig", config); }
        public static int BS_ReadFingerprintConfig(int handle, IntPtr config) { return ReadBlock(handle, "BSFingerprintConfig", config); }
        public static int BS_WriteFingerprintConfig(int handle, IntPtr config) { return WriteBlock(handle, "BSFingerprintConfig", config); }
        public static int BS_ReadDisplayConfig(int handle, IntPtr config) { return ReadBlock(handle, "BSDisplayConfig", config); }
        public static int BS_WriteDisplayConfig(int handle, IntPtr config) { return WriteBlock(handle, "BSDisplayConfig", config); }
        public static int BS_ReadUSBConfig(int handle, IntPtr config) { return ReadBlock(handle, "BSUSBConfig", config); }
        public static int BS_WriteUSBConfig(int handle, IntPtr config) { return WriteBlock(handle, "BSUSBConfig", config); }
        public static int BS_ReadSerialConfig(int handle, IntPtr config) { return ReadBlock(handle, "BSSerialConfig", config); }
        public static int BS_WriteSerialConfig(int handle, IntPtr config) { return WriteBlock(handle, "BSSerialConfig", config); }
        public static int BS_ReadTnaEventConfig(int handle, IntPtr config) { return ReadBlock(handle, "BSTnaEventConfig", config); }
        public static int BS_WriteTnaEventConfig(int handle, IntPtr config) { return WriteBlock(handle, "BSTnaEventConfig", config); }
        public static int BS_ReadTnaEventExConfig(int handle, IntPtr config) { return ReadBlock(handle, "BSTnaEventExConfig", config); }
        public static int BS_WriteTnaEventExConfig(int handle, IntPtr config) { return WriteBlock(handle, "BSTnaEventExConfig", config); }
        public static int BS_ReadIOConfig(int handle, IntPtr config) { return ReadBlock(handle, "BSIOConfig", config); }
        public static int BS_ReadRelayConfig(int handle, IntPtr config) { return ReadBlock(handle, "BSRelayConfig", config); }
        public static int BS_ReadEntranceLimitConfig(int handle, IntPtr config) { return ReadBlock(handle, "BSEntranceLimit", config); }
        public static int BS_WriteEntranceLimitConfig(int handle, IntPtr config) { return WriteBlock(handle, "BSEntranceLimit", config); }
    }
}
