// Stands in for the BioStar 1 SDK's user APIs and config blocks of the BioLite Net (BEPlus), FaceStation
// (FStationEx, FS*) and BioStation T2 (BioStation2, BS2*) terminals (part of Suprema.BSSDK), on the
// same in-memory terminals as the BioStation API.
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Suprema
{
    public static partial class BSSDK
    {
        public static int BS_GetAllUserInfoBEPlus(int handle, IntPtr userHdr, ref int numOfUser)
        {
            return GetAllUsers(handle, userHdr, ref numOfUser, "BEUserHdr");
        }

        public static int BS_GetUserBEPlus(int handle, uint userID, IntPtr userHdr, byte[] templateData)
        {
            return GetUser(handle, userID, userHdr, "BEUserHdr", templateData, null);
        }

        public static int BS_EnrollUserBEPlus(int handle, IntPtr userHdr, byte[] templateData)
        {
            return On(handle, t => EnrollUser(t, Marshal.PtrToStructure(userHdr, StructType("BEUserHdr")), templateData, 0, "userID", null));
        }

        public static int BS_GetAllUserInfoBioStation2(int handle, IntPtr userHdr, ref int numOfUser)
        {
            return GetAllUsers(handle, userHdr, ref numOfUser, "BS2UserHdr");
        }

        public static int BS_GetUserBioStation2(int handle, uint userID, IntPtr userHdr, byte[] templateData)
        {
            return GetUser(handle, userID, userHdr, "BS2UserHdr", templateData, null);
        }

        public static int BS_EnrollUserBioStation2(int handle, IntPtr userHdr, byte[] templateData)
        {
            return On(handle, t => EnrollUser(t, Marshal.PtrToStructure(userHdr, StructType("BS2UserHdr")), templateData, 0, "ID", null));
        }

        /// <summary>Enrols numOfUser BS2UserHdr headers; their templates follow one another, numOfFinger × 768 bytes each.</summary>
        public static int BS_EnrollMultipleUserBioStation2(int handle, int numOfUser, IntPtr userHdr, byte[] templateData)
        {
            return EnrollUsers(handle, numOfUser, userHdr, templateData, "BS2UserHdr");
        }

        /// <summary>The number of users and of face templates (the FSUserHdrEx numOfFace counts).</summary>
        public static int BS_GetUserFaceInfo(int handle, ref int numOfUser, ref int numOfFace)
        {
            int users = 0;
            int faces = 0;
            int r = On(handle, t =>
            {
                users = t.Users.Count;
                faces = t.Users.Values.Select(x => Get(x.Header, "numOfFace") as ushort[]).Where(x => x != null).Sum(x => x.Sum(y => (int)y));
                return BS_SDK_SUCCESS;
            });
            if (r == BS_SDK_SUCCESS)
            {
                numOfUser = users;
                numOfFace = faces;
            }
            return r;
        }

        public static int BS_GetAllUserInfoFStationEx(int handle, IntPtr userHdr, ref int numOfUser)
        {
            return GetAllUsers(handle, userHdr, ref numOfUser, "FSUserHdrEx");
        }

        public static int BS_GetUserFStationEx(int handle, uint userID, IntPtr userHdr, byte[] imageData, byte[] templateData)
        {
            return GetUser(handle, userID, userHdr, "FSUserHdrEx", templateData, imageData);
        }

        /// <summary>Enrols a FaceStation user with copies of its still-cut image and face template buffers.</summary>
        public static int BS_EnrollUserFStationEx(int handle, IntPtr userHdr, byte[] imageData, byte[] templateData)
        {
            return On(handle, t =>
            {
                object header = Marshal.PtrToStructure(userHdr, StructType("FSUserHdrEx"));
                int r = EnrollUser(t, header, null, 0, "ID", imageData == null ? null : (byte[])imageData.Clone());
                if (r == BS_SDK_SUCCESS && templateData != null)
                {
                    t.Users[Convert.ToUInt32(Get(header, "ID"))].Templates = (byte[])templateData.Clone();
                }
                return r;
            });
        }

        /// <summary>
        /// A block never written is built from the terminal's fields, like every other config block
        /// here, and is not read from the device as the SDK does.
        /// </summary>
        public static int BS_ReadFSOPModeConfig(int handle, IntPtr config) { return ReadBlock(handle, "FSOPModeConfig", config); }
        public static int BS_WriteFSOPModeConfig(int handle, IntPtr config) { return WriteBlock(handle, "FSOPModeConfig", config); }
        public static int BS_ReadFSDisplayConfig(int handle, IntPtr config) { return ReadBlock(handle, "FSDisplayConfig", config); }
        public static int BS_WriteFSDisplayConfig(int handle, IntPtr config) { return WriteBlock(handle, "FSDisplayConfig", config); }
        public static int BS_ReadFSSerialConfig(int handle, IntPtr config) { return ReadBlock(handle, "FSSerialConfig", config); }
        public static int BS_WriteFSSerialConfig(int handle, IntPtr config) { return WriteBlock(handle, "FSSerialConfig", config); }
        public static int BS_ReadFS485NetworkConfig(int handle, IntPtr config) { return ReadBlock(handle, "BS2485NetworkConfig", config); }
        public static int BS_WriteFS485NetworkConfig(int handle, IntPtr config) { return WriteBlock(handle, "BS2485NetworkConfig", config); }
        public static int BS_ReadFSUSBConfig(int handle, IntPtr config) { return ReadBlock(handle, "FSUSBConfig", config); }
        public static int BS_WriteFSUSBConfig(int handle, IntPtr config) { return WriteBlock(handle, "FSUSBConfig", config); }
        public static int BS_ReadFSTnaEventConfig(int handle, IntPtr config) { return ReadBlock(handle, "BS2TnaEventConfig", config); }
        public static int BS_WriteFSTnaEventConfig(int handle, IntPtr config) { return WriteBlock(handle, "BS2TnaEventConfig", config); }
        public static int BS_ReadFSTnaEventExConfig(int handle, IntPtr config) { return ReadBlock(handle, "BS2TnaEventExConfig", config); }
        public static int BS_WriteFSTnaEventExConfig(int handle, IntPtr config) { return WriteBlock(handle, "BS2TnaEventExConfig", config); }
        public static int BS_ReadBS2DisplayConfig(int handle, IntPtr config) { return ReadBlock(handle, "BS2DisplayConfig", config); }
        public static int BS_WriteBS2DisplayConfig(int handle, IntPtr config) { return WriteBlock(handle, "BS2DisplayConfig", config); }
        public static int BS_ReadBS2OPModeConfig(int handle, IntPtr config) { return ReadBlock(handle, "BS2OPModeConfig", config); }
        public static int BS_WriteBS2OPModeConfig(int handle, IntPtr config) { return WriteBlock(handle, "BS2OPModeConfig", config); }
        public static int BS_ReadBS2TnaEventConfig(int handle, IntPtr config) { return ReadBlock(handle, "BS2TnaEventConfig", config); }
        public static int BS_WriteBS2TnaEventConfig(int handle, IntPtr config) { return WriteBlock(handle, "BS2TnaEventConfig", config); }
        public static int BS_ReadBS2TnaEventExConfig(int handle, IntPtr config) { return ReadBlock(handle, "BS2TnaEventExConfig", config); }
        public static int BS_WriteBS2TnaEventExConfig(int handle, IntPtr config) { return WriteBlock(handle, "BS2TnaEventExConfig", config); }
        public static int BS_ReadBS2FingerprintConfig(int handle, IntPtr config) { return ReadBlock(handle, "BS2FingerprintConfig", config); }
        public static int BS_WriteBS2FingerprintConfig(int handle, IntPtr config) { return WriteBlock(handle, "BS2FingerprintConfig", config); }
        public static int BS_ReadBS2USBConfig(int handle, IntPtr config) { return ReadBlock(handle, "BS2USBConfig", config); }
        public static int BS_WriteBS2USBConfig(int handle, IntPtr config) { return WriteBlock(handle, "BS2USBConfig", config); }
        public static int BS_ReadBS2InterphoneConfig(int handle, IntPtr config) { return ReadBlock(handle, "BS2InterphoneConfig", config); }
        public static int BS_ReadBS2SerialConfig(int handle, IntPtr config) { return ReadBlock(handle, "BS2SerialConfig", config); }
    }
}
