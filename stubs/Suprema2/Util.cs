// Stand-in for the BioStar 2 device SDK (namespace Suprema): its result codes, size constants and the Util helpers
// that the callers use. Written from Suprema.Biostar2SDKCommonMethods.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Suprema
{
    /// <summary>Result of every SDK call (1 is success, failures are negative).</summary>
    public enum BS2ErrorCode : int
    {
        BS_SDK_SUCCESS = 1,
        BS_SDK_ERROR_NOT_INITIALIZED = -100,
        BS_SDK_ERROR_CANNOT_CONNECT = -101,
        BS_SDK_ERROR_NOT_CONNECTED = -102,
        BS_SDK_ERROR_CANNOT_FIND_DEVICE = -103,
        BS_SDK_ERROR_INVALID_PARAM = -104,
        BS_SDK_ERROR_NOT_SUPPORTED = -105,
        BS_SDK_ERROR_FINGERPRINT_FULL = -106,
        BS_SDK_ERROR_DUPLICATE_CARD = -107,
        BS_SDK_ERROR_NOT_SAME_FINGERPRINT = -108,
        BS_SDK_ERROR_CAPTURE_TIMEOUT = -109,
        BS_SDK_ERROR_USER_FULL = -110,
        BS_SDK_ERROR_NOT_FOUND = -111,
        BS_SDK_ERROR_CANNOT_OPEN_FILE = -112
    }

    public enum BS2FingerprintQualityEnum
    {
        QUALITY_LOW = 20,
        QUALITY_STANDARD = 40,
        QUALITY_HIGH = 80
    }

    public static class BS2Environment
    {
        public const int BS2_USER_ID_SIZE = 32;
        public const int BS2_USER_NAME_LEN = 192;
        public const int BS2_PIN_HASH_SIZE = 32;
        public const int BS2_USER_PHOTO_SIZE = 16384;
        public const int BS2_CSN_CARD_SIZE = 32;
    }

    public enum BS2CoreSize
    {
        BS2_USER_ID_SIZE = 32,
        BS2_CSN_CARD_DATA_SIZE = 32
    }

    public enum BS2SizeOf
    {
        UserID = 32
    }

    public static class Constants
    {
        public const int BS_SDK_USER_COUNT_PER_QUERY_MAX = 100;
    }

    public static class BS2
    {
        public const int BS2_MAX_USER_NAME_LEN = 192;
        public const int BS2_MAX_ACCESS_GROUP_PER_USER = 16;
    }

    /// <summary>The card kinds a reader tells apart (only named by the callers).</summary>
    public enum Card
    {
        CSN = 1,
        Smart = 2
    }

    public static class Util
    {
        /// <summary>A record as it comes from zeroed native memory: every fixed array allocated and zero.</summary>
        public static T AllocateStructure<T>() where T : struct
        {
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            try
            {
                byte[] zeros = new byte[Marshal.SizeOf(typeof(T))];
                Marshal.Copy(zeros, 0, buffer, zeros.Length);
                return Marshal.PtrToStructure<T>(buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public static T[] AllocateStructureArray<T>(int count) where T : struct
        {
            T[] array = new T[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = AllocateStructure<T>();
            }
            return array;
        }

        /// <summary>Reads a file into native memory that the caller frees with Marshal.FreeHGlobal.</summary>
        public static bool LoadBinary(string filePath, out IntPtr binaryData, out uint binaryDataLen)
        {
            binaryData = IntPtr.Zero;
            binaryDataLen = 0;
            if (!File.Exists(filePath))
            {
                return false;
            }
            byte[] bytes = File.ReadAllBytes(filePath);
            binaryData = Marshal.AllocHGlobal(Math.Max(bytes.Length, 1));
            Marshal.Copy(bytes, 0, binaryData, bytes.Length);
            binaryDataLen = (uint)bytes.Length;
            return true;
        }

        /// <summary>Reads the leading bytes as a record of type T.</summary>
        public static T ConvertTo<T>(byte[] bytes) where T : struct
        {
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>A deep copy made through the native layout (so no array is shared).</summary>
        internal static T Copy<T>(T value) where T : struct
        {
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            try
            {
                Marshal.StructureToPtr(value, buffer, false);
                return Marshal.PtrToStructure<T>(buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
