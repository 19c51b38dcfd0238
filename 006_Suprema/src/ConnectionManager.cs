/*
 * Opens and releases sessions with access-control devices through the BSSDK library, finding each
 * device by ID in the shared GlobalVariabl.DeviceList. ConnectToDevice checks that the device is
 * known and answers a ping. It then either opens a socket (Default and SupremaType00) or reuses a
 * handle stored in Suprema1TypeBdeviceList (SupremaType01), may disable the device, and reports
 * failures through ResultCode. CloseConnection is the matching call: it re-enables the device and
 * closes the socket only in the modes where ConnectToDevice opened one.
 */
using System;
using AccessControlCommon;
using System.Net.Sockets;
using System.Diagnostics;
using System.Threading;
using AccessControlEnums;
using DAL;

namespace Suprema
{
    public static class ConnectionManager
    {
        //اتصال به دستگاه موردنظر 
        public static bool ConnectToDevice(uint DevID, int DisableTime, ref int H, ref ushort ResultCode)
        {
            try
            {
                AccessControlViewModel.Device_DB device = GlobalVariabl.DeviceList.Find(x => x.Id == DevID);
                if (device == null)
                {
                    ResultCode = 79;//<summary>دستگاه یافت نشد. امکان ادامه عملیات وجود ندارد</summary>					
                    return false;
                }
                try
                {
                    // A device that fails the ping gets code 66 and also clears the shared
                    // IsSuprema1DevicesBusy flag. A ping that throws returns the same code without
                    // touching the flag.
                    if (!SomUseFullFunctions.Ping(device.Ip, 10))
                    {
                        ResultCode = 66;
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                catch (Exception)
                {
                    ResultCode = 66;//<summary>دستگاه آمادگی در مدت زمان مشخّص پاسخگویی نداشت</summary>					
                    return false;
                }
                int retVal = 0;
                int ID = 0;

                switch (device.CollectMode)
                {
                    case Enums.DeviceCollectingDirection.Default:
                    case Enums.DeviceCollectingDirection.SupremaType00:
                        #region Get Handle
                        retVal = BSSDK.BS_OpenSocket(device.Ip, device.Port, ref H);
                        if (retVal != (int)BSSDK.RESULT.BS_SDK_SUCCESS)
                        {
                            // The socket open is retried once after a one-second pause. If the
                            // second attempt also fails, the method sets code 1 and logs the IP
                            // and port.
                            Thread.Sleep(1000);
                            retVal = BSSDK.BS_OpenSocket(device.Ip, device.Port, ref H);
                            if (retVal != (int)BSSDK.RESULT.BS_SDK_SUCCESS)
                            {
                                ResultCode = 1;//<!--اتصال به دستگاه به مشکل برخوردم-->
                                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DeviceComunicatinLayer, "ConnectToDevice", new Exception("CannotOpenSocketToSupremaDevice. Error Code: " + retVal.ToString()), "IP: " + device.Ip + " - Port: " + device.Port.ToString(), EventLogEntryType.Error);
                                return false;
                            }
                        }
                        // This overwrites the local DevID with the value the device reports and
                        // fills ID. Both are then passed to BS_SetDeviceID, and if that call fails
                        // the socket is closed and code 2 is set.
                        BSSDK.BS_GetDeviceID(H, ref DevID, ref ID);
                        #endregion

                        #region Set ID
                        if (BSSDK.BS_SetDeviceID(H, DevID, ID) != (int)BSSDK.RESULT.BS_SDK_SUCCESS)
                        {
                            ResultCode = 2;//<!--خطا در انتخاب دستگاه-->
                            BSSDK.BS_CloseSocket(H);
                            return false;
                        }
                        #endregion
                        break;
                    case Enums.DeviceCollectingDirection.SupremaType01:

                        // No socket is opened in this mode; the handle comes from an earlier entry
                        // keyed by the device ID. If there is no entry, the method sets code 475
                        // and calls BS_CloseConnection on the ID.
                        AccessControlViewModel.SupremaTypeBDeviceSettings SupSetting = GlobalVariabl.Suprema1TypeBdeviceList.Find(x => x.ID == DevID);
                        if (SupSetting == null)
                        {
                            BSSDK.BS_CloseConnection(DevID);
                            ResultCode = 475;
                            return false;
                        }
                        H = SupSetting.Handle;
                        break;
                    default:
                        // An unhandled collect mode returns false and leaves ResultCode unchanged.
                        return false;
                }

                #region Enable Device
                // Zero leaves the device enabled. Any other value goes to BS_Disable, and
                // CloseConnection later undoes it with BS_Enable.
                if (DisableTime != 0)
                    BSSDK.BS_Disable(H, DisableTime);
                #endregion

                return true;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and returns false, with ResultCode left as it was.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DeviceComunicatinLayer, "ConnectToDevice", ex, "", EventLogEntryType.Error);
                return false;
            }
        }

        //قطع ارتباط برنامه با دستگاه 
        public static bool CloseConnection(uint DevID, int H)
        {
            AccessControlViewModel.Device_DB device = GlobalVariabl.DeviceList.Find(x => x.Id == DevID);
            if (device == null)
                return false;

            // An unknown device, or a mode not listed here, returns false without enabling the
            // device or closing anything.
            switch (device.CollectMode)
            {
                case Enums.DeviceCollectingDirection.Default:
                case Enums.DeviceCollectingDirection.SupremaType00:
                    BSSDK.BS_Enable(H);//فعال سازی دستگاه پس از فعالیت های آن 
                    BSSDK.BS_CloseSocket(H);
                    return true;
                case Enums.DeviceCollectingDirection.SupremaType01:
                    // The stored handle is not closed here, so it stays usable for the next
                    // ConnectToDevice call in this mode.
                    BSSDK.BS_Enable(H);//فعال سازی دستگاه پس از فعالیت های آن 
                    return true;
            }
            return false;
        }
    }
}
