// Stands in for the BioStar 1 SDK's user database (part of Suprema.BSSDK): the BioStation user API
// (BSUserHdrEx headers, 768 template bytes a finger), private infos, and the helpers the user APIs
// of the other terminals share.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Suprema
{
    public static partial class BSSDK
    {
        /// <summary>Template bytes a finger: two templates of 384 bytes.</summary>
        const int FingerBytes = 768;

        /// <summary>Stores one user from a header of the given layout and the first numOfFinger × 768 template bytes.</summary>
        static int EnrollUser(Terminal t, object header, byte[] templates, int templateOffset, string idField, byte[] images)
        {
            uint id = Convert.ToUInt32(Get(header, idField));
            int length = Convert.ToInt32(Get(header, "numOfFinger") ?? 0) * FingerBytes;
            if (id == 0 || (templates == null && length > 0) || (templates != null && templateOffset + length > templates.Length))
            {
                return (int)BSErr.BS_ERR_INVALID_PARAM;
            }
            UserEntry user = new UserEntry { Header = header, Templates = new byte[length], Images = images ?? new byte[0] };
            if (length > 0)
            {
                Array.Copy(templates, templateOffset, user.Templates, 0, length);
            }
            t.Users[id] = user;
            return BS_SDK_SUCCESS;
        }

        /// <summary>Writes one user's header (of the given layout) and copies its templates and images into the caller's buffers.</summary>
        static int GetUser(int handle, uint id, IntPtr header, string layout, byte[] templates, byte[] images)
        {
            return On(handle, t =>
            {
                UserEntry user;
                if (!t.Users.TryGetValue(id, out user) || user.Header.GetType() != StructType(layout))
                {
                    return (int)BSErr.BS_ERR_NOT_FOUND;
                }
                Marshal.StructureToPtr(user.Header, header, false);
                if (templates != null)
                {
                    Array.Copy(user.Templates, templates, Math.Min(user.Templates.Length, templates.Length));
                }
                if (images != null)
                {
                    Array.Copy(user.Images, images, Math.Min(user.Images.Length, images.Length));
                }
                return BS_SDK_SUCCESS;
            });
        }

        /// <summary>Writes the headers of every user of the given layout, in ID order, one after another.</summary>
        static int GetAllUsers(int handle, IntPtr headers, ref int numOfUser, string layout)
        {
            int n = 0;
            int r = On(handle, t =>
            {
                Type type = StructType(layout);
                foreach (UserEntry user in t.Users.OrderBy(x => x.Key).Select(x => x.Value).Where(x => x.Header.GetType() == type))
                {
                    Marshal.StructureToPtr(user.Header, headers + n * Marshal.SizeOf(type), false);
                    n++;
                }
                return BS_SDK_SUCCESS;
            });
            if (r == BS_SDK_SUCCESS)
            {
                numOfUser = n;
            }
            return r;
        }

        public static int BS_GetUserDBInfo(int handle, ref int numOfUser, ref int numOfTemplate)
        {
            int users = 0;
            int fingers = 0;
            int r = On(handle, t =>
            {
                users = t.Users.Count;
                fingers = t.Users.Values.Sum(x => Convert.ToInt32(Get(x.Header, "numOfFinger") ?? 0));
                return BS_SDK_SUCCESS;
            });
            if (r == BS_SDK_SUCCESS)
            {
                numOfUser = users;
                numOfTemplate = fingers;
            }
            return r;
        }

        public static int BS_GetAllUserInfoEx(int handle, IntPtr userHdr, ref int numOfUser)
        {
            return GetAllUsers(handle, userHdr, ref numOfUser, "BSUserHdrEx");
        }

        public static int BS_GetUserEx(int handle, uint userID, IntPtr userHdr, byte[] templateData)
        {
            return GetUser(handle, userID, userHdr, "BSUserHdrEx", templateData, null);
        }

        public static int BS_EnrollUserEx(int handle, IntPtr userHdr, byte[] templateData)
        {
            return On(handle, t => EnrollUser(t, Marshal.PtrToStructure(userHdr, StructType("BSUserHdrEx")), templateData, 0, "ID", null));
        }

        public static int BS_EnrollMultipleUserEx(int handle, int numOfUser, IntPtr userHdr, byte[] templateData)
        {
            return EnrollUsers(handle, numOfUser, userHdr, templateData, "BSUserHdrEx");
        }

        /// <summary>Enrols numOfUser headers of a layout; their templates follow one another in templateData, numOfFinger × 768 bytes each.</summary>
        static int EnrollUsers(int handle, int numOfUser, IntPtr userHdr, byte[] templateData, string layout)
        {
            return On(handle, t =>
            {
                Type type = StructType(layout);
                int offset = 0;
                for (int i = 0; i < numOfUser; i++)
                {
                    object header = Marshal.PtrToStructure(userHdr + i * Marshal.SizeOf(type), type);
                    int r = EnrollUser(t, header, templateData, offset, "ID", null);
                    if (r != BS_SDK_SUCCESS)
                    {
                        return r;
                    }
                    offset += Convert.ToInt32(Get(header, "numOfFinger")) * FingerBytes;
                }
                return BS_SDK_SUCCESS;
            });
        }

        public static int BS_DeleteAllUser(int handle)
        {
            return On(handle, t => { t.Users.Clear(); return BS_SDK_SUCCESS; });
        }

        /// <summary>Deletes the listed users; an ID not on the terminal gives BS_ERR_NOT_FOUND (the others are still deleted).</summary>
        public static int BS_DeleteMultipleUsers(int handle, int numOfUser, uint[] userID)
        {
            return On(handle, t =>
            {
                int missing = 0;
                for (int i = 0; i < numOfUser; i++)
                {
                    if (!t.Users.Remove(userID[i]))
                    {
                        missing++;
                    }
                }
                return missing == 0 ? BS_SDK_SUCCESS : (int)BSErr.BS_ERR_NOT_FOUND;
            });
        }

        /// <summary>Stores a user's private info (BSPrivateInfo) and image.</summary>
        public static int BS_SetPrivateInfo(int handle, int type, IntPtr privateInfo, byte[] imageData)
        {
            return On(handle, t =>
            {
                object info = Marshal.PtrToStructure(privateInfo, StructType("BSPrivateInfo"));
                UserEntry user;
                if (!t.Users.TryGetValue(Convert.ToUInt32(Get(info, "ID")), out user))
                {
                    return (int)BSErr.BS_ERR_NOT_FOUND;
                }
                user.PrivateInfo = info;
                user.PrivateImage = imageData;
                return BS_SDK_SUCCESS;
            });
        }
    }
}
