/*
 * Pushes user records onto Suprema devices through the BioStar 2 SDK in two ways.
 * EnrollMultiUserToF2FaceDevice_New builds one BS2UserFaceExBlob per listed user from database
 * rows (ID, name, PIN, face images and templates, fingerprints and cards), packs the
 * variable-length parts into unmanaged buffers, enrolls every blob in one SDK call and then frees
 * those buffers. EnrollUserFromFingerDeviceToDevice reads user data from a source device page by
 * page, keeps only users present in the given list and enrolls them on a second device. Both
 * methods connect before any SDK call and disconnect in a finally block, so the disconnect runs on
 * every exit path. They share class-level fields such as BS2ErrorCode and several pointer cursors,
 * and they report through the global LiveResult progress, message and stop flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ServerResultCode = AccessControlEnums.Enums.ServerResultCode;

namespace Suprema
{
    public partial class Biostar2SDKCommonMethods
    {
        #region  Enroll Multi user to F2Face Device (Version NEW)
        /// <summary>
        /// Returns true only when every step succeeds and the batch enrollment returns
        /// BS_SDK_SUCCESS. Any earlier failure sets ResultCode, usually logs, and returns false. A
        /// user without biometric data only gets that code in its own ResultCode and does not stop
        /// the batch. SuccessTransferedFingerCount is also written back into the items of UserList.
        /// </summary>
        public bool EnrollMultiUserToF2FaceDevice_New(AccessControlViewModel.Device_DB device, ref List<AccessControlViewModel.CommonUserProperties> UserList, ref UInt16 ResultCode)
        {

            try
            {
                DAL.SQLSelectt sqlSelect = new DAL.SQLSelectt();
                System.Data.DataTable UserDT = new System.Data.DataTable();
                // Progress starts at zero and the message names the target device, so observers of
                // LiveResult see which device is being filled.
                AccessControlCommon.GlobalVariabl.LiveResult.Progress = 0;
                AccessControlCommon.GlobalVariabl.LiveResult.Message = "Sending Users To DeviceID: " + device.Id;
                double percent = 100.0 / UserList.Count;
                // An unknown card type is rejected before any connection attempt, but the finally
                // block still calls Disconnect for this device.
                if (device.CardType == AccessControlEnums.Enums.CardType.Unknown)
                {
                    ResultCode = (ushort)ServerResultCode.DEVICE_CARD_TYPE_IS_UNKNOWN_ERROR;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.Suprema, "EnrollMultiUserToFFaceDevice_New", new Exception("Device card type is unknown."), "Device ID: " + device.Id, EventLogEntryType.Error);
                    return (false);
                }
                // The timeout is passed by ref, so Connect may change it.
                UInt32 timeout = 500;
                bool result = Connect(device.Id, device.Ip, device.Port, (UInt32)(int)device.CollectMode, ref timeout, ref BS2ErrorCode);

                if (result == false)
                {
                    ResultCode = (ushort)ServerResultCode.CONNECT_TO_DEVICE; // DEVICE CONNECT ERROR
                    return (false);
                }
                else
                {
                    // The device info result goes into the class-level BS2SimpleDeviceInfo field
                    // and is not read again here; the call only has to succeed for the method to
                    // go on.
                    BS2SimpleDeviceInfo = new BS2SimpleDeviceInfo();
                    BS2ErrorCode = (BS2ErrorCode)API.BS2_GetDeviceInfo(AccessControlCommon.GlobalVariabl.Suprema2Context, device.Id, out BS2SimpleDeviceInfo);
                    if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = (ushort)ServerResultCode.ERROR_IN_GETTING_DEVICE_INFO;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.Suprema, "EnrollMultiUserToFFaceDevice_New", new Exception("The method API.BS2_GetDeviceInfo() returned with error code: " + BS2ErrorCode), "Device ID: " + device.Id, EventLogEntryType.Error);
                        return (false);
                    }
                    else
                    {
                        // One blob per listed user, so blob index i always matches UserList index
                        // i and blobs.Length equals UserList.Count.
                        BS2UserFaceExBlob[] blobs = Util.AllocateStructureArray<BS2UserFaceExBlob>(UserList.Count);
                        for (int i = 0; i < UserList.Count; i++)
                        {
                            // The stop flag is checked once per user; returning here skips the
                            // enrollment call, while the finally block still disconnects.
                            if (AccessControlCommon.GlobalVariabl.LiveResult.Stop)
                            {
                                return (false);
                            }
                            // A fresh DataTable for each user keeps rows from the previous user
                            // from being read for this one.
                            UserDT = new System.Data.DataTable();
                            sqlSelect.GetUserPropertiesFromTblUsers(UserList[i].UserID, ref UserDT);

                            // A missing database row aborts the whole batch, unlike missing
                            // biometric data, which only skips the user.
                            if (UserDT == null || UserDT.Rows.Count == 0)
                            {
                                ResultCode = (ushort)ServerResultCode.GET_USER_PRIVILEGE_ERROR;
                                AccessControlEnums.Enums.ApplicationLayer ApplicationLayer = AccessControlEnums.Enums.ApplicationLayer.Suprema;
                                string function = "EnrollMultiUserToFFaceDevice_New";
                                System.Exception exception = null;
                                string strMessage = "Cannot get user data from database";
                                EventLogEntryType EventLogEntryType = EventLogEntryType.Error;
                                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(ApplicationLayer, function, exception, strMessage, EventLogEntryType);
                                return (false);
                            }

                            // get BioMetric Data 
                            AccessControlViewModel.UserBiometricData userBioMetricData = new AccessControlViewModel.UserBiometricData();

                            // TemplateType selects which stored template set is loaded; when
                            // nothing is found the user is marked NO_BIOMETRIC_DATA and the loop
                            // moves on.
                            if (!sqlSelect.GetBioMetricDataOfOneUserFromDB(UserList[i].UserID, (uint)device.TemplateType, ref userBioMetricData))
                            {
                                UserList[i].ResultCode = (ushort)ServerResultCode.NO_BIOMETRIC_DATA;
                                continue;
                            }

                            BS2UserFaceExBlob userBlob = Util.AllocateStructure<BS2UserFaceExBlob>();

                            // Pointers are set to zero first so that the free loop after
                            // enrollment releases only buffers this method allocated and skips
                            // every zero pointer.
                            blobs[i].cardObjs = IntPtr.Zero;
                            blobs[i].fingerObjs = IntPtr.Zero;
                            blobs[i].faceObjs = IntPtr.Zero;
                            blobs[i].user_photo_obj = IntPtr.Zero;
                            blobs[i].faceExObjs = IntPtr.Zero;

                            // Declare variables for FaceEx
                            // faceCount is the value in UserFace file header and is also same to the number of BS2FaceExWarped structures
                            int sizeFaceEx = Marshal.SizeOf(typeof(BS2FaceExWarped));
                            // A managed staging array holds one BS2FaceExWarped per stored face,
                            // and the unmanaged buffer holds the same structures laid end to end.
                            BS2FaceExWarped[] faceExWarpeds = Util.AllocateStructureArray<BS2FaceExWarped>((int)userBioMetricData.Infos.F2Face.FaceCount);
                            // For example, with FaceCount 3 the buffer is 3 × sizeFaceEx bytes and
                            // the structures are written at offsets 0, sizeFaceEx and 2 ×
                            // sizeFaceEx.
                            blobs[i].faceExObjs = Marshal.AllocHGlobal(sizeFaceEx * (int)userBioMetricData.Infos.F2Face.FaceCount);

                            IntPtr currentFaceExObj = blobs[i].faceExObjs;
                            // numFaces is a byte, so the face count is truncated to its low 8 bits
                            // here.
                            blobs[i].user.numFaces = (byte)userBioMetricData.Infos.F2Face.FaceCount;

                            for (int j = 0; j < userBioMetricData.Infos.F2Face.FaceCount; j++)
                            {
                                faceExWarpeds[j].faceIndex = (byte)j;
                                faceExWarpeds[j].flag = (byte)userBioMetricData.SupremaFaceF2[j].Flag;
                                // The copy length comes from the source image, so a stored image
                                // longer than the destination imageData array makes Array.Copy
                                // throw, and the outer catch then returns false.
                                Array.Copy(userBioMetricData.SupremaFaceF2[j].ImageData, 0, faceExWarpeds[j].imageData, 0, userBioMetricData.SupremaFaceF2[j].ImageData.Length);
                                faceExWarpeds[j].faceIndex = (byte)j;
                                faceExWarpeds[j].imageLen = (uint)userBioMetricData.SupremaFaceF2[j].ImageLen;
                                faceExWarpeds[j].irImageLen = (ushort)userBioMetricData.SupremaFaceF2[j].IRImageLenght;
                                Array.Copy(userBioMetricData.SupremaFaceF2[j].IRImageData, 0, faceExWarpeds[j].irImageData, 0, userBioMetricData.SupremaFaceF2[j].IRImageData.Length);
                                // numOfTemplate is the template count cast to byte, and the inner
                                // loop runs over that byte value.
                                faceExWarpeds[j].numOfTemplate = (byte)userBioMetricData.SupremaFaceF2[j].templates.Count;
                                faceExWarpeds[j].flag = (byte)userBioMetricData.SupremaFaceF2[j].Flag;

                                for (int k = 0; k < faceExWarpeds[j].numOfTemplate; k++)
                                {
                                    // Each template's bytes go into templateEx[k].data, and isIR
                                    // is stored as 1 for an infrared template and 0 otherwise.
                                    Array.Copy(userBioMetricData.SupremaFaceF2[j].templates[k].Template, 0, faceExWarpeds[j].templateEx[k].data, 0, userBioMetricData.SupremaFaceF2[j].templates[k].Template.Length);
                                    faceExWarpeds[j].templateEx[k].isIR = (byte)(userBioMetricData.SupremaFaceF2[j].templates[k].IsIR ? 1 : 0);
                                }
                                // fDeleteOld is false because the destination is freshly allocated
                                // memory that holds no earlier structure to release.
                                Marshal.StructureToPtr(faceExWarpeds[j], currentFaceExObj, false);
                                // The cursor advances by one structure size so the next face lands
                                // directly after this one.
                                currentFaceExObj += sizeFaceEx;

                                // Pauses the thread for USER_PAGE_SIZE milliseconds after each
                                // face is marshalled.
                                System.Threading.Thread.Sleep(USER_PAGE_SIZE);
                            }
                            // END OF FaceEx

                            blobs[i].accessGroupId = new uint[16];
                            // Header fields that are not taken from the database are set to zero.
                            blobs[i].user.authGroupID = 0;
                            blobs[i].user.faceChecksum = 0;
                            blobs[i].user.flag = 0;
                            blobs[i].user.formatVersion = 0;
                            // The user ID is written as decimal UTF-8 text in a zeroed 32-byte
                            // field; for example, ID 1234 becomes bytes 0x31 0x32 0x33 0x34
                            // followed by 28 zero bytes. The largest ulong has 20 digits, so the
                            // copy always fits.
                            blobs[i].user.userID = new Byte[32];
                            Array.Clear(blobs[i].user.userID, 0, 32);
                            ulong userId = UserList[i].UserID;
                            string userName = userId.ToString();
                            byte[] userIDByteArray = System.Text.Encoding.UTF8.GetBytes(userName);
                            Array.Copy(userIDByteArray, 0, blobs[i].user.userID, 0, userIDByteArray.Length);

                            // The name field holds at most 192 bytes; a longer UTF-8 name is cut
                            // at byte 192.
                            blobs[i].name = new Byte[192];
                            Array.Clear(blobs[i].name, 0, 192);
                            if (UserDT.Rows[0]["name"] != null)
                            {
                                byte[] userNameArray = System.Text.Encoding.UTF8.GetBytes(Convert.ToString(UserDT.Rows[0]["name"]));
                                Array.Copy(userNameArray, 0, blobs[i].name, 0, userNameArray.Length > 192 ? 192 : userNameArray.Length);
                            }
                            blobs[i].pin = new byte[32];
                            Array.Clear(blobs[i].pin, 0, 32);

                            // The pin field stays 32 zero bytes unless BS2_MakePinCode succeeds;
                            // an empty stored value is not decrypted, and an empty string is
                            // passed to the SDK instead.
                            if (UserDT.Rows[0]["password_string"] != null)
                            {
                                string pass = "";
                                EncryptionLayer.Encryption pe = new EncryptionLayer.Encryption();
                                if (UserDT.Rows[0]["password_string"] != null && (string)UserDT.Rows[0]["password_string"] != "")
                                {
                                    pass = pe.AES_Decrypt((string)UserDT.Rows[0]["password_string"]);
                                }
                                // The SDK call takes an ANSI string pointer and writes a 32-byte
                                // PIN into the second buffer; both buffers are freed whatever the
                                // call returns.
                                IntPtr passwordPtr1 = Marshal.StringToHGlobalAnsi(pass);
                                IntPtr passwordPtr2 = Marshal.AllocHGlobal(32);
                                Suprema.BS2ErrorCode BS2_MakePinCodeResult = (Suprema.BS2ErrorCode)Suprema.API.BS2_MakePinCode(AccessControlCommon.GlobalVariabl.Suprema2Context, passwordPtr1, passwordPtr2);

                                if (BS2_MakePinCodeResult == Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                                {
                                    // Only on success are the 32 produced bytes copied into the
                                    // blob's pin.
                                    Marshal.Copy(passwordPtr2, blobs[i].pin, 0, 32);
                                }

                                Marshal.FreeHGlobal(passwordPtr1);
                                Marshal.FreeHGlobal(passwordPtr2);
                            }

                            blobs[i].setting.fingerAuthMode = 0;
                            blobs[i].setting.cardAuthMode = 0;
                            blobs[i].setting.idAuthMode = 0;
                            blobs[i].setting.securityLevel = 0;
                            // settingEx fields get 255 while the legacy setting fields above get
                            // 0; both sets are fixed here and do not come from the database.
                            blobs[i].settingEx.faceAuthMode = 255;
                            blobs[i].settingEx.fingerprintAuthMode = 255;
                            blobs[i].settingEx.idAuthMode = 255;
                            blobs[i].settingEx.cardAuthMode = 255;

                            //Fingers
                            blobs[i].fingerObjs = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Suprema.BS2Fingerprint)) * userBioMetricData.SupremaFingers.Count);
                            // numFingers is taken from the Suprema finger count, whichever
                            // template type is written below.
                            blobs[i].user.numFingers = (byte)userBioMetricData.SupremaFingers.Count;

                            // The class-level curFaceObjs field serves as the write cursor for the
                            // fingerprint buffer.
                            curFaceObjs = blobs[i].fingerObjs;
                            // The device's TemplateType picks which finger list is serialized; any
                            // other type writes nothing and reports zero transferred fingers.
                            switch (device.TemplateType)
                            {
                                case AccessControlEnums.Enums.UserBioMetricFlag.Suprema:
                                    for (int j = 0; j < userBioMetricData.SupremaFingers.Count; j++)
                                    {
                                        byte index = Convert.ToByte(j);
                                        byte flag = Convert.ToByte(0);
                                        byte[] templateData = new byte[768];
                                        // Exactly 768 bytes are copied, so a stored template
                                        // shorter than 768 bytes makes Array.Copy throw into the
                                        // outer catch.
                                        System.Array.Copy(userBioMetricData.SupremaFingers[j].Template, 0, templateData, 0, 768);

                                        // Each finger record is one index byte, one flag byte
                                        // (always 0), two bytes that are skipped and left
                                        // unwritten, then 768 template bytes: 772 bytes per
                                        // finger, so finger j = 1 starts at offset 772.
                                        Marshal.WriteByte(curFaceObjs, index);
                                        curFaceObjs = (IntPtr)(curFaceObjs + 1);
                                        Marshal.WriteByte(curFaceObjs, flag);
                                        curFaceObjs = (IntPtr)(curFaceObjs + 3);
                                        Marshal.Copy(templateData, 0, curFaceObjs, 768);
                                        curFaceObjs = (IntPtr)(curFaceObjs + 768);
                                    }
                                    // This count is the number of fingers written into the buffer,
                                    // recorded before the device has accepted anything.
                                    UserList[i].SuccessTransferedFingerCount = (Byte)userBioMetricData.SupremaFingers.Count;
                                    break;
                                // ISO templates use the same 772-byte record layout as the Suprema
                                // case.
                                case AccessControlEnums.Enums.UserBioMetricFlag.ISOTemplate:
                                    for (int j = 0; j < userBioMetricData.IsoFingers.Count; j++)
                                    {
                                        byte index = Convert.ToByte(j);
                                        byte flag = Convert.ToByte(0);
                                        byte[] templateData = new byte[768];
                                        System.Array.Copy(userBioMetricData.IsoFingers[j].Template, 0, templateData, 0, 768);

                                        Marshal.WriteByte(curFaceObjs, index);
                                        curFaceObjs = (IntPtr)(curFaceObjs + 1);
                                        Marshal.WriteByte(curFaceObjs, flag);
                                        curFaceObjs = (IntPtr)(curFaceObjs + 3);
                                        Marshal.Copy(templateData, 0, curFaceObjs, 768);
                                        curFaceObjs = (IntPtr)(curFaceObjs + 768);
                                    }
                                    UserList[i].SuccessTransferedFingerCount = (Byte)userBioMetricData.IsoFingers.Count;
                                    break;
                                // ANSI templates use the same 772-byte record layout as the other
                                // two cases.
                                case AccessControlEnums.Enums.UserBioMetricFlag.ANSITemplate:
                                    for (int j = 0; j < userBioMetricData.AnsiFingers.Count; j++)
                                    {
                                        byte index = Convert.ToByte(j);
                                        byte flag = Convert.ToByte(0);
                                        byte[] templateData = new byte[768];
                                        System.Array.Copy(userBioMetricData.AnsiFingers[j].Template, 0, templateData, 0, 768);

                                        Marshal.WriteByte(curFaceObjs, index);
                                        curFaceObjs = (IntPtr)(curFaceObjs + 1);
                                        Marshal.WriteByte(curFaceObjs, flag);
                                        curFaceObjs = (IntPtr)(curFaceObjs + 3);
                                        Marshal.Copy(templateData, 0, curFaceObjs, 768);
                                        curFaceObjs = (IntPtr)(curFaceObjs + 768);
                                    }
                                    UserList[i].SuccessTransferedFingerCount = (Byte)userBioMetricData.AnsiFingers.Count;
                                    break;
                                default:
                                    UserList[i].SuccessTransferedFingerCount = (Byte)0;
                                    break;
                            }


                            // Cards are added only when the user has any; otherwise numCards is
                            // set to 0 and cardObjs stays zero.
                            if (userBioMetricData.Cards.Count != 0)
                            {
                                // At most 8 cards are sent; a user with 10 cards gets only the
                                // first 8 in list order.
                                int count = userBioMetricData.Cards.Count > 8 ? 8 : userBioMetricData.Cards.Count;

                                blobs[i].cardObjs = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2CSNCard)) * count);
                                curCardObjs = blobs[i].cardObjs;
                                for (int j = 0; j < count; j++)
                                {
                                    // Each card record is a type byte (1), a size byte (32) and a
                                    // 32-byte data field, so the cursor moves 34 bytes per card.
                                    byte type = Convert.ToByte(1);
                                    byte size = Convert.ToByte(32); // sizeof(BS2CSNCard)
                                    byte[] cardToBytes = new byte[32];
                                    // BitConverter yields the 64-bit ID in host byte order; on a
                                    // little-endian host, reversing it puts the ID big-endian into
                                    // bytes 24–31 of the data field, and bytes 0–23 stay zero. For
                                    // example, CardID 0x01020304 gives bytes 24–31 = 00 00 00 00
                                    // 01 02 03 04.
                                    byte[] cardIdToBytes = BitConverter.GetBytes((Int64)userBioMetricData.Cards[j].CardID);
                                    // Convert.ToByte throws for a custom ID above 255, and the
                                    // outer catch then ends the method with false.
                                    byte card_CustomIDToByte = Convert.ToByte(userBioMetricData.Cards[j].Card_CustomID);

                                    System.Array.Copy(cardIdToBytes.Reverse().ToArray(), 0, cardToBytes, 24, cardIdToBytes.Length);
                                    // Byte 27, the fourth byte of the ID area, is then overwritten
                                    // with the custom ID byte; in the example above it replaces a
                                    // 00.
                                    cardToBytes[3 + 24] = card_CustomIDToByte;
                                    Marshal.WriteByte(curCardObjs, type);
                                    curCardObjs = curCardObjs + 1;
                                    Marshal.WriteByte(curCardObjs, size);
                                    curCardObjs = curCardObjs + 1;
                                    Marshal.Copy(cardToBytes, 0, curCardObjs, 32);
                                    curCardObjs = curCardObjs + 32;
                                }
                                // numCards matches the capped count, so the device reads exactly
                                // the records written.
                                blobs[i].user.numCards = (byte)count;
                            }
                            else
                            {
                                blobs[i].user.numCards = 0;
                            }

                        }

                        // The whole blobs array, one entry per listed user, is sent in a single
                        // call.
                        BS2ErrorCode = (BS2ErrorCode)API.BS2_EnrollUserFaceEx(AccessControlCommon.GlobalVariabl.Suprema2Context, device.Id, blobs, (uint)blobs.Length, 1);

                        if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            ResultCode = (ushort)ServerResultCode.ERROR_IN_GETTING_DEVICE_INFO;
                            AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.Suprema, "EnrollMultiUserToFFaceDevice_New", new Exception("The method API.BS2_GetDeviceInfo() returned with error code: " + BS2ErrorCode), "Device ID: " + device.Id, EventLogEntryType.Error);
                            return (false);
                        }
                        // The free loop runs only after a successful enrollment and releases every
                        // non-zero buffer of every blob.
                        for (int i = 0; i < blobs.Length; i++)
                        {
                            if (blobs[i].cardObjs != IntPtr.Zero)
                            {
                                Marshal.FreeHGlobal(blobs[i].cardObjs);
                            }

                            if (blobs[i].fingerObjs != IntPtr.Zero)
                            {
                                Marshal.FreeHGlobal(blobs[i].fingerObjs);
                            }

                            if (blobs[i].faceObjs != IntPtr.Zero)
                            {
                                Marshal.FreeHGlobal(blobs[i].faceObjs);
                            }

                            if (blobs[i].user_photo_obj != IntPtr.Zero)
                            {
                                Marshal.FreeHGlobal(blobs[i].user_photo_obj);
                            }

                            if (blobs[i].faceExObjs != IntPtr.Zero)
                            {
                                Marshal.FreeHGlobal(blobs[i].faceExObjs);
                            }

                        }
                        // Progress reaches 100 only on this success path.
                        AccessControlCommon.GlobalVariabl.LiveResult.Message = "Complete";
                        AccessControlCommon.GlobalVariabl.LiveResult.Progress = 100;
                        return (true);
                    }


                }
            }
            catch (Exception ex)
            {

                // The catch logs the exception with this method's name and the device ID and
                // returns false; the finally block still disconnects.
                AccessControlEnums.Enums.ApplicationLayer ApplicationLayer = AccessControlEnums.Enums.ApplicationLayer.Suprema;
                string function = "EnrollMultiUserToF2FaceDevice_New";
                System.Exception exception = ex;
                string strMessage = "Device ID: " + device.Id;
                EventLogEntryType EventLogEntryType = EventLogEntryType.Error;
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(ApplicationLayer, function, exception, strMessage, EventLogEntryType);
                return (false);
            }
            finally
            {
                // Runs after every return above, including the early ones that happen before or
                // after a failed connect.
                Disconnect(device.Id, (uint)(int)device.CollectMode, ref BS2ErrorCode);
            }


        }
        #endregion


        /// <summary>
        /// Copies users from FromDevice to ToDevice: it reads every user ID on the source, fetches
        /// full records in pages, keeps those whose ID appears in UserList, and enrolls them in one
        /// call. It returns true whenever reading succeeds, even if enrollment fails; ResultCode
        /// and each list item's ResultCode carry the enrollment outcome.
        /// </summary>
        public bool EnrollUserFromFingerDeviceToDevice(AccessControlViewModel.Device_DB FromDevice, AccessControlViewModel.Device_DB ToDevice, ref List<AccessControlViewModel.EnrolledUser> UserList, ref AccessControlEnums.Enums.ServerResultCode ResultCode)
        {
            try
            {
                AccessControlCommon.GlobalVariabl.LiveResult.Progress = 0;
                UInt32 timeout = 500;
                // The source is connected first; if the target connect then fails, the finally
                // block still disconnects both devices.
                bool result = Connect(FromDevice.Id, FromDevice.Ip, FromDevice.Port, (UInt32)(int)FromDevice.CollectMode, ref timeout, ref BS2ErrorCode);

                if (result == false)
                {
                    ResultCode = ServerResultCode.CONNECT_TO_DEVICE; // DEVICE CONNECT ERROR
                    return (false);
                }

                result = Connect(ToDevice.Id, ToDevice.Ip, ToDevice.Port, (UInt32)(int)ToDevice.CollectMode, ref timeout, ref BS2ErrorCode);
                if (result == false)
                {
                    ResultCode = ServerResultCode.CONNECT_TO_DEVICE; // DEVICE CONNECT ERROR
                    return (false);
                }

                uint Total = 0;
                UInt32 option = 0;
                // The option mask for BS2_GetUserDatas depends on the source device type.
                if (FromDevice.Type == AccessControlEnums.Enums.DeviceType.AccessControl)
                {
                    // short.MaxValue * 2 + 1 is 32767 × 2 + 1 = 65535, a mask with all lower 16
                    // bits set.
                    option = (uint)(short.MaxValue * 2) + 1;
                }
                else
                {
                    option = 119;
                }

                // BS2_GetUserList fills outUidObjs with an SDK-owned array of 32-byte user IDs,
                // which is released after the paging loop.
                outUidObjs = IntPtr.Zero;
                BS2ErrorCode errorCode = (BS2ErrorCode)Suprema.API.BS2_GetUserList(AccessControlCommon.GlobalVariabl.Suprema2Context, FromDevice.Id, out outUidObjs, out Total, null);

                if (errorCode == BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    // When the source holds no users everything is skipped and the method returns
                    // true with ResultCode left as passed in.
                    if (Total != 0)
                    {
                        // Pull user information(id, auth group id)
                        curUidObjs = outUidObjs;
                        // userBlobsFinal collects matching users across all pages and is enrolled
                        // only once at the end.
                        userBlobsFinal = new List<BS2UserBlob>();

                        // The counter is advanced at the end of each page rather than in the loop
                        // header; for example, with Total 250 and a page size of 100, the pages
                        // hold 100, 100 and 50 users.
                        for (uint i = 0; i < Total; )
                        {
                            uint userCount = Total - (uint)i;
                            if (userCount > USER_PAGE_SIZE)
                            {
                                userCount = USER_PAGE_SIZE;
                            }

                            // Pull detail user data
                            userBlobs = Util.AllocateStructureArray<BS2UserBlob>((int)userCount);
                            // This is the temporary code for bug CS-913 (Disable Clear flag)
                            foreach (BS2UserBlob currentObj in userBlobs)
                            {
                                // BS2UserBlob is a struct, so foreach yields copies, but each copy
                                // shares the same name array reference, so clearing it clears the
                                // element's buffer.
                                Array.Clear(currentObj.name, 0, 192);
                            }

                            // curUidObjs points at the first ID of the current page, and userCount
                            // IDs are read from there.
                            errorCode = (BS2ErrorCode)API.BS2_GetUserDatas(AccessControlCommon.GlobalVariabl.Suprema2Context, FromDevice.Id, curUidObjs, userCount, userBlobs, option);
                            if (errorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                            {
                                // A failed page aborts the copy and returns false; users collected
                                // from earlier pages are not enrolled.
                                ResultCode = ServerResultCode.GET_USER_PRIVILEGE_ERROR;
                                return (false);
                            }

                            for (UInt32 j = 0; j < userCount; j++)
                            {
                                try
                                {
                                    // The ID is the ASCII text of the 32-byte field with trailing
                                    // NULs removed; an ID that does not parse as a number throws
                                    // and is skipped by the empty catch below.
                                    ulong UserID = Convert.ToUInt64(System.Text.Encoding.ASCII.GetString(userBlobs[j].user.userID).TrimEnd('\0'));

                                    // Check if user ID exists in device but not in database then copy the user data to move to new device
                                    // first we will check if user ID exist in database in this device, then check if this user id does not exists in device which we want to move, then ok we copy
                                    if (UserList.FindAll(item => item.UserID == UserID).Count > 0)
                                    {
                                        // Only users whose ID appears in UserList are kept for the
                                        // target device.
                                        userBlobsFinal.Add(userBlobs[j]);
                                    }
                                }
                                catch (Exception ex)
                                {

                                }
                            }

                            // i moves past the page just read, and the ID cursor below moves by 32
                            // bytes per ID.
                            i += userCount;

                            // Move to next users
                            curUidObjs += ((int)userCount * 32);

                            // Show progress percent
                            AccessControlCommon.GlobalVariabl.LiveResult.Progress = AccessControlCommon.SomeUsefullFunctions.ProgressUnit((int)i, (int)Total);
                        }

                        try
                        {
                            // Releases the SDK-owned ID array; any exception from the release is
                            // ignored.
                            API.BS2_ReleaseObject(outUidObjs);
                        }
                        catch (Exception ex)
                        {

                        }

                        // 50 marks the end of the read phase before enrollment on the target
                        // starts.
                        AccessControlCommon.GlobalVariabl.LiveResult.Progress = 50;

                        // Pauses the thread for USER_PAGE_SIZE milliseconds before enrolling.
                        System.Threading.Thread.Sleep(USER_PAGE_SIZE);
                        // All collected users are enrolled in one call; the array can be empty
                        // when no listed ID was found on the source device.
                        BS2ErrorCode = (BS2ErrorCode)Suprema.API.BS2_EnrolUser(AccessControlCommon.GlobalVariabl.Suprema2Context, ToDevice.Id, userBlobsFinal.ToArray(), (uint)userBlobsFinal.ToArray().Count(), 1);
                        // Two specific SDK errors map to their own result codes, and every other
                        // failure maps to COPRESSED_TEMPLATE_FOR_MEMBERSHIP; all failures are
                        // logged as warnings and the method still returns true.
                        if (BS2ErrorCode == BS2ErrorCode.BS_SDK_ERROR_FINGERPRINT_FULL)
                        {
                            AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.Suprema, "EnrollMultiUserToFingerDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + BS2ErrorCode), "Device ID: " + ToDevice.Id, EventLogEntryType.Warning);
                            ResultCode = ServerResultCode.FINGERPRINT_TEMPLATE_IS_FULL;
                        }
                        else if (BS2ErrorCode == BS2ErrorCode.BS_SDK_ERROR_DUPLICATE_CARD)
                        {
                            AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.Suprema, "EnrollMultiUserToFingerDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + BS2ErrorCode), "Device ID: " + ToDevice.Id, EventLogEntryType.Warning);
                            ResultCode = ServerResultCode.DUPLICATED_CARD_IN_TEMPLATE;
                        }
                        else if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.Suprema, "EnrollMultiUserToFingerDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + BS2ErrorCode), "Device ID: " + ToDevice.Id, EventLogEntryType.Warning);
                            ResultCode = ServerResultCode.COPRESSED_TEMPLATE_FOR_MEMBERSHIP;
                        }
                        else
                        {
                            ResultCode = ServerResultCode.SUCCESS;
                        }

                        // Every list item receives the single batch result, including users that
                        // were not found on the source device.
                        int i2 = 0;
                        foreach (var item in UserList)
                        {
                            var item2 = item;
                            item2.ResultCode = ResultCode;
                            // Find returns the first item with this ID, which is the same object
                            // as item unless the list holds duplicate IDs.
                            UserList.Find(x => x.UserID == item2.UserID).ResultCode = ResultCode;
                            AccessControlCommon.GlobalVariabl.LiveResult.Progress = AccessControlCommon.SomeUsefullFunctions.ProgressUnit(i2, (int)Total);
                            i2++;
                        }
                    }
                }
                else
                {
                    // Failing to list users on the source device returns false with
                    // GET_USER_PRIVILEGE_ERROR.
                    ResultCode = ServerResultCode.GET_USER_PRIVILEGE_ERROR;
                    return (false);
                }
                return (true);
            }
            catch (Exception ex)
            {
                // The log entry names the class rather than a device ID.
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.Suprema, "EnrollMultiUserFromDeviceToDevice", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return (false);
            }
            finally
            {
                // Both devices are disconnected whatever happened above, here using
                // ConnectionProtocol, and progress returns to 0, so the 50 and per-user values are
                // only visible while the method runs.
                Disconnect(FromDevice.Id, FromDevice.ConnectionProtocol, ref BS2ErrorCode);
                Disconnect(ToDevice.Id, ToDevice.ConnectionProtocol, ref BS2ErrorCode);
                AccessControlCommon.GlobalVariabl.LiveResult.Progress = 0;
            }
        }
    }
}
