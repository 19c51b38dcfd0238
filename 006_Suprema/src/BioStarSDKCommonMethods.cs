/*
 * Runs single operations against BSSDK access-control terminals and returns a bool plus a by-ref
 * result code for each. The operations cover the device clock, log count and log deletion, reset,
 * factory default, relays, notices, background and slide images, live card reads, firmware
 * upgrades and batch user deletion. It also finds devices on the LAN by UDP broadcast or a TCP
 * scan, and turns stored template or face bytes into image files. Most device methods run the same
 * sequence: raise GlobalVariabl.IsSuprema1DevicesBusy, connect through
 * ConnectionManager.ConnectToDevice into the shared handel field, call the SDK, retry once after
 * one second, then close and clear the flag. Because handel, the search arrays and BioDeviceIP are
 * instance fields, calls on one instance must not overlap. Most catch blocks log through
 * ApplicationLog.CreateLogInEventViwer and turn the exception into a false return.
 */
using AccessControlCommon;
using AccessControlEnums;
using AccessControlViewModel;
using DAL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;

namespace Suprema
{
    /// <summary>
    /// Each instance carries one SDK handle and one set of discovery buffers, and every method
    /// writes them. Use a separate instance for each thread that talks to devices. A true return
    /// means the operation finished. Callers should read the by-ref outputs (counts, card IDs,
    /// times, lists) only after a true return, because several failure paths leave them as the SDK
    /// or an earlier step left them.
    /// </summary>
    public class BioStarSDKCommonMethods
    {
        public const int BS_MAX_IMAGE_SIZE = 102400;
        /// <summary>
        /// Sets the length of the three discovery arrays. SearchUDP reads indexes 0 through
        /// BIONumOfDevice − 1, so the count the SDK reports has to stay at or below this value.
        /// </summary>
        public const int MAX_DEVICE = 128;
        /// <summary>
        /// Written only at the end of SearchUDP, where it keeps the return value of
        /// BS_CloseInternalUDP.
        /// </summary>
        int result = -1;
        /// <summary>
        /// Shared SDK handle. ConnectToDevice, BS_OpenInternalUDP and BS_OpenSocket write it by
        /// ref, and every later SDK call in the same method reads it back. Each method therefore
        /// overwrites whatever an earlier call left here. Two calls that overlap on one instance
        /// would end up acting on each other's handle.
        /// </summary>
        int handel = -1;

        /// <summary>
        /// Parallel arrays filled by BS_SearchDeviceInLAN, where index i in DeviceIDs, DeviceTypes
        /// and DeviceAddrs describes one device. They are allocated once per instance and refilled
        /// by each SearchUDP call. readonly fixes only the array references, not their contents.
        /// </summary>
        readonly uint[] DeviceIDs = new uint[MAX_DEVICE];
        readonly int[] DeviceTypes = new int[MAX_DEVICE];
        readonly uint[] DeviceAddrs = new uint[MAX_DEVICE];

        /// <summary>
        /// Scratch string that SearchUDP rebuilds from DeviceAddrs for each discovered device
        /// before storing it in that device's settings object.
        /// </summary>
        string BioDeviceIP = "";

        /// <summary>
        /// Device count written by BS_SearchDeviceInLAN through a ref. It bounds the SearchUDP loop
        /// and keeps its last value between calls, because nothing resets it before a search.
        /// </summary>
        int BIONumOfDevice = 0;

        #region metods

        public bool ConvertTemplateFileToPicture(byte[] Template, bool RGB, string ImagePath)
        {
            // Writes the image held in a template to ImagePath and passes RGB through to the SDK.
            // A false return comes only from the two byte checks below or from an exception. The
            // SDK calls' own return values do not change the result.
            try
            {
                // The template is refused before any SDK call when its first byte is above 69. A
                // null Template throws here, and the catch turns that into false.
                if (Template[0] > 69)
                {
                    return false;
                }

                // The template is also refused when the byte at index 383 is nonzero. A template
                // shorter than 384 bytes throws IndexOutOfRangeException at this line, which is
                // logged and returned as false.
                if (Template[383] > 0)
                {
                    return false;
                }
                int width = 0;
                int height = 0;
                byte FingerIndex = 0;
                // Both SDK calls read the same Template array. The image file is written by the
                // second call, so ImagePath must point to a writable location.
                BSSDK.GetTemplateImage(Template, ref width, ref height, true, ref FingerIndex);
                BSSDK.SaveTemplateImageAsBMP(Template, ImagePath, RGB);
                return true;

            }
            catch (Exception ex)
            {
                // Every exception, including out-of-range template access and SDK failures that
                // throw, ends here as a logged false. The method has no result code to fill.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "ConvertTemplateFileToPicture", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Face: extract fase from template
        /// </summary>
        public bool ConvertFaceTemplateToImage(uint UserID, byte FaceIndex, ref ushort ResultCode)
        {
            try
            {
                // FaceIndex is 1-based. The value 0 is refused here, and any other value n reads
                // ImageDataList[n − 1], so FaceIndex 2 selects the second stored face. FaceIndex
                // is a byte, so the <= test can only match 0.
                if (FaceIndex <= 0)
                {
                    ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.faceNotDefined);
                    return false;
                }
                // The code is set to noError before the database read. An exception after this
                // point reaches the catch with this value still in place while the method returns
                // false. One example is a FaceIndex larger than the number of stored faces.
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.noError);

                // Loads the user's biometric record from the database for the BAZ_00 device type.
                // A false return and a null record both map to UserNotExistInTheDB.
                SQLSelectt SELELCT = new SQLSelectt();
                UserBiometricData UserBiometrics = new UserBiometricData();
                if (!(SELELCT.GetBioMetricDataOfOneUserFromDB(UserID, Convert.ToUInt16(Enums.DeviceType.BAZ_00), ref UserBiometrics) == true
                    && UserBiometrics != null))
                {
                    ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.UserNotExistInTheDB);
                    return false;
                }

                // SupremaFace itself is used without a null test. A null image list and an empty
                // one are both reported as a zero-length face template.
                if (UserBiometrics.SupremaFace.ImageDataList == null
                    || UserBiometrics.SupremaFace.ImageDataList.Count == 0)
                {
                    ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.SupremaFaceTemplateLengthIsZero);
                    return false;
                }

                // A null slot at the chosen position means that face was never stored. It reports
                // faceNotDefined, the same code as a zero FaceIndex.
                if (UserBiometrics.SupremaFace.ImageDataList[FaceIndex - 1] == null)
                {
                    ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.faceNotDefined);
                    return false;
                }
                // The chosen face's bytes are copied into a new array of the same length.
                // SaveFaceImage then receives a buffer separate from the record's list.
                int nLen = UserBiometrics.SupremaFace.ImageDataList[FaceIndex - 1].Length;
                byte[] FaceData = new byte[nLen];
                System.Buffer.BlockCopy(UserBiometrics.SupremaFace.ImageDataList[FaceIndex - 1], 0, FaceData, 0, nLen);

                // The picture always goes to the same file, UserImage\GetFromFaceTemplate.jpg
                // under the application base directory, so each call replaces the previous result.
                // The UserImage folder must already exist, or FileStream throws
                // DirectoryNotFoundException and the save fails. Any save failure, including bytes
                // that are not a picture, is reported as FaceDataCorrupt.
                if (SaveFaceImage(AppDomain.CurrentDomain.BaseDirectory + @"\UserImage\GetFromFaceTemplate.jpg", FaceData, nLen))
                {
                    ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone);
                    return true;
                }
                else
                {
                    ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.FaceDataCorrupt);
                    return false;
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "ConvertFaceTemplateToImage", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Face :save face image
        /// </summary>
        bool SaveFaceImage(string filename, byte[] imageData, int nLength)
        {
            // Writes the first nLength bytes of imageData to filename, reopens the file as an
            // image, rotates it and saves it back to the same path. If nLength is larger than
            // imageData.Length, BlockCopy throws and the method returns false.
            try
            {
                byte[] bufData = new byte[nLength];
                System.Buffer.BlockCopy(imageData, 0, bufData, 0, nLength);

                // FileMode.Create truncates an existing file, so a shorter new face leaves no
                // trailing bytes from the previous one.
                FileStream writeStream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite);
                BinaryWriter writeBinay = new BinaryWriter(writeStream);
                writeBinay.Write(bufData);
                writeBinay.Close();
                writeStream.Close();

                // Image.FromFile keeps the file open until the Image is disposed. The picture is
                // therefore copied into a new Bitmap and the original disposed before bmp.Save
                // writes over the same path. Saving while Img was still alive would fail on the
                // open file. Bytes that cannot be decoded as an image make FromFile throw, and the
                // method returns false.
                Image Img = System.Drawing.Image.FromFile(filename);
                // Rotate90FlipNone turns the picture 90 degrees clockwise with no mirroring, so a
                // stored portrait that is W wide and H high comes out H wide and W high.
                Img.RotateFlip(RotateFlipType.Rotate90FlipNone);
                Bitmap bmp = new Bitmap(Img);
                Img.Dispose();
                bmp.Save(filename);
                bmp.Dispose();

                return true;

            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "SaveFaceImage", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        public bool ResetDevice(uint DeviceID, ref ushort ResultCode)
        {
            // The busy flag is raised for the whole exchange and cleared on every non-exception
            // return. ResultCode is passed by ref into ConnectToDevice. When connecting fails, the
            // method returns with ResultCode as that call left it.
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                if (!ConnectionManager.ConnectToDevice(DeviceID, Convert.ToInt32(Enums.GeneralConstantValues.ReadTime), ref handel, ref ResultCode))
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                // Retry rule shared by the device methods in this class: a nonzero SDK return is
                // retried once after a one-second pause, and only a second nonzero return counts
                // as failure. A device that keeps failing therefore holds the calling thread for
                // at least one second.
                if (BSSDK.BS_Reset(handel) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_Reset(handel) != 0)
                    {
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.CannotReset);
                        ConnectionManager.CloseConnection(DeviceID, handel);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                // The success code is set before the connection is closed. The outcome of
                // CloseConnection does not change what the method reports.
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone);
                ConnectionManager.CloseConnection(DeviceID, handel);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                // This catch logs and returns false. It leaves ResultCode and the busy flag as
                // they were when the exception was thrown.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "ResetDevice", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
        }
        public bool TestConnectionToDevice(uint DeviceID, ref DateTime DeviceTime, ref Enums.ServerResultCode ResultCode)
        {
            // Tests whether a device answers by reading its clock through
            // GetSupremaDeviceDateTime. That method does its own connect, busy flag and close, and
            // the clock value it reads is handed back in DeviceTime.
            try
            {
                // DeviceTime is reset to DateTime's default value first. A failed read therefore
                // does not return the caller's earlier value.
                DeviceTime = new DateTime();
                ushort RC = 0;
                if (!GetSupremaDeviceDateTime(DeviceID, ref DeviceTime, ref RC))
                {
                    // The ushort code from the clock read is cast straight into
                    // Enums.ServerResultCode, so the two enums are matched by numeric value at
                    // this point.
                    ResultCode = (Enums.ServerResultCode)RC;
                    return false;
                }
                ResultCode = Enums.ServerResultCode.OperationSuccessfullyDone;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "TestConnectionToDevice", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
        }
        public bool GetDeviceLogCount(uint DeviceID, ref int LogCount, ref ushort ResultCode)
        {
            // Asks the device how many log records it holds. BS_GetLogCount fills LogCount through
            // the ref, and that value is meaningful only when true is returned.
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                if (!ConnectionManager.ConnectToDevice(DeviceID, Convert.ToInt32(Enums.GeneralConstantValues.ReadTime), ref handel, ref ResultCode))
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                // If both attempts fail, the connection is closed and cantGetTheLogCount is
                // reported. The same one-retry rule applies as in ResetDevice.
                if (BSSDK.BS_GetLogCount(handel, ref LogCount) != 0)
                {
                    Thread.Sleep(1000);

                    if (BSSDK.BS_GetLogCount(handel, ref LogCount) != 0)
                    {
                        ConnectionManager.CloseConnection(DeviceID, handel);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.cantGetTheLogCount);
                        return false;
                    }
                }
                ConnectionManager.CloseConnection(DeviceID, handel);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone);
                return true;


            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "GetDeviceLogCount", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
        }

        public bool SendNoticeToSupremaDevice(uint DeviceID, string Message, bool bUTF16, ref ushort ResultCode)
        {
            // Sends a text notice in two steps over one connection: first a long notice made only
            // of spaces, then Message with the caller's bUTF16 flag. Each step follows the
            // one-retry rule and closes the connection on its final failure.
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                if (!ConnectionManager.ConnectToDevice(DeviceID, Convert.ToInt32(Enums.GeneralConstantValues.ReadTime), ref handel, ref ResultCode))
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                //this is fake message***important
                string Fakemsg = "                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                 ";
                // The blank notice is always sent with the UTF-16 flag set, whatever bUTF16 is. If
                // it fails twice, the method stops before Message is sent and reports
                // cannotSaveMessageInSuprema, the same code a failure of the real message gives.
                if (BSSDK.BS_SendNoticeEx(handel, Fakemsg, true) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_SendNoticeEx(handel, Fakemsg, true) != 0)
                    {
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.cannotSaveMessageInSuprema);
                        ConnectionManager.CloseConnection(DeviceID, handel);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                // Message goes out only after the blank notice succeeded, so a successful return
                // means both sends were accepted in this order.
                if (BSSDK.BS_SendNoticeEx(handel, Message, bUTF16) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_SendNoticeEx(handel, Message, bUTF16) != 0)
                    {
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.cannotSaveMessageInSuprema);
                        ConnectionManager.CloseConnection(DeviceID, handel);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone);
                ConnectionManager.CloseConnection(DeviceID, handel);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;

            }
            catch (Exception)
            {
                // This catch clears only the busy flag. ResultCode keeps the last value written
                // before the exception, which after a good connection is the one ConnectToDevice
                // set.
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }
        public bool DeleteAlllogs(uint DeviceID, ref int DeletedLogCount, ref ushort ResultCode)
        {
            // Removes the device's log records with BS_DeleteAllLog, which passes 0 as its second
            // argument. The SDK reports the number of deleted records in DeletedLogCount, and that
            // number is meaningful only when true is returned.
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                if (!ConnectionManager.ConnectToDevice(DeviceID, Convert.ToInt32(Enums.GeneralConstantValues.ReadTime), ref handel, ref ResultCode))
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                // If both attempts fail, the method closes the connection, clears the busy flag
                // and reports cantDeleteSupremaLogs.
                if (BSSDK.BS_DeleteAllLog(handel, 0, ref DeletedLogCount) != 0)
                {
                    Thread.Sleep(1000);

                    if (BSSDK.BS_DeleteAllLog(handel, 0, ref DeletedLogCount) != 0)
                    {
                        ConnectionManager.CloseConnection(DeviceID, handel);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.cantDeleteSupremaLogs);
                        return false;
                    }
                }
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone);
                ConnectionManager.CloseConnection(DeviceID, handel);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                // Unlike several methods above, this catch also clears the busy flag before
                // returning false.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "DeleteAlllogs", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }
        public bool FactoryDefault(uint DeviceID, uint Mask, ref ushort ResultCode)
        {
            // Same sequence as the other device methods: connect with the ReadTime constant, call
            // the SDK with one retry, close, and clear the busy flag on every path, the catch
            // included.
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                if (!ConnectionManager.ConnectToDevice(DeviceID, Convert.ToInt32(Enums.GeneralConstantValues.ReadTime), ref handel, ref ResultCode))
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                // Mask is handed to the SDK as given and is not checked here. A failure is
                // reported with the ERR_OPERATION_FAILED code.
                if (BSSDK.BS_FactoryDefault(handel, Mask) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_FactoryDefault(handel, Mask) != 0)
                    {
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.ERR_OPERATION_FAILED);
                        ConnectionManager.CloseConnection(DeviceID, handel);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone);
                ConnectionManager.CloseConnection(DeviceID, handel);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "FactoryDefault", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }
        public bool RelayControlEx(uint DeviceID, int DevIndex, int relayIndex, bool On_off, ref ushort ResultCode)
        {
            // DevIndex, relayIndex and On_off go to BS_RelayControlEx unchanged and in the same
            // order. The method adds only the connection, the retry and the result code.
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                if (!ConnectionManager.ConnectToDevice(DeviceID, Convert.ToInt32(Enums.GeneralConstantValues.ReadTime), ref handel, ref ResultCode))
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                if (BSSDK.BS_RelayControlEx(handel, DevIndex, relayIndex, On_off) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_RelayControlEx(handel, DevIndex, relayIndex, On_off) != 0)
                    {
                        // After two failed attempts the relay state is unknown to this method. It
                        // reports cannotControlSuprenRelay and does not try to restore anything.
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.cannotControlSuprenRelay);
                        ConnectionManager.CloseConnection(DeviceID, handel);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone);
                ConnectionManager.CloseConnection(DeviceID, handel);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "RelayControlEx", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }
        public bool SendTime_Silent(uint DeviceID, DateTime DTime, ref ushort ResultCode)
        {
            // Sets the device clock in the same way as SendTime, but passes
            // Enums.GeneralConstantValues.SendCommand to ConnectToDevice instead of ReadTime.
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                if (!ConnectionManager.ConnectToDevice(DeviceID, Convert.ToInt32(Enums.GeneralConstantValues.SendCommand), ref handel, ref ResultCode))
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                // DateAndTimeFunctions turns DTime into the device's time value as a double. The
                // SDK takes an int, so the cast drops any fractional part; a value of 1.7 would be
                // sent as 1.
                double SupremaTime = 0;
                // A conversion failure has its own catch. It closes the open connection and
                // reports ErrorInSendTimeToDeviceMethod before returning, which the outer catch
                // would not do.
                try
                {
                    DateAndTimeFunctions Date = new DateAndTimeFunctions();
                    SupremaTime = Date.ConvertTypeDateTimeToSupremaTime(DTime);
                }
                catch (Exception ex)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "SendTime", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                    ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.ErrorInSendTimeToDeviceMethod);
                    ConnectionManager.CloseConnection(DeviceID, handel);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                BSSDK.BS_SetTime(handel, (int)SupremaTime);
                if (BSSDK.BS_SetTime(handel, (int)SupremaTime) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_SetTime(handel, (int)SupremaTime) != 0)
                    {
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.ErrorInSendTimeToDeviceMethod);
                        ConnectionManager.CloseConnection(DeviceID, handel);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone);
                ConnectionManager.CloseConnection(DeviceID, handel);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                // The outer catch sets the same ErrorInSendTimeToDeviceMethod code and clears the
                // busy flag. It does not close the connection.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "SendTime", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.ErrorInSendTimeToDeviceMethod);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }
        public bool SendTime(uint DeviceID, DateTime DTime, ref ushort ResultCode)
        {
            // Writes DTime to the device clock over a connection opened with the ReadTime
            // constant. A failed connection keeps the code ConnectToDevice set. Every other
            // failure, whether conversion, SDK or exception, reports
            // ErrorInSendTimeToDeviceMethod.
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                if (!ConnectionManager.ConnectToDevice(DeviceID, Convert.ToInt32(Enums.GeneralConstantValues.ReadTime), ref handel, ref ResultCode))
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                double SupremaTime = 0;
                try
                {
                    DateAndTimeFunctions Date = new DateAndTimeFunctions();
                    SupremaTime = Date.ConvertTypeDateTimeToSupremaTime(DTime);
                }
                catch (Exception ex)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "SendTime", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                    ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.ErrorInSendTimeToDeviceMethod);
                    ConnectionManager.CloseConnection(DeviceID, handel);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                // The retry sends the same int value converted before the one-second pause. The
                // device therefore receives the time as it was at conversion, not a refreshed one.
                if (BSSDK.BS_SetTime(handel, (int)SupremaTime) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_SetTime(handel, (int)SupremaTime) != 0)
                    {
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.ErrorInSendTimeToDeviceMethod);
                        ConnectionManager.CloseConnection(DeviceID, handel);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone);
                ConnectionManager.CloseConnection(DeviceID, handel);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "SendTime", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.ErrorInSendTimeToDeviceMethod);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }
        public bool SendBackGround(uint DeviceID, int backgroundIndex, string Imagepath, ref ushort ResultCode)
        {
            // Uploads the file at Imagepath as background number backgroundIndex through
            // BS_SetBackground. Neither the path nor the index is checked here; both go to the SDK
            // as given.
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                if (!ConnectionManager.ConnectToDevice(DeviceID, Convert.ToInt32(Enums.GeneralConstantValues.ReadTime), ref handel, ref ResultCode))
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                if (BSSDK.BS_SetBackground(handel, backgroundIndex, Imagepath) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_SetBackground(handel, backgroundIndex, Imagepath) != 0)
                    {
                        // On the second failure this method closes the connection and clears the
                        // flag before setting cannotsendNewImageToDevice. It returns the same
                        // outcome as the other methods.
                        ConnectionManager.CloseConnection(DeviceID, handel);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.cannotsendNewImageToDevice);
                        return false;
                    }
                }
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone);
                ConnectionManager.CloseConnection(DeviceID, handel);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "SendBackGround", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }
        public bool SendBackGround_Slide(uint DeviceID, int ImageIndex, string Imagepath, int NumOfImage, ref ushort ResultCode)
        {
            // Sends one image of a slide show to the device. BS_SetSlideShow takes NumOfImage
            // before ImageIndex, the reverse of this method's parameter order, so the two ints
            // change places at the call. Keep that order when editing it.
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                if (!ConnectionManager.ConnectToDevice(DeviceID, Convert.ToInt32(Enums.GeneralConstantValues.ReadTime), ref handel, ref ResultCode))
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                if (BSSDK.BS_SetSlideShow(handel, NumOfImage, ImageIndex, Imagepath) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_SetSlideShow(handel, NumOfImage, ImageIndex, Imagepath) != 0)
                    {
                        // A failed slide upload reports cannotsendNewImageToDevice, the same code
                        // SendBackGround uses, so callers cannot tell the two apart by code.
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.cannotsendNewImageToDevice);
                        ConnectionManager.CloseConnection(DeviceID, handel);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                ConnectionManager.CloseConnection(DeviceID, handel);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone);
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "SendBackGround_Slide", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }
        public bool ReadLiveCard(uint DeviceID, ref uint CardID, ref int CustomCardID, ref ushort ResultCode)
        {
            // Reads a card identifier from the device into CardID and CustomCardID through
            // BS_ReadCardIDEx. The connection uses the SendCommand constant instead of ReadTime.
            // Both outputs are meaningful only when true is returned.
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                if (!ConnectionManager.ConnectToDevice(DeviceID, Convert.ToInt32(Enums.GeneralConstantValues.SendCommand), ref handel, ref ResultCode))
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                if (BSSDK.BS_ReadCardIDEx(handel, ref CardID, ref CustomCardID) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadCardIDEx(handel, ref CardID, ref CustomCardID) != 0)
                    {
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.ErrorInReadCardIDFromDevice);
                        ConnectionManager.CloseConnection(DeviceID, handel);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                ConnectionManager.CloseConnection(DeviceID, handel);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone);
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "ReadLiveCard", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }
        public bool GetSupremaDeviceDateTime(uint DeviceID, ref DateTime DateTimee, ref ushort ResultCode, bool IsActiveErrorLog = true)
        {
            // Reads the device clock as an int with BS_GetTime and converts it to a local DateTime
            // with DateAndTimeFunctions.ConvertSupremaToLocalTime. IsActiveErrorLog affects only
            // the outer catch; the inner conversion catch always logs.
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                if (!ConnectionManager.ConnectToDevice(DeviceID, Convert.ToInt32(Enums.GeneralConstantValues.ReadTime), ref handel, ref ResultCode))
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                // Currenttime starts at 0 and is filled by BS_GetTime through the ref. It is
                // converted only after one of the two attempts succeeded.
                int Currenttime = 0;
                if (BSSDK.BS_GetTime(handel, ref Currenttime) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_GetTime(handel, ref Currenttime) != 0)
                    {
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.cantCalculateTimeOfDevice);
                        ConnectionManager.CloseConnection(DeviceID, handel);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                // The connection is closed and the busy flag cleared as soon as the raw value is
                // read. The conversion below then runs without holding the device.
                ConnectionManager.CloseConnection(DeviceID, handel);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                try
                {
                    DateAndTimeFunctions DateAndTime = new DateAndTimeFunctions();
                    // The conversion can fail in two ways, a false return or an exception. Both
                    // are reported as errorInConvertDateTime. DateTimee holds a usable value only
                    // on a true return.
                    if (!DateAndTime.ConvertSupremaToLocalTime(Currenttime, ref DateTimee))
                    {
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.errorInConvertDateTime);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "GetSupremaDeviceDateTime", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                    ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.errorInConvertDateTime);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }

                GlobalVariabl.IsSuprema1DevicesBusy = false;
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone);
                return true;
            }
            catch (Exception ex)
            {
                // With IsActiveErrorLog false, an outer exception returns false without a log
                // entry. Callers that poll often can use this to keep the log quiet.
                if (IsActiveErrorLog)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "GetSupremaDeviceDateTime", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                }
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }
        public bool SearchUDP(ref List<DeviceSettingProperties> DeviceList, ref ushort ResultCode)
        {
            // Finds devices on the LAN by broadcast through an internal UDP handle. It builds one
            // DeviceSettingProperties for each device of the five handled types. It uses neither
            // ConnectionManager nor the busy flag. DeviceList must not be null: Clear would throw,
            // and the catch reports cantSearchDevice.
            try
            {
                // The UDP handle goes into the shared handel field. Every per-device config read
                // below and the closing calls use it.
                int SDK_ret = BSSDK.BS_OpenInternalUDP(ref handel);
                if (SDK_ret != 0)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "SearchUDP", new Exception("BS_OpenInternalUDP return Error code: " + SDK_ret), "BSSDK.BS_OpenInternalUDP", EventLogEntryType.Error);
                    ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.cantCreateUDPForSearching);
                    return false;
                }

                // BS_SearchDeviceInLAN fills BIONumOfDevice and the three parallel arrays. It is
                // retried once like the device calls, and a second failure logs the SDK code and
                // closes the socket before returning false.
                if (BSSDK.BS_SearchDeviceInLAN(handel, ref BIONumOfDevice, DeviceIDs, DeviceTypes, DeviceAddrs) != 0)
                {
                    Thread.Sleep(1000);
                    SDK_ret = BSSDK.BS_SearchDeviceInLAN(handel, ref BIONumOfDevice, DeviceIDs, DeviceTypes, DeviceAddrs);
                    if (SDK_ret != 0)
                    {
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "SearchUDP", new Exception("BS_SearchDeviceInLAN return Error code: " + SDK_ret), "BSSDK.BS_SearchDeviceInLAN", EventLogEntryType.Error);
                        BSSDK.BS_CloseSocket(handel);
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.cantSearchDevice);
                        return false;
                    }
                }
                // DeviceList is emptied only after the search succeeded. A failed search therefore
                // leaves the caller's earlier list in place.
                DeviceList.Clear();
                // Finding nothing still counts as a successful search: true is returned with
                // CantFoundDevice as the code and an empty list.
                if (BIONumOfDevice == 0)
                {
                    ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.CantFoundDevice);
                    return true;
                }
                // Devices whose type matches none of the five branches below add no entry.
                // DeviceList.Count can therefore be smaller than BIONumOfDevice.
                for (int i = 0; i <= BIONumOfDevice - 1; i++)
                {
                    BioDeviceIP = "";
                    BioDeviceIP = BioDeviceIP + ((DeviceAddrs[i] & 0xFF).ToString() + ".");
                    BioDeviceIP = BioDeviceIP + ((DeviceAddrs[i] >> 8) & 0xFF).ToString() + ".";
                    BioDeviceIP = BioDeviceIP + ((DeviceAddrs[i] >> 16) & 0xFF).ToString() + ".";
                    BioDeviceIP = BioDeviceIP + ((DeviceAddrs[i] >> 24) & 0xFF).ToString();

                    DeviceSettingProperties Stsetting = new DeviceSettingProperties();
                    // Only this branch calls BS_SetDeviceID on the UDP handle before reading the
                    // config. It passes the device's ID and the BSL type index.
                    if (DeviceTypes[i] == Convert.ToInt32(Enums.DeviceType.BSL))
                    {
                        BSSDK.BS_SetDeviceID(handel, DeviceIDs[i], Convert.ToInt32(Enums.DeviceType.BSL));

                        // The settings object starts with the dotted address, the ID and the
                        // packed address. ReadUDPConfig fills the rest through the ref, and its
                        // bool decides IsActiveFirmwareUpgrade. If the read fails, the entry is
                        // still added with only those fields set.
                        BioStationSettingList Bst_SL = new BioStationSettingList()
                        {
                            BstIP = BioDeviceIP,
                            BstID = DeviceIDs[i],
                            DevAddress = DeviceAddrs[i]
                        };
                        BioStation BST = new BioStation();
                        if (BST.ReadUDPConfig(handel, ref Bst_SL) == false)
                        {
                            Stsetting.IsActiveFirmwareUpgrade = false;
                        }
                        else
                        {
                            Stsetting.IsActiveFirmwareUpgrade = true;
                        }
                        Stsetting.DevBoardVer = Bst_SL.BstBoardVer;
                        Stsetting.DevDHCP = Bst_SL.BstDHCP;
                        Stsetting.DevFWver = Bst_SL.BstFWVersion;
                        Stsetting.DevGateWay = Bst_SL.BstGateway;
                        Stsetting.DevID = Bst_SL.BstID;
                        Stsetting.DevIP = Bst_SL.BstIP;
                        Stsetting.DevKernel = Bst_SL.BstKernelVer;
                        Stsetting.DevLang = Bst_SL.BstLanguage;
                        Stsetting.DevMAC = Bst_SL.BstMAC;
                        Stsetting.DevMaxConn = Bst_SL.BstMaxConn;
                        Stsetting.DevName = "Biostation";
                        Stsetting.DevPort = Bst_SL.BstPort;
                        Stsetting.DevProductVer = Bst_SL.BstProductName;
                        Stsetting.DevServerIP = Bst_SL.BstServerIP;
                        Stsetting.DevServerPort = Bst_SL.BstServerPort;
                        Stsetting.DevSubNet = Bst_SL.BstSubnetMask;
                        Stsetting.DevSynctime = Bst_SL.BstSynchTime;
                        Stsetting.DevUseServer = Bst_SL.BstUseServer;
                        Stsetting.DevType = Enums.DeviceType.BSL;
                        DeviceList.Add(Stsetting);
                        continue;
                    }
                    if (DeviceTypes[i] == Convert.ToInt32(Enums.DeviceType.BAZ_00))
                    {
                        // Same pattern for this type: seed the settings, read the config over UDP,
                        // copy the fields, add the entry.
                        BioStationT2 BSt_T2 = new BioStationT2();
                        BioStationT2SettingList Bst_T2SL = new BioStationT2SettingList()
                        {
                            DevIP = BioDeviceIP,
                            DevID = DeviceIDs[i],
                            DevAddress = DeviceAddrs[i]
                        };
                        if (BSt_T2.ReadUDPConfig(handel, ref Bst_T2SL) == false)
                        {
                            Stsetting.IsActiveFirmwareUpgrade = false;
                        }
                        else
                        {
                            Stsetting.IsActiveFirmwareUpgrade = true;
                        }
                        Stsetting.DevBoardVer = Bst_T2SL.BoardVer;
                        Stsetting.DevDHCP = Bst_T2SL.DHCP;
                        Stsetting.DevFWver = Bst_T2SL.FWVersion;
                        Stsetting.DevGateWay = Bst_T2SL.Gateway;
                        Stsetting.DevID = Bst_T2SL.DevID;
                        Stsetting.DevIP = Bst_T2SL.DevIP;
                        Stsetting.DevKernel = Bst_T2SL.KernelVer;
                        Stsetting.DevLang = Bst_T2SL.DisplayConfig_Language;
                        Stsetting.DevMAC = Bst_T2SL.MAC;
                        Stsetting.DevMaxConn = Bst_T2SL.MaxConn;
                        Stsetting.DevName = "BiostationT2";
                        // This settings type keeps the port unsigned, hence the cast to int for
                        // DevPort.
                        Stsetting.DevPort = (int)Bst_T2SL.Port;
                        Stsetting.DevProductVer = Bst_T2SL.ProductName;
                        Stsetting.DevServerIP = Bst_T2SL.ServerIP;
                        Stsetting.DevServerPort = Bst_T2SL.ServerPort;
                        Stsetting.DevSubNet = Bst_T2SL.SubnetMask;
                        Stsetting.DevSynctime = Bst_T2SL.SynchTime;
                        Stsetting.DevType = Enums.DeviceType.BAZ_00;
                        Stsetting.DevUseServer = Bst_T2SL.UseServer;
                        DeviceList.Add(Stsetting);
                        continue;
                    }
                    if (DeviceTypes[i] == Convert.ToInt32(Enums.DeviceType.BEPlus))
                    {
                        BioEntry BEP = new BioEntry();
                        BEPsettings BEP_Setting = new BEPsettings()
                        {
                            BEP_IP = BioDeviceIP,
                            BEP_ID = DeviceIDs[i],
                            DevAddress = DeviceAddrs[i]
                        };
                        // BioEntry reads its config through ReadUdpConfig on the same UDP handle.
                        // The bool it returns only briefly decides IsActiveFirmwareUpgrade.
                        if (BEP.ReadUdpConfig(handel, ref BEP_Setting) == false)
                        {
                            Stsetting.IsActiveFirmwareUpgrade = false;
                        }
                        else
                        {
                            Stsetting.IsActiveFirmwareUpgrade = true;
                        }
                        Stsetting.DevBoardVer = BEP_Setting.BEP_BoardVersion;
                        Stsetting.DevDHCP = BEP_Setting.BEP_useDHCP;
                        Stsetting.DevFWver = BEP_Setting.BEP_FWVersion;
                        Stsetting.DevGateWay = BEP_Setting.BEP_gateway;
                        Stsetting.DevID = BEP_Setting.BEP_ID;
                        Stsetting.DevIP = BEP_Setting.BEP_IP;
                        Stsetting.DevKernel = BEP_Setting.BEP_KernelVersion;
                        Stsetting.DevLang = BEP_Setting.BEP_Language;
                        Stsetting.DevMAC = BEP_Setting.BEP_Mac;
                        Stsetting.DevMaxConn = BEP_Setting.BEP_MaxConn;
                        Stsetting.DevName = "BioEntry";
                        Stsetting.DevPort = BEP_Setting.BEP_Port;
                        Stsetting.DevProductVer = BEP_Setting.BEP_ProductNamee;
                        Stsetting.DevServerIP = BEP_Setting.BEP_ServerIP;
                        // The BioEntry settings keep the server port signed, so it is cast to uint
                        // for DevServerPort.
                        Stsetting.DevServerPort = (uint)BEP_Setting.BEP_ServerPort;
                        Stsetting.DevSubNet = BEP_Setting.BEP_SubnetMask;
                        Stsetting.DevSynctime = BEP_Setting.BEP_synchTime;
                        Stsetting.DevType = Enums.DeviceType.BEPlus;
                        Stsetting.DevUseServer = BEP_Setting.BEP_UseServer;
                        // This later assignment replaces the value chosen from ReadUdpConfig's
                        // result, so BioEntry entries always end up with IsActiveFirmwareUpgrade
                        // set to true.
                        Stsetting.IsActiveFirmwareUpgrade = true;
                        DeviceList.Add(Stsetting);
                        continue;
                    }
                    if (DeviceTypes[i] == Convert.ToInt32(Enums.DeviceType.BLN))
                    {
                        BioLiteNet BL_Net = new BioLiteNet();
                        BLNsettingsList BLNs = new BLNsettingsList()
                        {
                            IP = BioDeviceIP,
                            ID = DeviceIDs[i],
                            DevAddress = DeviceAddrs[i]
                        };
                        // BioLiteNet.ReadUdpConfig receives the handle by ref, unlike the other
                        // readers. Any value it writes back becomes the handle for the rest of the
                        // loop and for the closing calls.
                        if (BL_Net.ReadUdpConfig(ref handel, ref BLNs) == false)
                        {
                            Stsetting.IsActiveFirmwareUpgrade = false;
                        }
                        else
                        {
                            Stsetting.IsActiveFirmwareUpgrade = true;
                        }
                        Stsetting.DevBoardVer = BLNs.BoardVersion;
                        Stsetting.DevDHCP = BLNs.useDHCP;
                        Stsetting.DevFWver = BLNs.FWVersion;
                        Stsetting.DevGateWay = BLNs.gateway;
                        Stsetting.DevID = BLNs.ID;
                        Stsetting.DevIP = BLNs.IP;
                        Stsetting.DevKernel = BLNs.KernelVersion;
                        Stsetting.DevLang = BLNs.Language;
                        Stsetting.DevMAC = BLNs.MacAddress;
                        Stsetting.DevMaxConn = BLNs.MaxConn;
                        Stsetting.DevName = "BioLiteNet";
                        Stsetting.DevPort = BLNs.Port;
                        Stsetting.DevProductVer = BLNs.ProductNamee;
                        Stsetting.DevServerIP = BLNs.ServerIP;
                        Stsetting.DevServerPort = (uint)BLNs.ServerPort;
                        Stsetting.DevSubNet = BLNs.SubnetMask;
                        Stsetting.DevSynctime = BLNs.synchTime;
                        Stsetting.DevType = Enums.DeviceType.BLN;
                        Stsetting.DevUseServer = BLNs.UseServer;
                        // As in the BioEntry branch, this sets IsActiveFirmwareUpgrade to true
                        // whatever ReadUdpConfig returned.
                        Stsetting.IsActiveFirmwareUpgrade = true;
                        DeviceList.Add(Stsetting);
                        continue;
                    }
                    if (DeviceTypes[i] == Convert.ToInt32(Enums.DeviceType.FES))
                    {
                        FaceStation FST = new FaceStation();
                        FstSettingsList FStation = new FstSettingsList()
                        {
                            FST_DeviceIP = BioDeviceIP,
                            DevAddress = DeviceAddrs[i],
                            FST_ID = DeviceIDs[i]
                        };
                        // FaceStation reads its config through ReadUDPConfig on the shared handle,
                        // seeded with the address, ID and packed address like the other types.
                        if (FST.ReadUDPConfig(handel, ref FStation) == false)
                        {
                            Stsetting.IsActiveFirmwareUpgrade = false;
                        }
                        else
                        {
                            Stsetting.IsActiveFirmwareUpgrade = true;
                        }
                        Stsetting.DevBoardVer = FStation.FST_BoardVersion;
                        Stsetting.DevDHCP = FStation.FST_DHCP;
                        Stsetting.DevFWver = FStation.FST_FWVersion;
                        Stsetting.DevGateWay = FStation.FST_gateway;
                        Stsetting.DevID = FStation.FST_ID;
                        Stsetting.DevIP = FStation.FST_DeviceIP;
                        Stsetting.DevKernel = FStation.FST_KernelVersion;
                        Stsetting.DevLang = FStation.FST_Language;
                        Stsetting.DevMAC = FStation.FST_MAC;
                        Stsetting.DevMaxConn = FStation.FST_MaxConnection;
                        Stsetting.DevName = "FaceStation";
                        Stsetting.DevPort = (int)FStation.FST_Port;
                        Stsetting.DevProductVer = FStation.FST_ProductNamee;
                        Stsetting.DevServerIP = FStation.FST_ServerIP;
                        Stsetting.DevServerPort = FStation.FST_ServerPort;
                        Stsetting.DevSubNet = FStation.FST_SubnetMask;
                        Stsetting.DevSynctime = FStation.FST_SynvTimeWithServer;
                        Stsetting.DevType = Enums.DeviceType.FES;
                        Stsetting.DevUseServer = FStation.FST_UseServer;
                        // IsActiveFirmwareUpgrade is again set to true after the copies, so the
                        // value chosen from ReadUDPConfig's result does not survive for
                        // FaceStation entries.
                        Stsetting.IsActiveFirmwareUpgrade = true;
                        DeviceList.Add(Stsetting);
                        continue;
                    }
                }

                // The socket is closed first and then the internal UDP handle. The result of the
                // UDP close goes into the result field and does not affect the return value.
                BSSDK.BS_CloseSocket(handel);
                result = BSSDK.BS_CloseInternalUDP(ref handel);
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone);
                return true;
            }
            catch (Exception ex)
            {
                // On an exception both closes run on whatever handel holds at that moment, and the
                // code becomes cantSearchDevice.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "SearchUDP", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                BSSDK.BS_CloseSocket(handel);
                BSSDK.BS_CloseInternalUDP(ref handel);
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.cantSearchDevice);
                return false;
            }
        }
        public bool SearchTCP(string FromIPrange123, string FromIPrange4, string ToIPrange, int Port, ref byte NumOfDevice, ref List<DeviceSettingProperties> AllDeviceList, ref ushort ResultCode)
        {
            // Scans an IPv4 range one address at a time. For each address it pings, opens a socket
            // on Port, reads the device ID and type, closes the socket, then passes the address to
            // the type's own settings reader. FromIPrange123 is joined directly to the last-octet
            // number, so it must end with its dot. With FromIPrange4 "20" and ToIPrange "22", the
            // scan probes prefix+20, prefix+21 and prefix+22.
            try
            {
                AllDeviceList.Clear();
                // Both ends of the range are parsed with Convert.ToInt32, and text that is not a
                // number throws into the outer catch with CantFoundDevice. The range includes both
                // ends. A start above the end runs no iterations and also ends in CantFoundDevice.
                int FirstIPToPing = Convert.ToInt32(FromIPrange4);
                int EndIPToPing = Convert.ToInt32(ToIPrange);

                for (int j = FirstIPToPing; j <= EndIPToPing; j++)
                {
                    try
                    {
                        // Unreachable addresses are skipped. The ERR_IP_ADDRESS_WAS_NOT_FOUND
                        // written here never reaches the caller, because the code is overwritten
                        // after the loop in every case.
                        if (!SomUseFullFunctions.Ping(FromIPrange123 + j.ToString(), 10))
                        {
                            ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.ERR_IP_ADDRESS_WAS_NOT_FOUND);
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "SearchTCP", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.ERR_IP_ADDRESS_WAS_NOT_FOUND);
                        continue;
                    }


                    // One new entry for each address that answered the ping. Its fields start at
                    // their defaults until a settings read fills them.
                    DeviceSettingProperties AllDevice = new DeviceSettingProperties();

                    int SocketHandle = -1;
                    int SDK_ret;
                    try
                    {
                        // An address whose socket will not open is logged with the SDK code and
                        // skipped, with no retry.
                        SDK_ret = BSSDK.BS_OpenSocket(FromIPrange123 + j.ToString(), Convert.ToInt32(Port), ref SocketHandle);
                        if (SDK_ret == 0)
                        {

                            uint SupremaID = 0;
                            Enums.DeviceType DevType;
                            int DevIndex = -1;
                            // The device ID and type index are read on this short-lived socket,
                            // which is closed before the type-specific reader runs. Each reader
                            // receives the IP, ID and Port instead of a handle.
                            SDK_ret = BSSDK.BS_GetDeviceID(SocketHandle, ref SupremaID, ref DevIndex);
                            SDK_ret = BSSDK.BS_SetDeviceID(SocketHandle, SupremaID, DevIndex);
                            BSSDK.BS_CloseSocket(SocketHandle);
                            // The SDK's type index is cast to Enums.DeviceType. A value that
                            // matches none of the five cases falls through the switch and adds no
                            // entry.
                            DevType = (Enums.DeviceType)DevIndex;
                            // DevIP is set before the switch. When a settings read fails, the
                            // device is still listed with its address and everything else at
                            // defaults.
                            AllDevice.DevIP = FromIPrange123 + j.ToString();
                            switch (DevType)
                            {
                                case Enums.DeviceType.BSL:
                                    BioStationSettingList BIoStationSettins = new BioStationSettingList();
                                    BioStation BioStationDevice = new BioStation();

                                    BIoStationSettins.BstID = SupremaID;
                                    BIoStationSettins.BstIP = FromIPrange123 + j.ToString();
                                    BIoStationSettins.BstPort = Port;

                                    // GetSettingsFromDeviceDuringSearch also writes ResultCode by
                                    // ref. Those interim codes are replaced after the loop.
                                    if (BioStationDevice.GetSettingsFromDeviceDuringSearch(ref BIoStationSettins, ref ResultCode))
                                    {
                                        AllDevice.DevBoardVer = BIoStationSettins.BstBoardVer;
                                        AllDevice.DevDHCP = BIoStationSettins.BstDHCP;
                                        AllDevice.DevFWver = BIoStationSettins.BstFWVersion;
                                        AllDevice.DevGateWay = BIoStationSettins.BstGateway;
                                        AllDevice.DevID = BIoStationSettins.BstID;
                                        AllDevice.DevIP = BIoStationSettins.BstIP;
                                        AllDevice.DevKernel = BIoStationSettins.BstKernelVer;
                                        AllDevice.DevLang = BIoStationSettins.BstLanguage;
                                        AllDevice.DevMAC = BIoStationSettins.BstMAC;
                                        AllDevice.DevMaxConn = BIoStationSettins.BstMaxConn;
                                        AllDevice.DevName = "Biostation";
                                        AllDevice.DevPort = BIoStationSettins.BstPort;
                                        AllDevice.DevProductVer = BIoStationSettins.BstProductName;
                                        AllDevice.DevServerIP = BIoStationSettins.BstServerIP;
                                        AllDevice.DevServerPort = BIoStationSettins.BstServerPort;
                                        AllDevice.DevSubNet = BIoStationSettins.BstSubnetMask;
                                        AllDevice.DevSynctime = BIoStationSettins.BstSynchTime;
                                        AllDevice.DevType = Enums.DeviceType.BSL;
                                        AllDevice.DevUseServer = BIoStationSettins.BstUseServer;
                                        AllDevice.IsActiveFirmwareUpgrade = true;
                                    }
                                    AllDeviceList.Add(AllDevice);
                                    break;

                                case Enums.DeviceType.BLN:
                                    BLNsettingsList BLNs = new BLNsettingsList();
                                    BioLiteNet BL_Net = new BioLiteNet();

                                    BLNs.ID = SupremaID;
                                    BLNs.IP = FromIPrange123 + j.ToString();
                                    BLNs.Port = Port;
                                    // The BioLiteNet reader fills BLNs through the ref. Its server
                                    // port is cast to uint when copied.
                                    if (BL_Net.GetSettingsFromDeviceDuringSearch(ref BLNs, ref ResultCode))
                                    {
                                        AllDevice.DevBoardVer = BLNs.BoardVersion;
                                        AllDevice.DevDHCP = BLNs.useDHCP;
                                        AllDevice.DevFWver = BLNs.FWVersion;
                                        AllDevice.DevGateWay = BLNs.gateway;
                                        AllDevice.DevID = BLNs.ID;
                                        AllDevice.DevIP = BLNs.IP;
                                        AllDevice.DevKernel = BLNs.KernelVersion;
                                        AllDevice.DevLang = BLNs.Language;
                                        AllDevice.DevMAC = BLNs.MacAddress;
                                        AllDevice.DevMaxConn = BLNs.MaxConn;
                                        AllDevice.DevName = "BioLiteNet";
                                        AllDevice.DevPort = BLNs.Port;
                                        AllDevice.DevProductVer = BLNs.ProductNamee;
                                        AllDevice.DevServerIP = BLNs.ServerIP;
                                        AllDevice.DevServerPort = (uint)BLNs.ServerPort;
                                        AllDevice.DevSubNet = BLNs.SubnetMask;
                                        AllDevice.DevSynctime = BLNs.synchTime;
                                        AllDevice.DevType = Enums.DeviceType.BLN;
                                        AllDevice.DevUseServer = BLNs.UseServer;
                                        AllDevice.IsActiveFirmwareUpgrade = true;
                                    }
                                    AllDeviceList.Add(AllDevice);
                                    break;

                                case Enums.DeviceType.BEPlus:
                                    BioEntry BE = new BioEntry();
                                    BEPsettings Setting4 = new BEPsettings();

                                    Setting4.BEP_ID = SupremaID;
                                    Setting4.BEP_IP = FromIPrange123 + j.ToString();
                                    Setting4.BEP_Port = Port;

                                    // For this type the reader is GetSettingsFromDevice rather
                                    // than a DuringSearch variant. It is seeded the same way with
                                    // ID, IP and Port.
                                    if (BE.GetSettingsFromDevice(ref Setting4, ref ResultCode))
                                    {
                                        AllDevice.DevBoardVer = Setting4.BEP_BoardVersion;
                                        AllDevice.DevDHCP = Setting4.BEP_useDHCP;
                                        AllDevice.DevFWver = Setting4.BEP_FWVersion;
                                        AllDevice.DevGateWay = Setting4.BEP_gateway;
                                        AllDevice.DevID = Setting4.BEP_ID;
                                        AllDevice.DevIP = Setting4.BEP_IP;
                                        AllDevice.DevKernel = Setting4.BEP_KernelVersion;
                                        AllDevice.DevLang = Setting4.BEP_Language;
                                        AllDevice.DevMAC = Setting4.BEP_Mac;
                                        AllDevice.DevMaxConn = Setting4.BEP_MaxConn;
                                        AllDevice.DevName = "BioEntry";
                                        AllDevice.DevPort = Setting4.BEP_Port;
                                        AllDevice.DevProductVer = Setting4.BEP_ProductNamee;
                                        AllDevice.DevServerIP = Setting4.BEP_ServerIP;
                                        AllDevice.DevServerPort = (uint)Setting4.BEP_ServerPort;
                                        AllDevice.DevSubNet = Setting4.BEP_SubnetMask;
                                        AllDevice.DevSynctime = Setting4.BEP_synchTime;
                                        AllDevice.DevType = Enums.DeviceType.BEPlus;
                                        AllDevice.DevUseServer = Setting4.BEP_UseServer;
                                        AllDevice.IsActiveFirmwareUpgrade = true;
                                    }
                                    AllDeviceList.Add(AllDevice);
                                    break;

                                case Enums.DeviceType.BAZ_00:
                                    BioStationT2SettingList BST = new BioStationT2SettingList();
                                    BioStationT2 BST2 = new BioStationT2();

                                    BST.DevID = SupremaID;
                                    BST.DevIP = FromIPrange123 + j.ToString();
                                    // This settings type keeps the port unsigned, so Port is cast
                                    // in and cast back to int for DevPort.
                                    BST.Port = (uint)Port;
                                    if (BST2.GetSettingsFromDeviceDuringSearch(ref BST, ref ResultCode))
                                    {
                                        AllDevice.DevBoardVer = BST.BoardVer;
                                        AllDevice.DevDHCP = BST.DHCP;
                                        AllDevice.DevFWver = BST.FWVersion;
                                        AllDevice.DevGateWay = BST.Gateway;
                                        AllDevice.DevID = BST.DevID;
                                        AllDevice.DevIP = BST.DevIP;
                                        AllDevice.DevKernel = BST.KernelVer;
                                        AllDevice.DevLang = BST.DisplayConfig_Language;
                                        AllDevice.DevMAC = BST.MAC;
                                        AllDevice.DevMaxConn = BST.MaxConn;
                                        AllDevice.DevName = "BiostationT2";
                                        AllDevice.DevPort = (int)BST.Port;
                                        AllDevice.DevProductVer = BST.ProductName;
                                        AllDevice.DevServerIP = BST.ServerIP;
                                        AllDevice.DevServerPort = BST.ServerPort;
                                        AllDevice.DevSubNet = BST.SubnetMask;
                                        AllDevice.DevSynctime = BST.SynchTime;
                                        AllDevice.DevType = Enums.DeviceType.BAZ_00;
                                        AllDevice.DevUseServer = BST.UseServer;
                                        AllDevice.IsActiveFirmwareUpgrade = true;
                                    }
                                    AllDeviceList.Add(AllDevice);
                                    break;

                                case Enums.DeviceType.FES:
                                    FstSettingsList FST = new FstSettingsList();
                                    FaceStation FST2 = new FaceStation();

                                    FST.FST_ID = SupremaID;
                                    FST.FST_DeviceIP = FromIPrange123 + j.ToString();
                                    // The FaceStation settings also keep the port unsigned, hence
                                    // the same casts in both directions.
                                    FST.FST_Port = (uint)Port;
                                    if (FST2.GetSettingsFromDeviceDuringSearch(ref FST, ref ResultCode))
                                    {
                                        AllDevice.DevBoardVer = FST.FST_BoardVersion;
                                        AllDevice.DevDHCP = FST.FST_DHCP;
                                        AllDevice.DevFWver = FST.FST_FWVersion;
                                        AllDevice.DevGateWay = FST.FST_gateway;
                                        AllDevice.DevID = FST.FST_ID;
                                        AllDevice.DevIP = FST.FST_DeviceIP;
                                        AllDevice.DevKernel = FST.FST_KernelVersion;
                                        AllDevice.DevLang = FST.FST_Language;
                                        AllDevice.DevMAC = FST.FST_MAC;
                                        AllDevice.DevMaxConn = FST.FST_MaxConnection;
                                        AllDevice.DevName = "FaceStation";
                                        AllDevice.DevPort = (int)FST.FST_Port;
                                        AllDevice.DevProductVer = FST.FST_ProductNamee;
                                        AllDevice.DevServerIP = FST.FST_ServerIP;
                                        AllDevice.DevServerPort = FST.FST_ServerPort;
                                        AllDevice.DevSubNet = FST.FST_SubnetMask;
                                        AllDevice.DevSynctime = FST.FST_SynvTimeWithServer;
                                        AllDevice.DevType = Enums.DeviceType.FES;
                                        AllDevice.DevUseServer = FST.FST_UseServer;
                                        AllDevice.IsActiveFirmwareUpgrade = true;
                                    }
                                    AllDeviceList.Add(AllDevice);
                                    break;
                            }
                        }
                        else
                        {
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "SearchTCP", new Exception("Open socket method return error value:" + SDK_ret), "BSSDK.BS_OpenSocket", EventLogEntryType.Error);
                        }


                    }
                    catch (Exception ex)
                    {
                        // An exception for one address is logged and BS_CloseSocket is called on
                        // the SocketHandle value held at that point, which is -1 when the open did
                        // not set it. The scan then moves on to the next address.
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "SearchTCP", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                        BSSDK.BS_CloseSocket(SocketHandle);
                        continue;
                    }


                }
                // NumOfDevice is a byte, so the count wraps above 255. A scan from 0 to 255 with a
                // device on every address would report 0. When nothing is found, NumOfDevice is
                // left untouched and false is returned.
                if (AllDeviceList.Count > 0)
                {
                    NumOfDevice = (byte)AllDeviceList.Count;
                    ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone);
                    return true;
                }
                else
                {
                    ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.CantFoundDevice);
                    return false;
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "SearchTCP", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.CantFoundDevice);
                return false;
            }
        }
        public bool UpgradeFirmWare(uint DeviceID, string FilePath, ref ushort ResultCode)
        {
            // Sends the firmware file at FilePath to a device reached through ConnectionManager. A
            // return of 0 or -105 from BS_UpgradeEx counts as done. Any other value is retried
            // once after a second; if it repeats, it is logged with the SDK code and reported as
            // cantUpgradeFirmwareVersion.
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                if (!ConnectionManager.ConnectToDevice(DeviceID, Convert.ToInt32(Enums.GeneralConstantValues.ReadTime), ref handel, ref ResultCode))
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }

                var SDK_ret = BSSDK.BS_UpgradeEx(handel, FilePath);
                if (SDK_ret != -105 && SDK_ret != 0)
                {
                    Thread.Sleep(1000);
                    SDK_ret = BSSDK.BS_UpgradeEx(handel, FilePath);
                    if (SDK_ret != -105 && SDK_ret != 0)
                    {
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "UpgradeFirmWare", new Exception("Upgrade firmware return error with code: " + SDK_ret), "BSSDK.BS_UpgradeEx", EventLogEntryType.Error);
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.cantUpgradeFirmwareVersion);
                        ConnectionManager.CloseConnection(DeviceID, handel);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone);
                ConnectionManager.CloseConnection(DeviceID, handel);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "UpgradeFirmWare", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }

        }
        public bool UpgradeFirmWare(uint DeviceID, string FilePath, string IP, int Port, ref ushort ResultCode)
        {
            // Reaches the device by IP and Port with its own socket instead of ConnectionManager.
            // It pings, opens the socket with one retry, reads the device ID and type, sets them
            // with BS_SetDeviceID, disables the device, then upgrades. The DeviceID argument is
            // replaced by the ID the device reports before it is used.
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;

                try
                {
                    // A failed ping and a ping that throws both end here with
                    // ERR_IP_ADDRESS_WAS_NOT_FOUND, before any socket is opened.
                    if (!SomUseFullFunctions.Ping(IP, 10))
                    {
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.ERR_IP_ADDRESS_WAS_NOT_FOUND);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "UpgradeFirmWare", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                    ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.ERR_IP_ADDRESS_WAS_NOT_FOUND);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }

                // The socket handle goes into the shared handel field. If both open attempts fail,
                // ERR_OPERATION_FAILED is reported with nothing to close.
                if (BSSDK.BS_OpenSocket(IP, Port, ref handel) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_OpenSocket(IP, Port, ref handel) != 0)
                    {
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.ERR_OPERATION_FAILED);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                int DeviceType = -1;

                // A failure to read the ID or to set it closes the socket. Both steps report
                // ERR_GETTING_DEVICE_ID.
                if (BSSDK.BS_GetDeviceID(handel, ref DeviceID, ref DeviceType) != 0)
                {
                    BSSDK.BS_CloseSocket(handel);
                    ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.ERR_GETTING_DEVICE_ID);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }

                if (BSSDK.BS_SetDeviceID(handel, DeviceID, DeviceType) != 0)
                {
                    BSSDK.BS_CloseSocket(handel);
                    ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.ERR_GETTING_DEVICE_ID);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }


                // BS_Disable is called with 30 as its second argument before the upgrade. Its
                // return value does not affect the outcome.
                BSSDK.BS_Disable(handel, 30);

                // In this overload only a -105 return counts as done. Any other value, 0 included,
                // is retried once and then reported as cantUpgradeFirmwareVersion.
                var SDK_ret = BSSDK.BS_UpgradeEx(handel, FilePath);
                if (SDK_ret != -105)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_UpgradeEx(handel, FilePath) != -105)
                    {
                        ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.cantUpgradeFirmwareVersion);
                        BSSDK.BS_CloseSocket(handel);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }

                // Every non-exception path after the socket opened closes it with BS_CloseSocket
                // directly, because ConnectionManager was not used here.
                BSSDK.BS_CloseSocket(handel);
                ResultCode = Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "UpgradeFirmWare", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }

        }
        public bool DeleteMultiUsers(uint DeviceID, List<ulong> UsersList, ref Enums.ServerResultCode ResultCode)
        {
            // Removes a batch of users from the device in one SDK call and reports through
            // Enums.ServerResultCode. On a failed connection, the ushort code from ConnectToDevice
            // is cast into that enum by numeric value.
            try
            {
                ushort RC = 0;
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                if (!ConnectionManager.ConnectToDevice(DeviceID, Convert.ToInt32(Enums.GeneralConstantValues.ReadTime), ref handel, ref RC))
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    ResultCode = (Enums.ServerResultCode)RC;
                    return false;
                }
                // IDs arrive as ulong but the SDK takes uint. Convert.ToUInt32 throws
                // OverflowException for any ID above 4294967295, for example 4294967296. That ends
                // in the catch with false and ResultCode unchanged.
                var listOfUint = UsersList.ConvertAll(i => Convert.ToUInt32(i));
                // UsersList.Count equals the array length because ConvertAll maps one to one. The
                // retry builds a new array from the same list with ToArray.
                if (BSSDK.BS_DeleteMultipleUsers(handel, UsersList.Count, listOfUint.ToArray()) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_DeleteMultipleUsers(handel, UsersList.Count, listOfUint.ToArray()) != 0)
                    {
                        ConnectionManager.CloseConnection(DeviceID, handel);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        ResultCode = Enums.ServerResultCode.SupremaUnableToDeleteMultipleUsers;
                        return false;
                    }
                }
                ResultCode = Enums.ServerResultCode.OperationSuccessfullyDone;
                ConnectionManager.CloseConnection(DeviceID, handel);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                // The catch logs and clears the busy flag but leaves ResultCode as the caller
                // passed it or as the connection step set it.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaEncryptionLayer, "DeleteMultiUsers", ex, "BiostarSDKCommonMethods", EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }

        }
        #endregion




    }
}
