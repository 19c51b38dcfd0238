using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using AccessControlEnums;

namespace AccessControlCommon
{
    /// <summary>Result codes (cast to ushort) of the BioStar 2 device jobs.</summary>
    public enum AccessControlModuleErrorCodes
    {
        NO_ERROR = 1000,
        NO_ANSWER_SERVER_NOT_CONNECT_YOUR_CLIENT = 66,
        ERROR_CODE_DEVICE_NOT_FOUND = 79,
        ERROR_CODE_GET_DEVICE_SYSTEM_CONFIG = 287,
        ERROR_CODE_GET_DEVICE_INFO = 388,
        SUPREMA2_FAILTURE_CONNECTION = 392,
        ERROR_CODE_SET_CONFIG = 409,
        ERROR_CODE_CONNECT_TO_DEVICE = 700,
        ERROR_CODE_EMPTY_DEVICE_LIST = 701,
        ERROR_CODE_GET_DEVICE_FACTORY_CONFIG = 702,
        ERROR_CODE_GET_DEVICE_IP_CONFIG = 703,
        ERROR_CODE_SET_DEVICE_SYSTEM_CONFIG = 704,
        ERROR_CODE_UPDATE_RESOURCE = 705,
        ERROR_COD_NO_DEVICE_IN_NETWORK = 706,
        SUPREMA2_GET_DEVICE_TIME = 707,
        ERROR_CODE_ALLOCATE_MEMORY = 708
    }

    /// <summary>Result codes (cast to ushort) of reading and writing all settings of a BioStar 2 terminal.</summary>
    public enum ResultCodesEnums
    {
        BIOSTAR2SDK_CONNECT_TO_DEVICE_FAILED = 392,
        BIOSTAR2SDK_GET_ALLCONFIG_FROM_DEVICE_FAILED = 388,
        BIOSTAR2SDK_GETFACECONFIG_FAILED = 556,
        BIOSTAR2SDK_GET_DEVIE_TIME_FAILED = 707,
        BIOSTAR2SDK_SET_ALLSETTINGS_TO_DEVICE_FAILED = 409,
        COULDNT_UPDATE_FINGERPRINT_TEMPLATE_TYPE = 720,
        COULD_NOT_GET_ACCESS_CONTROL_SETTINGS = 639,
        SQL_DB_UPDATE_FAILED = 721
    }

    /// <summary>The server's own settings that the device jobs read.</summary>
    public partial class ServerSettings
    {
        /// <summary>The server's offset from UTC in seconds (its local time minus UTC).</summary>
        public int ServerTimeZone { get; set; } = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalSeconds;
    }

    /// <summary>Names of the device types for the operator.</summary>
    public class GetDeviceType
    {
        public string GetDevTypeName(Enums.DeviceType DeviceType)
        {
            return Enum.IsDefined(typeof(Enums.DeviceType), DeviceType) ? DeviceType.ToString().Replace('_', ' ') : "Unknown device " + (int)DeviceType;
        }
    }

    public static class ImageExtensions
    {
        /// <summary>The image encoded as JPEG of the given quality (0..100), in a stream at its start.</summary>
        public static Stream SaveJpeg(this Image Image, int Quality = 50)
        {
            ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            EncoderParameters parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)Quality);
            MemoryStream stream = new MemoryStream();
            Image.Save(stream, codec, parameters);
            stream.Position = 0;
            return stream;
        }
    }

    public static class SupremaTimeExtensions
    {
        /// <summary>The time as BioStar 2 terminals count it: seconds since 1970-01-01 of its wall clock.</summary>
        public static double ConvertDateTimeToSupremaTime(this DateTime Time)
        {
            return DateAndTimeFunctions.ConvertDateTimeToSupremaTime(Time);
        }
    }

    public partial class SomeUsefullFunctions
    {
        public byte[] ConvertImageFileToBytes(string Path)
        {
            return File.ReadAllBytes(Path);
        }
    }
}
