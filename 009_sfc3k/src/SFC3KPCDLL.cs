using System;
using System.Runtime.InteropServices;

namespace sfc3k
{
    /*
     * ~/dotnet/SFC3KPCDLL/SFC3KPCDLL.cs
     * Protocol: TCP/IP Port:5005
    */
  internal class SFC3KPCDLL {

	/// <summary>
	/// 
	////  Callback function to receive a discovered device
	////  @brief 
	////    The callback function (C#) to receive a device discovered by "DiscoverDevices" method.
	////
	////  @param [in] id
	////    Device ID (1~250)
	////  @param [in] ip
	////    IP address of a device
	////  @param [in] port
	////    TCP port number of a device
	////  @param [in] password
	////    Password of a device
	////  @param [in] pcbtype
	////    PCB type you can use the DLL command "GetPCBVersion"
	////    Bit pattern
	////    31 ~ 16 : New      0
	////    15 ~ 12 : T_TYPE 
	////    11 ~ 8  : D_TYPE
	////    7  ~ 4  : V_TYPE
	////    3  ~ 0  : H_TYPE
	////  @param [in] pcbrev
	////    PCB revision you can use the DLL command "GetPCBVersion"
	////  @param [in] reserved
	////    Reserved parameter for future use.
	/// </summary>
	public delegate void DiscoveredDevice(Int32 id, Int32 ip, Int32 port, Int32 password, Int32 pcbtype, Int32 pcbrev, IntPtr reserved);
	////////////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 
	////  Callback function to receive the log while uploading or downloading
	////  @brief 
	////    The function can receive the progress of "ReadAllEnrollData" and "WirteAllEnrollData".
	////
	////  @param [out] ActionType
	////    Processing type
	////    1: Reading the userinformation and the template, 2: Writing the userinformation and the template
	////  @param [out] Percent
	////    Processing percentage
	////  @param [out] EnrollNumber
	////    User ID
	////    if ActionType is "1" or "2" then EnrollNumber is used as 
	////      0   : Activity start
	////      999 : Activity end
	////
	////    if ActionType is "3" then EnrollNumber is used as
	////      8XYY: FDD.M.NN ( X: Firmware minor version, YYY: Check sum )
	////      9XYY: CICO.T.NN ( X: Firmware minor version, YYY: Check sum )
	////      9999: End
	////      Other: Error code
	////   For detoils of the firmware upgrade procedure, refer to application note page 19~22.
	/// </summary>
	public delegate void EventProcessing(short ActionType, short Percent, int EnrollNumber);

    // VoIP (To communicate with Web Kiosk SC-WB --------------------------------------------------
    public delegate void VoipMessage(int wParam, int lParam);


	// Core API declarations.-------------------------------------------------------------
    // from C++ to C#
    protected delegate void EventProcessingCore(IntPtr context, short ActionType, short Percent, Int32 EnrollNumber);
    protected delegate void DiscoveredDeviceCore(IntPtr context, Int32 id, Int32 ip, Int32 port, Int32 password, Int32 pcbtype, Int32 pcbrev, IntPtr reserved);
    protected delegate void VoipMessageCore(IntPtr context, Int32 wParam, Int32 lParam); // callback

    protected static EventProcessing event_processing;
    /// <summary>
    /// Bridges the native progress callback, which carries a context pointer, to the managed
    /// EventProcessing delegate stored in the static field. There is one shared slot, so the most
    /// recent ReadAllEnrollData, WriteAllEnrollData or FirmwareUpgrade call decides who receives
    /// every event.
    /// </summary>
    protected static void event_processing_core(IntPtr context, short ActionType, short Percent, Int32 EnrollNumber) // how to receive such events
    {
      // A null handler is allowed and just means progress events are dropped.
      if (event_processing != null)
        event_processing(ActionType, Percent, EnrollNumber);
    }

    /// <summary>
    /// The only assignment shown is the null in VoIP_DeInit. VoIP_Init takes a handler but does not
    /// store it here, so voip_message_core forwards nothing until something sets this field.
    /// </summary>
    private static VoipMessage voip_message;

    private static DiscoveredDevice discovered_device;
    /// <summary>
    /// Bridges the native discovery callback to the managed DiscoveredDevice delegate, dropping the
    /// context pointer. DiscoverDevices always passes IntPtr.Zero as that context.
    /// </summary>
    protected static void discovered_device_core(IntPtr context, Int32 id, Int32 ip, Int32 port
      , Int32 password, Int32 pcbtype, Int32 pcbrev, IntPtr reserved) // how to receive such events
    {
      // With no handler registered, discovered devices are ignored.
      if (discovered_device != null)
        discovered_device(id, ip, port, password, pcbtype, pcbrev, reserved);
    }

    /// <summary>
    /// Bridges native intercom messages to the managed VoipMessage delegate. The wParam and lParam
    /// values are forwarded unchanged.
    /// </summary>
    protected static void voip_message_core(IntPtr context, Int32 wParam, Int32 lParam) // how to receive such events
    {
      // voip_message is cleared in VoIP_DeInit, so any message that arrives after that is dropped
      // here.
      if (voip_message != null)
        voip_message(wParam, lParam);
    }

    /// <summary>
    /// Every import returns a Byte status that the wrappers treat as success when it is greater
    /// than 0.
    /// </summary>
    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _GetLastError(IntPtr dwErrorCode);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _ConnectSerial(Int32 dwMachineNumber, Int32 dwCommPort, Int32 dwBaudRate);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _ConnectTcpip(Int32 dwMachineNumber, IntPtr lpszIPAddress, Int32 dwPortNumber, Int32 dwPassWord);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Int32 _ConnectP2p(IntPtr lpszMachineID, IntPtr lpszServerIPAddress, Int32 dwServerPortNumber, Int32 dwPassWord, IntPtr pnError);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern void _Disconnect(Int32 dwMachineNumber);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _EnableDevice(Int32 dwMachineNumber, Byte bFlag);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _GetEnrollData(Int32 dwMachineNumber, Int32 dwEnrollNumber, IntPtr dwEnrollData);

	[DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
	private static extern Byte _GetEnrollDataFromIndex(Int32 dwMachineNumber, Int32 dwUserInfoIndex, IntPtr dwEnrollNumber, IntPtr dwEnrollData);

    /// <summary>
    /// The native signature takes the context pointer ahead of the progress data, which is why the
    /// Core delegates differ from the public ones.
    /// </summary>
    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _ReadAllEnrollData(Int32 dwMachineNumber, IntPtr pdwUserCount, EventProcessingCore cb, IntPtr context);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _SetEnrollData(Int32 dwMachineNumber, Int32 dwEnrollNumber, IntPtr dwEnrollData);

	[DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
	private static extern Byte _SetEnrollDataToIndex(Int32 dwMachineNumber, Int32 dwUserInfoIndex, Int32 dwEnrollNumber, IntPtr dwEnrollData);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _WriteAllEnrollData(Int32 dwMachineNumber, Int32 dwEnrollCount, EventProcessingCore cb, IntPtr context);

	[DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
	private static extern Byte _GetUserInfo(Int32 dwMachineNumber, Int32 dwEnrollNumber, IntPtr dwUserInfo);

	[DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
	private static extern Byte _SetUserInfo(Int32 dwMachineNumber, Int32 dwEnrollNumber, IntPtr dwUserInfo);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _DeleteEnrollData(Int32 dwMachineNumber, Int32 dwEnrollNumber);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _EmptyEnrollData(Int32 dwMachineNumber);

	[DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
	private static extern Byte _ReadAllUserID(Int32 dwMachineNumber);

	[DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
	private static extern Byte _GetAllUserID(Int32 dwMachineNumber, IntPtr dwEnrollNumber, IntPtr dwEnrollData);
	
  [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
private static extern Byte _ModifyPrivilege(Int32 dwMachineNumber, Int32 dwEnrollNumber, Int32 dwMachinePrivilege);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _ReadSuperLogData(Int32 dwMachineNumber);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _GetSuperLogData(Int32 dwMachineNumber, IntPtr dwEnrollNumber, IntPtr dwDevice, IntPtr dwManipulation, IntPtr dwYear, IntPtr dwMonth, IntPtr dwDay, IntPtr dwHour, IntPtr dwMinute, IntPtr dwSecond, IntPtr dwLumiScore);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _DeleteReadSuperLogData(Int32 dwMachineNumber);

    /// <summary>
    /// This command cannot work properly when there are work configuration of Wiegand row data output(WD2).
    /// This command can set only one information(one Log data) per user. If one user has various works, this DLL command cannot read all information from one user.
    /// Previous unavailable functions of this DLL are this command or other functions(incl. GetSuperLogData() or DeleteReadSuperLogData()).
    /// </summary>
    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _StartReadSuperLogData(Int32 dwMachineNumber);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _EmptySuperLogData(Int32 dwMachineNumber);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _ReadGeneralLogData(Int32 dwMachineNumber);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _GetGeneralLogData(Int32 dwMachineNumber, IntPtr dwEnrollNumber, IntPtr dwGranted, IntPtr dwMethod, IntPtr dwDoorMode, IntPtr dwFunNumber, IntPtr dwSensor, IntPtr dwYear, IntPtr dwMonth, IntPtr dwDay, IntPtr dwHour, IntPtr dwMinute, IntPtr dwSecond, IntPtr dwLumiScore);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _DeleteReadGeneralLogData(Int32 dwMachineNumber);

    /// <summary>
    /// This command cannot work properly when there are work configurations of Wiegand row data output(WD2 or WD4).
    /// This command can set only one information(one Log data) per user. If one user has various works, this DLL command cannot read all information from one user.
    /// Previous unavailable functions of this DLL are this command or other functions(incl. GetGeneralLogData() or DeleteReadGeneralLogData()).
    /// </summary>
    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _StartReadGeneralLogData(Int32 dwMachineNumber);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _EmptyGeneralLogData(Int32 dwMachineNumber);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _ClearKeeperData(Int32 dwMachineNumber);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _GetProductCode(Int32 dwMachineNumber, ref IntPtr lpszProductCode);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _GetSerialNumber(Int32 dwMachineNumber, ref IntPtr lpszSerialNumber);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _GetDeviceStatus(Int32 dwMachineNumber, Int32 dwStatus, IntPtr dwValue);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _GetDeviceInfo(Int32 dwMachineNumber, Int32 dwInfo, IntPtr dwValue);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _SetDeviceInfo(Int32 dwMachineNumber, Int32 dwInfo, Int32 dwValue);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _GetDeviceLongInfo(Int32 dwMachineNumber, Int32 dwInfo, IntPtr dwValue);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _SetDeviceLongInfo(Int32 dwMachineNumber, Int32 dwInfo, IntPtr dwValue);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _GetDoorStatus(Int32 dwMachineNumber, IntPtr dwStatus, IntPtr dwDelay);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _SetDoorStatus(Int32 dwMachineNumber, Int32 dwStatus, Int32 dwDelay);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _GetDeviceTime(Int32 dwMachineNumber, IntPtr dwYear, IntPtr dwMonth, IntPtr dwDay, IntPtr dwHour, IntPtr dwMinute, IntPtr dwSecond, IntPtr dwDayOfWeek);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _SetDeviceTime(Int32 dwMachineNumber);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _PowerOffDevice(Int32 dwMachineNumber);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _FirmwareUpgrade(Int32 dwMachineNumber, IntPtr lpszFirmwareImageFilePath, EventProcessingCore cb, IntPtr context);

    /// <summary>
    /// The wrapper passes this call straight through without adding any behaviour.
    /// </summary>
    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern void _DotNET();

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _SetUserName(Int32 dwMachineNumber, Int32 dwEnrollNumber, ref IntPtr lpszName);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _GetUserName(Int32 dwMachineNumber, Int32 dwEnrollNumber, out IntPtr lpszName);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _GetMachineIP(IntPtr lpszProduct, Int32 dwMachineNumber, out IntPtr lpszIPBuf);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _GetUserEID(Int32 dwMachineNumber, Int32 dwEnrollNumber, out IntPtr lpszEID);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _SetUserEID(Int32 dwMachineNumber, Int32 dwEnrollNumber, ref IntPtr lpszEID);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _GetCompanyName(Int32 dwMachineNumber, out IntPtr lpszCompanyName, IntPtr dwTopOffset, IntPtr dwColor);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _SetCompanyName(Int32 dwMachineNumber, ref IntPtr lpszCompanyName, int dwTopOffset, int dwColor);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _SetCompanyName_Ext(Int32 dwMachineNumber, ref IntPtr lpszCompanyName, int dwTopOffset, int dwColor, ref IntPtr lpszFontFace, float dwFontHeight, Int32 dwDecorationFlag);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _SetNotifyMessage_Ext(Int32 dwMachineNumber, ref IntPtr lpszCompanyName, Int32 dwTopOffset, Int32 dwLeftOffset, Int32 dwColor, ref IntPtr lpszFontFace, float dwFontHeight, Int32 dwDecorationFlag, Int32 dwSecond);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Int32 _GetAckTimeOut();

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern void _SetAckTimeOut(Int32 nTimeout);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _GeneralOperationXML(Int32 dwMachineNumber, ref IntPtr lpszReqNResXML);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
        private static extern Int32 _GetDeviceNetworkStatus(IntPtr lpszIPAddress);

    /// Utility functions for XML manipulation
    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern int _XML_ParseInt(ref IntPtr lpszXML, IntPtr lpszTagname);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern int _XML_ParseLong(ref IntPtr lpszXML, IntPtr lpszTagname);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _XML_ParseBoolean(ref IntPtr lpszXML, IntPtr lpszTagname);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _XML_ParseString(ref IntPtr lpszXML, IntPtr lpszTagname, ref IntPtr lpszValue);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _XML_ParseBinaryByte(ref IntPtr lpszXML, IntPtr lpszTagname, ref IntPtr pData, int dwLen);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _XML_ParseBinaryWord(ref IntPtr lpszXML, IntPtr lpszTagname, ref IntPtr pData, int dwLen);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _XML_ParseBinaryLong(ref IntPtr lpszXML, IntPtr lpszTagname, ref IntPtr pData, int dwLen);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _XML_ParseBinaryUnicode(ref IntPtr lpszXML, IntPtr lpszTagname, ref IntPtr pData, int dwLen);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _XML_AddInt(ref IntPtr lpszXML, IntPtr lpszTagname, int nValue);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _XML_AddLong(ref IntPtr lpszXML, IntPtr lpszTagname, Int32 dwValue);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _XML_AddBoolean(ref IntPtr lpszXML, IntPtr lpszTagname, Byte bValue);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _XML_AddString(ref IntPtr lpszXML, IntPtr lpszTagname, IntPtr lpszValue);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _XML_AddBinaryByte(ref IntPtr lpszXML, IntPtr lpszTagname, IntPtr dwData, int dwLen);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _XML_AddBinaryWord(ref IntPtr lpszXML, IntPtr lpszTagname, IntPtr dwData, int dwLen);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _XML_AddBinaryLong(ref IntPtr lpszXML, IntPtr lpszTagname, IntPtr dwData, int dwLen);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _XML_AddBinaryUnicode(ref IntPtr lpszXML, IntPtr lpszTagname, IntPtr lpszData);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _GetPhotoLogData(Int32 dwMachinenumber, Int32 dwEnrollNumber, Int32 dwYear, Int32 dwMonth, Int32 dwDay, Int32 dwHour, Int32 dwMinute, Int32 dwSecond, IntPtr dwSize, IntPtr dwData);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _GetUserPhoto(Int32 dwMachinenumber, Int32 dwEnrollNumber, IntPtr dwSize, IntPtr dwData);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _SetUserPhoto(Int32 dwMachinenumber, Int32 dwEnrollNumber, Int32 dwSize, IntPtr dwData);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _VoIP_Init(IntPtr lpszRingWaveFile, out IntPtr lpszErrorMessage, Int32 dwReserved, IntPtr context, VoipMessageCore voipEventHandler);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern void _VoIP_SendCommand(Int32 dwCommand, Int32 dwParam, Int32 dwReserved);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Int32 _VoIP_GetStatus();

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern void _VoIP_GetClientInfo(IntPtr dwParams);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _VoIP_GetImage(IntPtr dwImage);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _VoIP_GetImageExt(IntPtr dwImage, IntPtr dwWidth, IntPtr dwHeight);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _VoIP_DeInit(Int32 dwReserved);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Int32 _DiscoverDevices(Int32 dwTimeout, IntPtr context, DiscoveredDeviceCore callback);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _EnrollImageStart(Int32 dwMachineNumber, Int32 dwEnrollNumber, Int32 dwFpNumber);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _EnrollImageNth(Int32 dwMachineNumber, Int32 nStep, IntPtr lpszImageFilePath);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _EnrollImageNthLE(Int32 dwMachineNumber, Int32 nStep, IntPtr dwData);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Byte _EnrollImageEnd(Int32 dwMachineNumber);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _SetFunckeyName(Int32 dwMachineNumber, Int32 dwKeyIndex, ref IntPtr lpszKeyName, ref IntPtr lpszFontFace, float dwFontHeight, Int32 dwDecorationFlag, Int32 dwColor, Int32 dwReserved);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _GetFunckeyName(Int32 dwMachineNumber, Int32 dwKeyIndex, out IntPtr lpszKeyName);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.Unicode)]
    private static extern Byte _SetBackgroundImage(Int32 dwMachineNumber, ref IntPtr lpszBitmapFile);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern void _Util_ConvertGregorian2Persian(IntPtr dwYear, IntPtr dwMonth, IntPtr dwDay);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern void _Util_ConvertPersian2Gregorian(IntPtr dwYear, IntPtr dwMonth, IntPtr dwDay);

    [DllImport("SFC3KPCDLL.dll", CharSet = CharSet.None)]
    private static extern Boolean _Util_ConvertTemplate(IntPtr dwTemplateRaw, IntPtr dwTemplatePacket, Boolean bFromRaw);

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Obtains the last error code.
    *
    *  @param [out] dwErrorCode
    *    Error code
    *      Error code                  Meaning
    *      0                           No error (Successful)
    *      -3                          Transmission error, When T&A device powers on, "no cable connection"
    *      -5                          Invaild Password. Password should be "0" or "15".
    *      -10                         No data, There is no data stored in ther T&A device.
    *      -20                         Buffer overflow, The reading data is larger than available memory size. Check the buffer size of PC and device size.
    *      -997                        Too many clients connected to a device, Please close unneccessary programs. Contact ZKTeco.
    *      -999                        Not supported, This command is not supported in current version.
    *  @return 
    *    Command execution result
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool GetLastError(out int dwErrorCode)
    {
      // The out value is set before the native call so that the method still has a defined result
      // when an exception skips the read.
      dwErrorCode = 0;
      byte[] results = new byte[4];
      // The buffer is pinned so that the address handed to native code stays valid while the
      // garbage collector runs. The pin has to be released in the finally block, or the array
      // stays fixed in the heap.
      GCHandle gch = GCHandle.Alloc(results, GCHandleType.Pinned);
      IntPtr ptr = gch.AddrOfPinnedObject();

      try {
        Byte rVal = _GetLastError(ptr);
        // The native side writes a 32-bit value into the pinned 4-byte buffer. BinaryReader reads
        // it little-endian, so bytes 0xFE 0xFF 0xFF 0xFF become -2.
        dwErrorCode = (new System.IO.BinaryReader(new System.IO.MemoryStream(results))).ReadInt32();  
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        gch.Free(); 
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Establish communication with a connected device through a serial cable.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @param [in] dwCommPort
    *    A communication port number 1: COM1, 2: COM2, 3:COM3, ...
    *  @param [in] dwBaudRate
    *    A device's baud rate Must be the same with COM port's rate 9600
    *  @return 
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool ConnectSerial(int dwMachineNumber, int dwCommPort, int dwBaudRate)
    {
      return _ConnectSerial(dwMachineNumber, dwCommPort, dwBaudRate) > 0;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Establish communication with a connected device through a TCP/IP communication (LAN, Internet).
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @param [in] lpszIPAddress
    *    A device's IP address
    *  @param [in] dwPortNumber
    *    A device's port device If the port device is unsure, use the default port number 5005
    *  @param [in] dwPassWord
    *    A device's password Password must be 0 or 15.
    *  @return 
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool ConnectTcpip(int dwMachineNumber, string lpszIPAddress, int dwPortNumber, int dwPassWord)
    {
      // A null address returns false before any allocation, so the native call never sees a null
      // string.
      if(lpszIPAddress==null)
            return false;
      // The string is passed as a BSTR that this method allocates, so it has to be released with
      // FreeBSTR, not FreeHGlobal. Each allocator must be matched with its own free call.
      IntPtr piAddr = Marshal.StringToBSTR(lpszIPAddress);	// indirect call Need to be freed
      try {
        Byte rVal = _ConnectTcpip(dwMachineNumber, piAddr, dwPortNumber, dwPassWord);
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        // This runs even when the native call throws, so a failed connection attempt does not
        // leave the BSTR allocated.
        Marshal.FreeBSTR(piAddr); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Establish communication with a connected device through the P2P Server.
    *
    *  @param [in] lpszMachineID
    *    Device ID used at the device web server
    *  @param [in] lpszServerIPAddress
    *    Device Server IP
    *  @param [in] dwServerPortNumber
    *    Device Server Port If the port device is unsure, use the default port number 8000.
    *  @param [in] dwPassWord
    *    A device's password Password must be 0 or 15
    *  @param [out] pnError
    *    Device's connection error code If the value is 0, there are no errors. If there are any errors, refer to the following return value
    *    -1 : Device certification is not supported -2 : No device with the given ID is connected to the P2P server. -3 : Invalid Machine ID -4 : Cannot certify the device -99 : It is an unpublished error, so inquiry to ZKTeco.
    *  @return 
    *    If the return value is larger than 0, connection is successful, otherwise return 0.
    */
    public static int ConnectP2p(string lpszMachineID, string lpszServerIPAddress, int dwServerPortNumber, int dwPassWord, out int pnError)
    {
      // pnError is zeroed first, so the early returns for null arguments report "no error"
      // together with a result of 0.
      pnError = 0;
      if(lpszServerIPAddress==null)
            return 0;
      if(lpszMachineID==null)
            return 0;
      // Unlike ConnectTcpip, both strings here go through the HGlobal allocator, so they are
      // released with FreeHGlobal in the finally block.
      IntPtr piSvrIp = Marshal.StringToHGlobalUni(lpszServerIPAddress);
      IntPtr piMachine = Marshal.StringToHGlobalUni(lpszMachineID);
      byte[] results = new byte[4];
      GCHandle gch = GCHandle.Alloc(results, GCHandleType.Pinned);
      IntPtr ptrError = gch.AddrOfPinnedObject();

      try {
        // The argument order is the machine ID first, then the server IP. This is the reverse of
        // how the public method's parameters are listed.
        Int32 rVal = _ConnectP2p(piMachine, piSvrIp, dwServerPortNumber, dwPassWord, ptrError);
        // The error code is read even when rVal is 0, because the failure reasons are reported
        // through this value.
        pnError = (new System.IO.BinaryReader(new System.IO.MemoryStream(results))).ReadInt32();  
        // The raw Int32 result is returned as it stands: a value greater than 0 means connected, 0
        // means failure.
        return rVal;
      } catch(Exception) {
        return 0;
      }
      finally {
        Marshal.FreeHGlobal(piSvrIp);
        Marshal.FreeHGlobal(piMachine);
        gch.Free(); 
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Disable all pending requested commands and close all connected network ports of a COM port device.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @return 
    *    No returns.
    */
    public static void Disconnect(int dwMachineNumber)
    {
      _Disconnect(dwMachineNumber);
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Enable/Disable a device.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @param [in] flag
    *    true : Enable device, false Disable device
    *  
    *  @return 
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool EnableDevice(int dwMachineNumber, bool flag)
    {
      // The native side takes a byte flag: 1 enables the device and 0 disables it.
      return _EnableDevice(dwMachineNumber, flag == true ? (byte) 0x1 : (byte) 0x0) > 0;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*
    *  @brief 
    *    Obtains the lerning template from a connected device.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @param [in] dwEnrollNumber
    *    An ID number of a user
    *  @param [out] dwEnrollData
    *    The information must be allocated 21972 bytes buffer.
    *      1. First data (2 bytes): EnrollNumber
    *      2. Second data (2 bytes): FingerImageYN (Currently undefined)
    *      3. Then market 0xDDDD followed by
    *      3. One fingerprint: 5329 bytes x 3 (include 3 backups data), two fingerprint: 5329 bytes x 4 (include 2 backups data)
    *      4. history data 400 : 2 bytes
    *      5. userinformation 50 bytes 
    *  @return 
    *    Command execution result
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool GetEnrollData(int dwMachineNumber, int dwEnrollNumber, IntPtr dwEnrollData)
    {
      return _GetEnrollData(dwMachineNumber, dwEnrollNumber, dwEnrollData) > 0;
    }

	////////////////////////////////////////////////////////////////////////////////////////////////////
	/*
	*  @brief 
	*    Obtains a leraning data by index and EnrollNumber from a connected device.
	*
	*  @param [in] dwMachineNumber
	*    A device identification number [1~254]
	*  @param [in] dwUserInfoIndex
	*    Index of a user
	*  @param [out] dwEnrollNumber
	*    A pointer that receives an ID number of an user.
	*  @param [out] dwEnrollData
	*    The information must be allocated 21972 bytes buffer.
	*      1. First, the data (2bytes): EnrollNumber
	*      2. 2nd, the data (2bytes): FingerImageYN (Currently undefined)
	*      3. One fingerprint: 5329 bytes x 3 (including a backups data), two fingerprint: 5329byte x 4 (including 2 backups data)
	*      4. History 400 2BYTE
	*      5. Userinformation 50BYTE 	
	*  @return 
	*    Command execution result
	*    If the operation is successful return true, otherwise return false.
	*/
	public static bool GetEnrollDataFromIndex(int dwMachineNumber, int dwUserInfoIndex, out int dwEnrollNumber, IntPtr dwEnrollData)
	{
        dwEnrollNumber = 0;
		byte[] results= new byte[4];
		GCHandle gch = GCHandle.Alloc(results, GCHandleType.Pinned);

		try
        {
          IntPtr ptr = gch.AddrOfPinnedObject();
          // The success flag is worked out before the enroll number is read, so a failed call
          // still returns whatever the native side wrote, or 0.
          bool rVal = (_GetEnrollDataFromIndex(dwMachineNumber, dwUserInfoIndex, ptr, dwEnrollData) > 0);

          // The enroll number is read back from the pinned 4-byte buffer as a little-endian Int32.
          dwEnrollNumber = (new System.IO.BinaryReader(new System.IO.MemoryStream(results))).ReadInt32();  
          return rVal;
        }
        catch(Exception)
        {
          return false;
        }
        finally {
          gch.Free(); 
        }
	}

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Uploads all of users' information and templates from a device.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @param [out] dwUserCount
    *    A number of users whose infomation and template are uploaded.
    *  @param [in] processing
    *    The progress of an occumulated data of uploaded infomation
    *          ActionType   Percent   EnrollNumber   Description
    *            1           30          0          Start connection with a device
    *            1            0          20         ID number 20 is being uploaded
    *            1           55          20         ID number 20's uploading has been completed.
    *
    *  @return 
    *    Command execution result
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool ReadAllEnrollData(int dwMachineNumber, out int dwUserCount, EventProcessing cb)
    {
      // init the event processing
      event_processing = cb;
      
      dwUserCount = 0;
      byte[] results = new byte[4];
      GCHandle gch = GCHandle.Alloc(results, GCHandleType.Pinned);

      try {
        IntPtr ptr = gch.AddrOfPinnedObject();
        // The static bridge is passed, not cb itself, because the native signature needs the extra
        // context argument.
        bool rVal = (_ReadAllEnrollData(dwMachineNumber, ptr, event_processing_core, IntPtr.Zero) > 0);

        // The user count is read even when the call fails, so on failure it may be 0 or a partial
        // count written by the native side.
        dwUserCount = (new System.IO.BinaryReader(new System.IO.MemoryStream(results))).ReadInt32();    
        return rVal;
      }
      catch(Exception) {
        return false;
      }
      finally {
        gch.Free(); 
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Uploads a user's information and template from a device.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @param [in] dwEnrollNumber
    *    An ID number of a user
    *  @param [in] dwEnrollData
    *    The infomation must be allocated to at less 21,972bytes.
    *  
    *  @return 
    *    Command execution result
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool SetEnrollData(int dwMachineNumber, int dwEnrollNumber, IntPtr dwEnrollData)
    {
      return _SetEnrollData(dwMachineNumber, dwEnrollNumber, dwEnrollData) > 0;
    }

	////////////////////////////////////////////////////////////////////////////////////////////////////
	/*  
	*  @brief 
	*    Uploads a learning user's information and template from a device.
	*
	*  @param [in] dwMachineNumber
	*    A device identification number [1~254]
	*  @param [in] dwUserInfoIndex
	*    Index of the user
	*  @param [in] dwEnrollNumber
	*    An ID number of a user
	*  @param [in] dwEnrollData
	*    The infomation must be allocated to at less 21,972bytes.
	* 
	*  @return 
	*    Command execution result
	*    If the operation is successful return true, otherwise return false.
	*/
	public static bool SetEnrollDataToIndex(int dwMachineNumber, int dwUserInfoIndex, int dwEnrollNumber, IntPtr dwEnrollData)
	{
		return _SetEnrollDataToIndex(dwMachineNumber, dwUserInfoIndex, dwEnrollNumber, dwEnrollData) > 0;
	}
	
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Uploads all of the learning users' information and template from a device.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @param [in] dwEnrollCount
    *    A number of users' whose infomation and template are downloaded.
    *  @param [in] processing
    *    Refer the ReadAllEnrollData processing variable.
    *  @return 
    *    Command execution result
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool WriteAllEnrollData(int dwMachineNumber, int dwEnrollCount, EventProcessing cb)
    {
      // init the event processing
      event_processing = cb;

      // The progress callback is routed through the shared static field, the same as in
      // ReadAllEnrollData.
      return _WriteAllEnrollData(dwMachineNumber, dwEnrollCount, event_processing_core, IntPtr.Zero) > 0;
    }

	////////////////////////////////////////////////////////////////////////////////////////////////////
	/*  
	*  @brief 
	*    Obtains a user's information from a device.
	*
	*  @param [in] dwMachineNumber
	*    A device identification number [1~254]
	*  @param [in] dwEnrollNumber
	*    An ID number of a user
	*  @param [out] dwUserInfo
	*    A information value of a user
	*  @return 
	*    Command execution result
	*    If the operation is successful return true, otherwise return false.
	*/
	public static bool GetUserInfo(int dwMachineNumber, int dwEnrollNumber, IntPtr dwUserInfo)
	{
		return _GetUserInfo(dwMachineNumber, dwEnrollNumber, dwUserInfo) > 0;
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	/*  
	*  @brief 
	*    Uploads a user's information to a device.
	*
	*  @param [in] dwMachineNumber
	*    A device identification number [1~254]
	*  @param [in] dwEnrollNumber
	*    An ID number of a user
	*  @param [out] dwUserInfo
	*    A information value of a user
	*       EnrollName      NAME
	*       Password        DWORD
	*       Privilege       BYTE
	*     Remark, JobDescription, Tel, Card, IDNumber, PN 20byte
	*       UserGroupid                 WORD,           50byte
	*       TimeZone                    WORD
	*       ValidDate                   2001/01/01 0:0
	*       ExpiresDate                 2005/01/01 0:0 
	*       FPCounts                    WORD
	*       FaceCounts                  WORD
	*       PhotoCounts                 WORD          
	*  
	*  @return 
	*    Command execution result
	*    If the operation is successful return true, otherwise return false.
	*/
	public static bool SetUserInfo(int dwMachineNumber, int dwEnrollNumber, IntPtr dwUserInfo)
	{
		return _SetUserInfo(dwMachineNumber, dwEnrollNumber, dwUserInfo) > 0;
	}

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Deletes a user's information and template from a device.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @param [in] dwEnrollNumber
    *    An ID number of a user If this parameter is 0, all informations and templates are deleted.
    *  @return 
    *    Command execution result
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool DeleteEnrollData(int dwMachineNumber, int dwEnrollNumber)
    {
      return _DeleteEnrollData(dwMachineNumber, dwEnrollNumber) > 0;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Deletes all information and the template from a device.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @return 
    *    Command execution result
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool EmptyEnrollData(int dwMachineNumber)
    {
      return _EmptyEnrollData(dwMachineNumber) > 0;
    }

 	////////////////////////////////////////////////////////////////////////////////////////////////////
	/*
	*  @brief 
	*    Reads user IDs.
	*
	*  @param [in] dwMachineNumber
	*    A device identification number [1~254]
	*  @return 
	*    Command execution result
	*    If the operation is successful return true, otherwise return false.
	*/
	public static bool ReadAllUserID(int dwMachineNumber)
	{
		return _ReadAllUserID(dwMachineNumber) > 0;
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	/*
	*  @brief 
	*    Obtains a user information according by an buffer index.
	*
	*  @param [in] dwMachineNumber
	*    A device identification number [1~254]
	*  @param [out] dwEnrollNumber
	*    An ID number of a user
	*  @param [out] dwEnrollData
	*      EnrollNumber(WORD)    BackupNumber(BYTE)    MachinePrivilege(BYTE)
	*      EnrollData(BYTE*16)   UserPassword(BYTE*8)  Reserved(BYTE*56)
	*  @return 
	*    If there is no error, return true.
	*/
	public static bool GetAllUserID(int dwMachineNumber, out int dwEnrollNumber, IntPtr dwEnrollData)
	{
		byte[] results = new byte[4];

		dwEnrollNumber = 0;
		GCHandle gch = GCHandle.Alloc(results, GCHandleType.Pinned);

		try
        {
          IntPtr ptr = gch.AddrOfPinnedObject();
          // The caller owns dwEnrollData and must size it for the record layout described above.
          // This method only pins the 4-byte enroll number.
          bool rVal = (_GetAllUserID(dwMachineNumber, ptr, dwEnrollData) > 0);
          
		  // The enroll number comes back through its own 4-byte pinned buffer, separate from the
		  // record data.
		  dwEnrollNumber = (new System.IO.BinaryReader(new System.IO.MemoryStream(results))).ReadInt32();
          return rVal;
        }
        catch(Exception)
        {
          return false;
        }
        finally {
          gch.Free(); 
        }
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	/*
	*  @brief 
	*    Changes the permissions of a user.
	*
	*  @param [in] dwMachineNumber
	*    A device identification number [1~254]
	*  @param [in] dwEnrollNumber
	*    An ID number of a user
	*  @param [in] dwMachinePrivilege
	*
	*  @return 
	*    If there is no error, return true.
	*/
	public static bool ModifyPrivilege(int dwMachineNumber, int dwEnrollNumber, int dwMachinePrivilege)
	{
		return _ModifyPrivilege(dwMachineNumber, dwEnrollNumber, dwMachinePrivilege) > 0;
	}

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Reads the records of commands that have been used from all users.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @return 
    *    Command execution result
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool ReadSuperLogData(int dwMachineNumber)
    {
      return _ReadSuperLogData(dwMachineNumber) > 0;
    }

    // ReadSuperLogData second steap after calling pairly GetSuperLogData
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Obtains many record from the buffer and delete the record from the buffer.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @param [out] dwEnrollNumber
    *    The ID number of the user
    *  @param [out] dwDevice
    *    Commands executed by the user
    *  @param [out] dwManipulation
    *    Devices receiving the commands
    *  @param [out] dwYear
    *    The date when the command was executed
    *  @param [out] dwMonth
    *    The month when the command was executed
    *  @param [out] dwDay
    *    The day when the command was executed
    *  @param [out] dwHour
    *    The hours when the command was executed
    *  @param [out] dwMinute
    *    The minutes when the command was executed
    *  @param [out] dwSecond
    *    The seconds when the command was executed
    *  
    *  @return 
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool GetSuperLogData(int dwMachineNumber, out int dwEnrollNumber, out int dwDevice, out int dwManipulation, out int dwYear, out int dwMonth, out int dwDay, out int dwHour, out int dwMinute, out int dwSecond, out int dwLumiScore)
    {
      // Each out value needs its own 4-byte buffer, because the native function writes one Int32
      // through each of ten pointers.
      byte[] results1 = new byte[4];
      byte[] results2 = new byte[4];
      byte[] results3 = new byte[4];
      byte[] results4 = new byte[4];
      byte[] results5 = new byte[4];
      byte[] results6 = new byte[4];
      byte[] results7 = new byte[4];
      byte[] results8 = new byte[4];
      byte[] results9 = new byte[4];
      byte[] results10 = new byte[4];

      // All ten buffers stay pinned for the length of the native call, and each handle is released
      // in the finally block.
      GCHandle gch1 = GCHandle.Alloc(results1, GCHandleType.Pinned);
      GCHandle gch2 = GCHandle.Alloc(results2, GCHandleType.Pinned);
      GCHandle gch3 = GCHandle.Alloc(results3, GCHandleType.Pinned);
      GCHandle gch4 = GCHandle.Alloc(results4, GCHandleType.Pinned);
      GCHandle gch5 = GCHandle.Alloc(results5, GCHandleType.Pinned);
      GCHandle gch6 = GCHandle.Alloc(results6, GCHandleType.Pinned);
      GCHandle gch7 = GCHandle.Alloc(results7, GCHandleType.Pinned);
      GCHandle gch8 = GCHandle.Alloc(results8, GCHandleType.Pinned);
      GCHandle gch9 = GCHandle.Alloc(results9, GCHandleType.Pinned);
      GCHandle gch10 = GCHandle.Alloc(results10, GCHandleType.Pinned);

      // Every out parameter has to be assigned before the try block, so each one is zero if the
      // call throws.
      dwEnrollNumber = 0;
      dwDevice = 0;
      dwManipulation = 0;
      dwYear = 0;
      dwMonth = 0;
      dwDay = 0;
      dwHour = 0;
      dwMinute = 0;
      dwSecond = 0;
      dwLumiScore = 0;
      
      try {
        IntPtr ptr1 = gch1.AddrOfPinnedObject();
        IntPtr ptr2 = gch2.AddrOfPinnedObject();
        IntPtr ptr3 = gch3.AddrOfPinnedObject();
        IntPtr ptr4 = gch4.AddrOfPinnedObject();
        IntPtr ptr5 = gch5.AddrOfPinnedObject();
        IntPtr ptr6 = gch6.AddrOfPinnedObject();
        IntPtr ptr7 = gch7.AddrOfPinnedObject();
        IntPtr ptr8 = gch8.AddrOfPinnedObject();
        IntPtr ptr9 = gch9.AddrOfPinnedObject();
        IntPtr ptr10 = gch10.AddrOfPinnedObject();

        // The pointers follow the native parameter order exactly: enroll number, device,
        // manipulation, year, month, day, hour, minute, second, score. Reordering them would swap
        // fields silently.
        bool rVal = (_GetSuperLogData(dwMachineNumber, ptr1, ptr2, ptr3, ptr4, ptr5, ptr6, ptr7, ptr8, ptr9, ptr10) > 0);

        // The fields are decoded whatever rVal is, so after a failed read they hold whatever the
        // native side left in the buffers, zero by default.
        dwEnrollNumber = (new System.IO.BinaryReader(new System.IO.MemoryStream(results1))).ReadInt32();  
        dwDevice = (new System.IO.BinaryReader(new System.IO.MemoryStream(results2))).ReadInt32();  
        dwManipulation = (new System.IO.BinaryReader(new System.IO.MemoryStream(results3))).ReadInt32();  
        dwYear = (new System.IO.BinaryReader(new System.IO.MemoryStream(results4))).ReadInt32();  
        dwMonth = (new System.IO.BinaryReader(new System.IO.MemoryStream(results5))).ReadInt32();  
        dwDay = (new System.IO.BinaryReader(new System.IO.MemoryStream(results6))).ReadInt32();  
        dwHour = (new System.IO.BinaryReader(new System.IO.MemoryStream(results7))).ReadInt32();  
        dwMinute = (new System.IO.BinaryReader(new System.IO.MemoryStream(results8))).ReadInt32();  
        dwSecond = (new System.IO.BinaryReader(new System.IO.MemoryStream(results9))).ReadInt32();  
        dwLumiScore = (new System.IO.BinaryReader(new System.IO.MemoryStream(results10))).ReadInt32();  
        
        return rVal;
      }
      catch(Exception) {
        return false;
      }
      finally {
        gch1.Free(); 
        gch2.Free(); 
        gch3.Free(); 
        gch4.Free(); 
        gch5.Free(); 
        gch6.Free(); 
        gch7.Free(); 
        gch8.Free(); 
        gch9.Free(); 
        gch10.Free(); 
      }
    }

    // GetSuperLogData後に　DeleteReadSuperLogDataで一旦リードに失敗したバッファをクリアにしてやっている
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Deletes the buffered log from SDK
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @return 
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool DeleteReadSuperLogData(int dwMachineNumber)
    {
      return _DeleteReadSuperLogData(dwMachineNumber) > 0;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Starts reading logs with "GetSuperLogData" method. "SetSuperLogData" sends the data to SDK from device, so directly calling "GetSuperLogData" cannot get all the data, 
    *    so you have to call "SetSuperLogData" first to call "GetSuperLogData".
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @return 
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool StartReadSuperLogData(int dwMachineNumber)
    {
      return _StartReadSuperLogData(dwMachineNumber) > 0;
    }

	////////////////////////////////////////////////////////////////////////////////////////////////////
	/*
	*  @brief 
	*    Deletes all of the buffered log from T&A device.
	*
	*  @param [in] dwMachineNumber
	*    A device identification number [1~254]
	*  @return 
	*    Command execution result
	*    If the operation is successful return true, otherwise return false.
	*/
	public static bool EmptySuperLogData(int dwMachineNumber)
	{
		return _EmptySuperLogData(dwMachineNumber) > 0;
	}


    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*
    *  @brief 
    *    Reads all general logs.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *
    *  @return 
    *    Command execution result
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool ReadGeneralLogData(int dwMachineNumber)
    {
      return _ReadGeneralLogData(dwMachineNumber) > 0;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Afters cell device has access record data, many data can be read from the buffer and the read data is removed from the buffer
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @param [out] dwEnrollNumber
    *    ID number of a user
    *  @param [out] dwGranted
    *    True : authenticated  False : not authenticated
    *  @param [out] dwMethod
    *    Authenticated methods
    *        Method value
    *        F Fingerprint
    *        P Password
    *        C Card
    *        3 Face
    *        7 Duress fingerprint
    *        B Duress password
    *        D Duress card (1:1 only, only FR1500 Slim T) : 1:1 authentication only 
    *        8 Duress face
    *  @param [out] dwDoorMode
    *    Authentication mode
    *  @param [out] dwFunNumber
    *    "0" In case of T&A, "RedstarII" In case of "FunNumber 16/48/64"
    *        FunctionNumber(RedstarII) OpenCloseLog
    *              1             OpenState
    *              2             CloseState
    *              3             DoorOpenByFingerprint
    *              4             DoorOpenByPassword
    *              5             DoorOpenByCard
    *              6             DoorOpenByRemoteCommand
    *              7             NormalOpen
    *              8             DoorClose
    *              9             PCCancelAlarm
    *              10            InputPoint
    *              11            InvalidAlarm
    *              12            InterlockAlarm
    *              13            OpenTooLong
    *              14            DoorPressSwitchAttempt
    *              15            SecondCard
    *              16            DoorOpenByMultiCard
    *              32            DisableDoorOpenByFP
    *              33            EnableDoorOpenByFP
    *              34            DisableDoorOpenByPW
    *              35            EnableDoorOpenByPW
    *              36            DisableDoorOpenByCard
    *              37            Enabledooroenbycard
    *              38            DisableDoorOpenByMCard
    *              39            EnableDooroenbyMcard
    *              48            Normalclosedtoopenon
    *              49            Normalopentocloseon
    *  @param [out] dwSensor
    *    "0" In case of except sensor log
    *    "2" In case of sensor log
    *      "0" : DoorTypeNone (No sensor on Door)
    *      "1" : DoorTypeNC (Normally Closed Sensor)
    *      "2" : DoorTypeNO (Normally Open Sensor)
    *      "3" : DoorTypeNC_LockNC (NC Sensor with NC Lock),
    *      "4" : DoorTypeNO_LockNO (NO Sensor with NO Lock),
    *      "5" : DoorTypeNC_LockNO (NC Sensor with NO Lock),
    *      "6" : DoorTypeNO_LockNC (NO Sensor with NC Lock)
    *  @param [out] dwYear
    *    The date when user accessed the device
    *  @param [out] dwMonth
    *    The month when user accessed the device
    *  @param [out] dwDay
    *    The day when user accessed the device
    *  @param [out] dwHour
    *    The time when user accessed the device
    *  @param [out] dwMinute
    *    The minute when user accessed the device
    *  @param [out] dwSecond
    *    The second when user accessed the device
    * 
    *  @return 
    *    Command execution result
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool GetGeneralLogData(int dwMachineNumber, out int dwEnrollNumber, out int dwGranted, out int dwMethod, out int dwDoorMode, out int dwFunNumber, out int dwSensor, out int dwYear, out int dwMonth, out int dwDay, out int dwHour, out int dwMinute, out int dwSecond, out int dwLumiScore)
    {
      // There are thirteen separate 4-byte buffers, one for each Int32 that _GetGeneralLogData
      // writes.
      byte[] results1 = new byte[4];
      byte[] results2 = new byte[4];
      byte[] results3 = new byte[4];
      byte[] results4 = new byte[4];
      byte[] results5 = new byte[4];
      byte[] results6 = new byte[4];
      byte[] results7 = new byte[4];
      byte[] results8 = new byte[4];
      byte[] results9 = new byte[4];
      byte[] results10 = new byte[4];
      byte[] results11 = new byte[4];
      byte[] results12 = new byte[4];
      byte[] results13 = new byte[4];

      GCHandle gch1 = GCHandle.Alloc(results1, GCHandleType.Pinned);
      GCHandle gch2 = GCHandle.Alloc(results2, GCHandleType.Pinned);
      GCHandle gch3 = GCHandle.Alloc(results3, GCHandleType.Pinned);
      GCHandle gch4 = GCHandle.Alloc(results4, GCHandleType.Pinned);
      GCHandle gch5 = GCHandle.Alloc(results5, GCHandleType.Pinned);
      GCHandle gch6 = GCHandle.Alloc(results6, GCHandleType.Pinned);
      GCHandle gch7 = GCHandle.Alloc(results7, GCHandleType.Pinned);
      GCHandle gch8 = GCHandle.Alloc(results8, GCHandleType.Pinned);
      GCHandle gch9 = GCHandle.Alloc(results9, GCHandleType.Pinned);
      GCHandle gch10 = GCHandle.Alloc(results10, GCHandleType.Pinned);
      GCHandle gch11 = GCHandle.Alloc(results11, GCHandleType.Pinned);
      GCHandle gch12 = GCHandle.Alloc(results12, GCHandleType.Pinned);
      GCHandle gch13 = GCHandle.Alloc(results13, GCHandleType.Pinned);

      dwEnrollNumber = 0;
      dwGranted = 0;
      dwMethod = 0;
      dwDoorMode = 0;
      dwFunNumber = 0;
      dwSensor = 0;
      dwYear = 0;
      dwMonth = 0;
      dwDay = 0;
      dwHour = 0;
      dwMinute = 0;
      dwSecond = 0;
      dwLumiScore = 0;
      
      try {
        IntPtr ptr1 = gch1.AddrOfPinnedObject();
        IntPtr ptr2 = gch2.AddrOfPinnedObject();
        IntPtr ptr3 = gch3.AddrOfPinnedObject();
        IntPtr ptr4 = gch4.AddrOfPinnedObject();
        IntPtr ptr5 = gch5.AddrOfPinnedObject();
        IntPtr ptr6 = gch6.AddrOfPinnedObject();
        IntPtr ptr7 = gch7.AddrOfPinnedObject();
        IntPtr ptr8 = gch8.AddrOfPinnedObject();
        IntPtr ptr9 = gch9.AddrOfPinnedObject();
        IntPtr ptr10 = gch10.AddrOfPinnedObject();
        IntPtr ptr11 = gch11.AddrOfPinnedObject();
        IntPtr ptr12 = gch12.AddrOfPinnedObject();
        IntPtr ptr13 = gch13.AddrOfPinnedObject();

        // The pointer order matches the native signature: enroll number, granted, method, door
        // mode, function number, sensor, then the date and time fields and the score.
        Byte rVal = _GetGeneralLogData(dwMachineNumber, ptr1, ptr2, ptr3, ptr4, ptr5, ptr6, ptr7, ptr8, ptr9, ptr10, ptr11, ptr12, ptr13);

        // The values are decoded before rVal is tested, so a failed call still returns values that
        // are either zeroed or partly filled.
        dwEnrollNumber = (new System.IO.BinaryReader(new System.IO.MemoryStream(results1))).ReadInt32();  
        dwGranted = (new System.IO.BinaryReader(new System.IO.MemoryStream(results2))).ReadInt32();  
        dwMethod = (new System.IO.BinaryReader(new System.IO.MemoryStream(results3))).ReadInt32();  
        dwDoorMode = (new System.IO.BinaryReader(new System.IO.MemoryStream(results4))).ReadInt32();  
        dwFunNumber = (new System.IO.BinaryReader(new System.IO.MemoryStream(results5))).ReadInt32();  
        dwSensor = (new System.IO.BinaryReader(new System.IO.MemoryStream(results6))).ReadInt32();  
        dwYear = (new System.IO.BinaryReader(new System.IO.MemoryStream(results7))).ReadInt32();  
        dwMonth = (new System.IO.BinaryReader(new System.IO.MemoryStream(results8))).ReadInt32();  
        dwDay = (new System.IO.BinaryReader(new System.IO.MemoryStream(results9))).ReadInt32();  
        dwHour = (new System.IO.BinaryReader(new System.IO.MemoryStream(results10))).ReadInt32();  
        dwMinute = (new System.IO.BinaryReader(new System.IO.MemoryStream(results11))).ReadInt32();  
        dwSecond = (new System.IO.BinaryReader(new System.IO.MemoryStream(results12))).ReadInt32();  
        dwLumiScore = (new System.IO.BinaryReader(new System.IO.MemoryStream(results13))).ReadInt32();  
        
        return rVal > 0;
      }
      catch(Exception)
      {
        return false;
      }
      finally
      {
        gch1.Free(); 
        gch2.Free(); 
        gch3.Free(); 
        gch4.Free(); 
        gch5.Free(); 
        gch6.Free(); 
        gch7.Free(); 
        gch8.Free(); 
        gch9.Free(); 
        gch10.Free(); 
        gch11.Free(); 
        gch12.Free(); 
        gch13.Free(); 
      }
    }

	////////////////////////////////////////////////////////////////////////////////////////////////////
	/*  
	*  @brief 
	*    Deletes buffered log from SDK buffer
	*
	*  @param [in] dwMachineNumber
	*    A device identification number [1~254]
	*  @return 
	*    Command execution result
	*    When resolving this command, please use "StartReadGeneralLogData" or "DeleteReadGeneralLogData" in a pair.
	*/
	public static bool DeleteReadGeneralLogData(int dwMachineNumber)
	{
		return _DeleteReadGeneralLogData(dwMachineNumber) > 0;
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	/*
	*  @brief 
	*    Starts with the "GetGeneralLogData" to read logs.
	*	 "ReadGeneralLogData" command store device's all general logs in PC buffer, therefore, calling "GetGeneralLogData" can't read all logs, so, it has to call "ReadGeneralLogData"
	*    before calling "SetGeneralLogData"
	*
	*  @param [in] dwMachineNumber
	*    A device identification number [1~254]
	*  @return 
	*    If the operation is successful return true, otherwise return false.
	*/
	public static bool StartReadGeneralLogData(int dwMachineNumber)
	{
		return _StartReadGeneralLogData(dwMachineNumber) > 0;
	}
  
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*
    *  @brief 
    *    Deletes all of the general logs buffered in the device.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @return 
    *    Command execution result
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool EmptyGeneralLogData(int dwMachineNumber)
    {
      return _EmptyGeneralLogData(dwMachineNumber) > 0;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*
    *  @brief 
    *    Deletes all of the data stored on the device.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @return 
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool ClearKeeperData(int dwMachineNumber)
    {
      return _ClearKeeperData(dwMachineNumber) > 0;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*
    *  @brief 
    *    Obtains the name of a device
    *    E.g.:SFD, SFS, SFC, SFFP, SFFV, SFS, SF, SFR, SFN, SFrH, OSDP/WS, SCB/WB, SCB/WL, SFCF, SC, SC-R, SC-RW, SFS, SFD, ADMS and so on.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *
    *  @return 
    *    Command execution result
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool GetProductCode(int dwMachineNumber, out string lpszProductCode)
    {
      // because of out parameter, we don't pass anything inside
      lpszProductCode = "";
      // An empty BSTR is handed in by ref, and the native side can replace the pointer. The
      // pointer read back is the one freed in the finally block.
      IntPtr piProductCode = Marshal.StringToBSTR(lpszProductCode); // indirect call
      try {
        Byte rVal = _GetProductCode(dwMachineNumber, ref piProductCode);
        // This copies the string out before the finally block releases the pointer.
        lpszProductCode = Marshal.PtrToStringBSTR(piProductCode);

        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeBSTR(piProductCode);
      }
    }

    /*@brief 
    *   Obtains the product number of a device.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @param [out] lpszSerialNumber
    *    Product number of the device
    *    "All Products"
    *
    *  @return 
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool GetSerialNumber(int dwMachineNumber, out string lpszSerialNumber)
    {
      lpszSerialNumber = "";
      // As in GetProductCode, an empty BSTR goes in by ref and the pointer that comes back is the
      // one read and then freed.
      IntPtr piSerialNumber = Marshal.StringToBSTR(lpszSerialNumber);

      try {
        Byte rVal = _GetSerialNumber(dwMachineNumber, ref piSerialNumber);
        lpszSerialNumber = Marshal.PtrToStringBSTR(piSerialNumber);
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeBSTR(piSerialNumber);
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*
    *  @brief 
    *    Obtains the number of connected devices.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @param [in] dwStatus
    *    Attendee number
    *  @param [out] dwValue
    *    The number of attendee according to the status
    *
    *  @return 
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool GetDeviceStatus(int dwMachineNumber, int dwStatus, out uint dwValue)
    {
      dwValue = 0;
      byte[] results = new byte[4];
      GCHandle gch = GCHandle.Alloc(results, GCHandleType.Pinned);

      try {
        IntPtr ptr = gch.AddrOfPinnedObject();
        Byte rVal = _GetDeviceStatus(dwMachineNumber, dwStatus, ptr);
        // This is read as unsigned, so a status value with the high bit set comes back as a large
        // positive number rather than a negative one.
        dwValue = (new System.IO.BinaryReader(new System.IO.MemoryStream(results))).ReadUInt32();
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        gch.Free(); 
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Obtains the configuration information of a device. (To get configuration informations as Ethernet and RS232)
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @param [in] dwInfo
    *    Device information number
    *  @param [out] dwValue
    *    Device information
    *
    *  @return 
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool GetDeviceInfo(int dwMachineNumber, int dwInfo, out uint dwValue)
    {
      dwValue = 0;
      byte[] results = new byte[4];
      GCHandle gch = GCHandle.Alloc(results, GCHandleType.Pinned);

      try {
        IntPtr ptr = gch.AddrOfPinnedObject();
        Byte rVal = _GetDeviceInfo(dwMachineNumber, dwInfo, ptr);
        // This is read as an unsigned 32-bit value from the pinned buffer, the same as in
        // GetDeviceStatus.
        dwValue = (new System.IO.BinaryReader(new System.IO.MemoryStream(results))).ReadUInt32();
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        gch.Free(); 
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*
    *  @brief 
    *    Setup a device. (For ethernet, RS232)
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @param [in] dwInfo
    *    Device information number
    *  @param [in] dwValue
    *    Device information
    *    To reflect the changes, a device has to be reconnected.
    *
    *  @return 
    *    If the operation is successful return true, otherwise return false.
    */
    public static bool SetDeviceInfo(int dwMachineNumber, int dwInfo, int dwValue)
    {
      return _SetDeviceInfo(dwMachineNumber, dwInfo, dwValue) > 0;
    }

	////////////////////////////////////////////////////////////////////////////////////////////////////
	/*  
	*  @brief 
	*    Obtains the additional configuration information of a device.
	*
	*  @param [in] dwMachineNumber
	*    A device identification number [1~254]
	*  @param [in] dwInfo
	*    Device information number (20 to 23, refer to "Device additional information number of the SDK guider)
	*  @param [out] dwValue
	*    Device information
	*
	*  @return 
	*    If the operation is successful return true, otherwise return false.
	*/
	public static bool GetDeviceLongInfo(int dwMachineNumber, int dwInfo, IntPtr dwValue)
	{
		try {
			// The caller owns the buffer behind dwValue. The try block only turns a marshaling
			// exception into false.
			return _GetDeviceLongInfo(dwMachineNumber, dwInfo, dwValue) > 0;
		} catch(Exception) {
			return false;
		}
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	/*
	*  @brief 
	*    Setup a device. (For ethernet, RS232)
	*
	*  @param [in] dwMachineNumber
	*    A device identification number [1~254]
	*  @param [in] dwInfo
	*    Device information number (21 to 23, refer to "Device additional information number of the SDK guider)
	*  @param [out] dwValue
	*    Device information
	*    To reflect the change, a device has to be reconnected.
	*
	*  @return 
	*    If the execution is successful return true, otherwise return false.
	*/
	public static bool SetDeviceLongInfo(int dwMachineNumber, int dwInfo, IntPtr dwValue)
	{
		try {
			// The caller supplies the buffer behind dwValue. Exceptions are mapped to false.
			return _SetDeviceLongInfo(dwMachineNumber, dwInfo, dwValue) > 0;
		} catch(Exception) {
			return false;
		}
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////////////
	//// SFR returns an error value (wrong value)
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*
    *  @brief 
    *    Obtains the condition of door(s). GetDeviceStatus comamnd call also works.  dwInfo number is defined on the SDK Guide.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @param [out] dwStatus
    *    Information about whether the door is opened or closed
    *  @param [out] dwDelay
    *    The lock delay time
    *
    *  @return 
    *    If the execution is successful return true, otherwise return false.
    */
    public static bool GetDoorStatus(int dwMachineNumber, out int dwStatus, out int dwDelay)
    {
      byte[] results1 = new byte[4];
      byte[] results2 = new byte[4];

      GCHandle gch1 = GCHandle.Alloc(results1, GCHandleType.Pinned);
      GCHandle gch2 = GCHandle.Alloc(results2, GCHandleType.Pinned);

      dwStatus = 0;
      dwDelay = 0;

      try {
        IntPtr ptr1 = gch1.AddrOfPinnedObject();
        IntPtr ptr2 = gch2.AddrOfPinnedObject();

        // The door state and the delay come back through two separate pinned Int32 buffers.
        bool rVal = (_GetDoorStatus(dwMachineNumber, ptr1, ptr2) > 0);

        dwStatus = (new System.IO.BinaryReader(new System.IO.MemoryStream(results1))).ReadInt32();  
        dwDelay = (new System.IO.BinaryReader(new System.IO.MemoryStream(results2))).ReadInt32(); 
        
        return rVal;
      } catch(Exception) {
        return false;
      }
      finally {
        gch1.Free();
        gch2.Free();
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*
    *  @brief 
    *    Configures the condition of door(s). SetDeviceInfo comamnd call also works. DeviceInfo number is defined on the SDK Guide.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @param [in] dwStatus
    *    0 : Close the door, 1: Open the door, 2: Lock delay (In this case, dwDelay has a value), 3: Normal Open
    *  @param [in] dwDelay
    *    Set a delay time only when dwStatus = 2 (in ms units) 
    *
    *  @return 
    *    If the execution is successful return true, otherwise return false.
    */
    public static bool SetDoorStatus(int dwMachineNumber, int dwStatus, int dwDelay)
    {
      return _SetDoorStatus(dwMachineNumber, dwStatus, dwDelay) > 0; 
    }

    /// ////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Obtains the current time.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @param [out] dwYear
    *    The current year
    *  @param [out] dwMonth
    *    The current month
    *  @param [out] dwDay
    *    The current day
    *  @param [out] dwHour
    *    The current hour
    *  @param [out] dwMinute
    *    The current minute
    *  @param [out] dwSecond
    *    The current second
    *
    *  @return 
    *    If the execution is successful return true, otherwise return false.
    */
    public static bool GetDeviceTime(int dwMachineNumber, out int dwYear, out int dwMonth, out int dwDay, out int dwHour, out int dwMinute, out int dwSecond, out int dwDayOfWeek)
    {
      byte[] results1 = new byte[4];
      byte[] results2 = new byte[4];
      byte[] results3 = new byte[4];
      byte[] results4 = new byte[4];
      byte[] results5 = new byte[4];
      byte[] results6 = new byte[4];
      byte[] results7 = new byte[4];

      GCHandle gch1 = GCHandle.Alloc(results1, GCHandleType.Pinned);
      GCHandle gch2 = GCHandle.Alloc(results2, GCHandleType.Pinned);
      GCHandle gch3 = GCHandle.Alloc(results3, GCHandleType.Pinned);
      GCHandle gch4 = GCHandle.Alloc(results4, GCHandleType.Pinned);
      GCHandle gch5 = GCHandle.Alloc(results5, GCHandleType.Pinned);
      GCHandle gch6 = GCHandle.Alloc(results6, GCHandleType.Pinned);
      GCHandle gch7 = GCHandle.Alloc(results7, GCHandleType.Pinned);

      dwYear = 0;
      dwMonth = 0;
      dwDay = 0;
      dwHour = 0;
      dwMinute = 0;
      dwSecond = 0;
      dwDayOfWeek = 0;

      try {
        IntPtr ptr1 = gch1.AddrOfPinnedObject();
        IntPtr ptr2 = gch2.AddrOfPinnedObject();
        IntPtr ptr3 = gch3.AddrOfPinnedObject();
        IntPtr ptr4 = gch4.AddrOfPinnedObject();
        IntPtr ptr5 = gch5.AddrOfPinnedObject();
        IntPtr ptr6 = gch6.AddrOfPinnedObject();
        IntPtr ptr7 = gch7.AddrOfPinnedObject();

        // The seven pointers must stay in the order year, month, day, hour, minute, second, day of
        // week.
        bool rVal = (_GetDeviceTime(dwMachineNumber, ptr1, ptr2, ptr3, ptr4, ptr5, ptr6, ptr7) > 0);

        dwYear = (new System.IO.BinaryReader(new System.IO.MemoryStream(results1))).ReadInt32();  
        dwMonth = (new System.IO.BinaryReader(new System.IO.MemoryStream(results2))).ReadInt32();  
        dwDay = (new System.IO.BinaryReader(new System.IO.MemoryStream(results3))).ReadInt32();  
        dwHour = (new System.IO.BinaryReader(new System.IO.MemoryStream(results4))).ReadInt32();  
        dwMinute = (new System.IO.BinaryReader(new System.IO.MemoryStream(results5))).ReadInt32();  
        dwSecond = (new System.IO.BinaryReader(new System.IO.MemoryStream(results6))).ReadInt32();  
        dwDayOfWeek = (new System.IO.BinaryReader(new System.IO.MemoryStream(results7))).ReadInt32();  

        return rVal;
      } catch(Exception) {
        return false;
      }
      finally {
        gch1.Free(); 
        gch2.Free(); 
        gch3.Free(); 
        gch4.Free(); 
        gch5.Free(); 
        gch6.Free(); 
        gch7.Free(); 
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /*
    *  @brief 
    *    Configures the time of a device.
    *    To apply the time configured through this function, a device has to be reconnected.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *  @return 
    *    If the execution is successful return true, otherwise return false.
    */
    public static bool SetDeviceTime(int dwMachineNumber)
    {
      return _SetDeviceTime(dwMachineNumber) > 0;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    /*  
    *  @brief 
    *    Turns a device off.
    *
    *  @param [in] dwMachineNumber
    *    A device identification number [1~254]
    *
    *  @return 
    *    If the execution is successful return true, otherwise return false.
    */
    public static bool PowerOffDevice(int dwMachineNumber)
    {
      return _PowerOffDevice(dwMachineNumber) > 0;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    /// @brief 
    ///    Upgrades a firmware
    ///
    /// @param [in] lpszFirmwareImageFilePath
    ///    Firmware image file name
    ///
    /// @return 
    ///    If the execution is successful return true, otherwise return false.
    public static bool FirmwareUpgrade(int dwMachineNumber, string lpszFirmwareImageFilePath, EventProcessing cb)
    {
      // The path is allocated before the callback is registered, and it is freed in the finally
      // block once the upgrade call returns.
      IntPtr piPath = Marshal.StringToHGlobalUni(lpszFirmwareImageFilePath);

      // init the event processing
      event_processing = cb;

      try {
        // Progress goes through event_processing_core. According to the EventProcessing notes,
        // ActionType 3 carries the firmware codes, with 9999 meaning the end.
        int rVal = _FirmwareUpgrade(dwMachineNumber, piPath, event_processing_core, IntPtr.Zero);
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeHGlobal(piPath);
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static void DotNET()
    {
      _DotNET();
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool SetUserName(int dwMachineNumber, int dwEnrollNumber, string lpszName)
    {
      // Null names are rejected before anything is allocated.
      if(lpszName==null)
            return false;
      // The name is passed as an HGlobal Unicode string by ref. It is released with FreeHGlobal,
      // which matches this allocator.
      IntPtr piEnrollName = Marshal.StringToHGlobalUni(lpszName); // indirect call Need to be freed
      try {
        return _SetUserName(dwMachineNumber, dwEnrollNumber, ref piEnrollName) > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeHGlobal(piEnrollName); // indirect call and stringtobstr has to be freed
      }
    }

    ///////////////////////////////////////////////////////////////////////////
    public static bool GetUserName(int dwMachineNumber, int dwEnrollNumber, out string lpszName)
    {
      IntPtr piName = (IntPtr) 0;
      lpszName = "";

      try {
        // The name pointer is owned by the native library, and this method does not free it.
        byte rVal = _GetUserName(dwMachineNumber, dwEnrollNumber, out piName);
        // A zero pointer gives a null string here, so lpszName can come back null instead of "".
        lpszName = Marshal.PtrToStringUni(piName);
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
      }
    }

    // GetUserEID / SetUserEID for printing ID on the ADT.
    ///////////////////////////////////////////////////////////////////////////
    public static bool GetUserEID(int dwMachineNumber, int dwEnrollNumber, out string lpszEID)
    {
      IntPtr piEID = (IntPtr) 0;
      lpszEID = "";
      try {
        // As in GetUserName, the string buffer belongs to the native side, and a zero pointer
        // gives a null result.
        byte rVal = _GetUserEID(dwMachineNumber, dwEnrollNumber, out piEID);
        lpszEID = Marshal.PtrToStringUni(piEID);
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool SetUserEID(int dwMachineNumber, int dwEnrollNumber, string lpszEID)
    {
      if(lpszEID==null)
            return false;
      // The EID string is allocated with StringToHGlobalUni and released with FreeHGlobal in the
      // finally block.
      IntPtr piEID = Marshal.StringToHGlobalUni(lpszEID); // indirect call Need to be freed

      try {
        return _SetUserEID(dwMachineNumber, dwEnrollNumber, ref piEID) > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeHGlobal(piEID); // indirect call and stringtobstr has to be freed
      }
    }

    ///////////////////////////////////////////////////////////////////////////
    public static bool GetCompanyName(int dwMachineNumber, out string lpszCompanyName, out int dwTopOffset, out int dwColor)
    {
      byte[] results1 = new byte[4];
      byte[] results2 = new byte[4];
      IntPtr piCompanyName = (IntPtr) 0;
      GCHandle gch1 = GCHandle.Alloc(results1, GCHandleType.Pinned);
      GCHandle gch2 = GCHandle.Alloc(results2, GCHandleType.Pinned);

      lpszCompanyName = "";
      dwTopOffset = 0;
      dwColor = 0;

      try {
        IntPtr ptr1 = gch1.AddrOfPinnedObject();
        IntPtr ptr2 = gch2.AddrOfPinnedObject();
        // The company name pointer comes from native memory. The offset and color are written into
        // the two pinned buffers.
        bool rVal = (_GetCompanyName(dwMachineNumber, out piCompanyName, ptr1, ptr2) > 0); 
        // A zero pointer gives a null company name.
        lpszCompanyName = Marshal.PtrToStringUni(piCompanyName);
        dwTopOffset = (new System.IO.BinaryReader(new System.IO.MemoryStream(results1))).ReadInt32();  
        dwColor = (new System.IO.BinaryReader(new System.IO.MemoryStream(results2))).ReadInt32();  

        return rVal;
      } catch(Exception) {
        return false;
      }
      finally {
        gch1.Free();
        gch2.Free();
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool SetCompanyName(int dwMachineNumber, string lpszCompanyName, int dwTopOffset, int dwColor)
    {
      if(lpszCompanyName==null)
            return false;
      IntPtr piCompanyName = Marshal.StringToHGlobalUni(lpszCompanyName); // indirect call Need to be freed
      try {
        return _SetCompanyName(dwMachineNumber, ref piCompanyName, dwTopOffset, dwColor) > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeHGlobal(piCompanyName); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool SetCompanyName_Ext(int dwMachineNumber, string lpszCompanyName, int dwTopOffset, int dwColor, string lpszFontFace, float dwFontHeight, Int32 dwDecorationFlag)
    {
      // Both strings must be non-null. Either null returns false before anything is allocated.
      if(lpszCompanyName==null)
            return false;
      if(lpszFontFace==null)
            return false;
      // Both strings are allocated before the try block and both are freed in the finally block,
      // so an exception in the native call does not leave either one allocated.
      IntPtr piCompanyName = Marshal.StringToHGlobalUni(lpszCompanyName); // indirect call Need to be freed
      IntPtr piFont = Marshal.StringToHGlobalUni(lpszFontFace); // indirect call Need to be freed
      try {
        return _SetCompanyName_Ext(dwMachineNumber, ref piCompanyName, dwTopOffset, dwColor, ref piFont, dwFontHeight, dwDecorationFlag) > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeHGlobal(piCompanyName); // indirect call and stringtobstr has to be freed
        Marshal.FreeHGlobal(piFont); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool SetNotifyMessage_Ext(int dwMachineNumber, string lpszCompanyName, int dwTopOffset, int dwLeftOffset, int dwColor, string lpszFontFace, float dwFontHeight, Int32 dwDecorationFlag, Int32 dwSecond)
    {
      if(lpszCompanyName==null)
            return false;
      if(lpszFontFace==null)
            return false;
      // The message text and the font name are separate HGlobal allocations, and each one is freed
      // in the finally block.
      IntPtr piCompanyName = Marshal.StringToHGlobalUni(lpszCompanyName); // indirect call Need to be freed
      IntPtr piFont = Marshal.StringToHGlobalUni(lpszFontFace); // indirect call Need to be freed
      try {
        return _SetNotifyMessage_Ext(dwMachineNumber, ref piCompanyName, dwTopOffset, dwLeftOffset, dwColor, ref piFont, dwFontHeight, dwDecorationFlag, dwSecond) > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeHGlobal(piCompanyName); // indirect call and stringtobstr has to be freed
        Marshal.FreeHGlobal(piFont); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static int GetAckTimeOut()
    {
      return _GetAckTimeOut();
    }

    ////////////////////////////////////////////////////////////////////////
    public static void SetAckTimeOut(int nTimeout)
    {
      _SetAckTimeOut(nTimeout);
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool GeneralOperationXML(int dwMachineNumber, ref string lpszReqNResXML)
    {
      // The same buffer carries the request XML in and the response XML out. Only the pointer left
      // after the call is freed.
      IntPtr piXML = Marshal.StringToBSTR(lpszReqNResXML); // indirect call
      try {
        Byte rVal = _GeneralOperationXML(dwMachineNumber, ref piXML);
        // The response replaces the caller's request string only when the call does not throw.
        lpszReqNResXML = Marshal.PtrToStringBSTR(piXML);
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeBSTR(piXML); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////
        public static int GetDeviceNetworkStatus(string lpszIPAddress)
    {
      if(lpszIPAddress==null)
                return 0;
      // The IP address is passed as an HGlobal Unicode string even though the import declares
      // CharSet.None. The IntPtr is passed exactly as given.
      IntPtr piXml = Marshal.StringToHGlobalUni(lpszIPAddress); // indirect call
      int res = 0;
      try {
        res = _GetDeviceNetworkStatus(piXml);
      } catch(Exception) {
        res = 0;
      }
      finally {
        Marshal.FreeHGlobal(piXml); // indirect call and stringtobstr has to be freed
      }
      // Both an exception and a null address produce 0.
      return res;
    }

    // Utility functions for XML manipulation

    ////////////////////////////////////////////////////////////////////////
    public static int XML_ParseInt(ref string lpszXML, string lpszTagname)
    {
      IntPtr piXml = Marshal.StringToBSTR(lpszXML); // indirect call
      IntPtr piTag = Marshal.StringToBSTR(lpszTagname); // indirect call
      try {
        // -1 is the value this wrapper returns on exceptions. A parsed tag whose value is -1
        // therefore cannot be told apart from a failure.
        return _XML_ParseInt(ref piXml, piTag);
      } catch(Exception) {
        return -1;
      }
      finally {
        Marshal.FreeBSTR(piXml); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piTag); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static int XML_ParseLong(ref string lpszXML, string lpszTagname)
    {
      IntPtr piXml = Marshal.StringToBSTR(lpszXML); // indirect call
      IntPtr piTag = Marshal.StringToBSTR(lpszTagname); // indirect call
      try {
        // XML_ParseLong returns an int, the same width as XML_ParseInt, and it also uses -1 on
        // exceptions.
        return _XML_ParseLong(ref piXml, piTag);
      } catch(Exception) {
        return -1;
      }
      finally {
        Marshal.FreeBSTR(piXml); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piTag); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool _XML_ParseBoolean(ref string lpszXML, string lpszTagname)
    {
      IntPtr piXml = Marshal.StringToBSTR(lpszXML); // indirect call
      IntPtr piTag = Marshal.StringToBSTR(lpszTagname); // indirect call
      try {
        // This public method reuses the name of the native import. The call resolves to the extern
        // overload because of the IntPtr argument types.
        return _XML_ParseBoolean(ref piXml, piTag) > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeBSTR(piXml); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piTag); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool  XML_ParseString(ref string lpszXML, string lpszTagname, out string lpszValue)
    {
      IntPtr piXml = Marshal.StringToBSTR(lpszXML); // indirect call
      IntPtr piTag = Marshal.StringToBSTR(lpszTagname); // indirect call
      // because of out variable
      lpszValue = "";
      // An empty BSTR is passed by ref. The native side returns the value through it, and that
      // final pointer is the one freed.
      IntPtr piValue = Marshal.StringToBSTR(lpszValue); // indirect call
      try {
        Byte rVal = _XML_ParseString(ref piXml, piTag, ref piValue);
        // The value is copied out before piValue is freed in the finally block.
        lpszValue = Marshal.PtrToStringBSTR(piValue);
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeBSTR(piXml); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piTag); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piValue);
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool  XML_ParseBinaryByte(ref string lpszXML, string lpszTagname, IntPtr pData, int dwLen)
    {
      IntPtr piXml = Marshal.StringToBSTR(lpszXML); // indirect call
      IntPtr piTag = Marshal.StringToBSTR(lpszTagname); // indirect call
      try {
        // pData is passed by ref to the native call, but the caller's IntPtr is passed by value.
        // Any pointer the native side changes is not seen by the caller.
        return _XML_ParseBinaryByte(ref piXml, piTag, ref pData, dwLen) > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeBSTR(piXml); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piTag); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool XML_ParseBinaryWord(ref string lpszXML, string lpszTagname, IntPtr pData, int dwLen)
    {
      IntPtr piXml = Marshal.StringToBSTR(lpszXML); // indirect call
      IntPtr piTag = Marshal.StringToBSTR(lpszTagname); // indirect call
      try {
        return _XML_ParseBinaryWord(ref piXml, piTag, ref pData, dwLen) > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeBSTR(piXml); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piTag); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool XML_ParseBinaryLong(ref string lpszXML, string lpszTagname, IntPtr pData, int dwLen)
    {
      IntPtr piXml = Marshal.StringToBSTR(lpszXML); // indirect call
      IntPtr piTag = Marshal.StringToBSTR(lpszTagname); // indirect call
      try {
        return _XML_ParseBinaryLong(ref piXml, piTag, ref pData, dwLen) > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeBSTR(piXml); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piTag); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool XML_ParseBinaryUnicode(ref string lpszXML, string lpszTagname, out string pData, int dwLen)
    {
      IntPtr piXml = Marshal.StringToBSTR(lpszXML); // indirect call
      IntPtr piTag = Marshal.StringToBSTR(lpszTagname); // indirect call
      // because of out variable
      pData = "";
      // The decoded text comes back through the ref BSTR, and that BSTR is freed after it has been
      // copied into pData.
      IntPtr piData = Marshal.StringToBSTR(pData); // indirect call
      try {
        Byte rVal = _XML_ParseBinaryUnicode(ref piXml, piTag, ref piData, dwLen);
        pData = Marshal.PtrToStringBSTR(piData);
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeBSTR(piXml); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piTag); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piData);
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool XML_AddInt(ref string lpszXML, string lpszTagname, int nValue)
    {
      IntPtr piXml = Marshal.StringToBSTR(lpszXML); // indirect call
      IntPtr piTag = Marshal.StringToBSTR(lpszTagname); // indirect call
      try {
        // The native side appends to the XML through the ref pointer. The updated text is read
        // back before the BSTR is freed.
        Byte rVal = _XML_AddInt(ref piXml, piTag, nValue);
        lpszXML = Marshal.PtrToStringBSTR(piXml);
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeBSTR(piXml); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piTag); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool XML_AddLong(ref string lpszXML, string lpszTagname, int dwValue)
    {
      IntPtr piXml = Marshal.StringToBSTR(lpszXML); // indirect call
      IntPtr piTag = Marshal.StringToBSTR(lpszTagname); // indirect call
      try {
        // The int is passed as Int32, the same width as in XML_AddInt.
        Byte rVal = _XML_AddLong(ref piXml, piTag, dwValue);
        lpszXML = Marshal.PtrToStringBSTR(piXml);
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeBSTR(piXml); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piTag); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool XML_AddBoolean(ref string lpszXML, string lpszTagname, bool bValue)
    {
      IntPtr piXml = Marshal.StringToBSTR(lpszXML); // indirect call
      IntPtr piTag = Marshal.StringToBSTR(lpszTagname); // indirect call
      try {
        // The bool is narrowed to a byte, 1 for true and 0 for false, to match the native byte
        // parameter.
        Byte rVal = _XML_AddBoolean(ref piXml, piTag, bValue == true ? (byte) 0x1 : (byte) 0x0);
        lpszXML = Marshal.PtrToStringBSTR(piXml);
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeBSTR(piXml); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piTag); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool  XML_AddString(ref string lpszXML, string lpszTagname, string lpszValue)
    {
      IntPtr piXml = Marshal.StringToBSTR(lpszXML); // indirect call Need to be freed
      IntPtr piTag = Marshal.StringToBSTR(lpszTagname); // indirect call Need to be freed
      // The value is an HGlobal string, while the XML and the tag are BSTRs. Each is released with
      // its own matching free call.
      IntPtr piValue = Marshal.StringToHGlobalUni(lpszValue); // indirect call Need to be freed
      try {
        Byte rVal = _XML_AddString(ref piXml, piTag, piValue);
        lpszXML = Marshal.PtrToStringBSTR(piXml);
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeBSTR(piXml); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piTag); // indirect call and stringtobstr has to be freed
        Marshal.FreeHGlobal(piValue); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool  XML_AddBinaryByte(ref string lpszXML, string lpszTagname, IntPtr dwData, int dwLen)
    {
      IntPtr piXml = Marshal.StringToBSTR(lpszXML); // indirect call
      IntPtr piTag = Marshal.StringToBSTR(lpszTagname); // indirect call
      try {
        // dwData is a caller-owned buffer holding dwLen items. Only the XML and tag strings are
        // allocated here.
        Byte rVal = _XML_AddBinaryByte(ref piXml, piTag, dwData, dwLen);
        lpszXML = Marshal.PtrToStringBSTR(piXml);
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeBSTR(piXml); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piTag); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool XML_AddBinaryWord(ref string lpszXML, string lpszTagname, IntPtr dwData, int dwLen)
    {
      IntPtr piXml = Marshal.StringToBSTR(lpszXML); // indirect call
      IntPtr piTag = Marshal.StringToBSTR(lpszTagname); // indirect call
      try {
        Byte rVal = _XML_AddBinaryWord(ref piXml, piTag, dwData, dwLen);
        lpszXML = Marshal.PtrToStringBSTR(piXml);
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeBSTR(piXml); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piTag); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool XML_AddBinaryLong(ref string lpszXML, string lpszTagname, IntPtr dwData, int dwLen)
    {
      IntPtr piXml = Marshal.StringToBSTR(lpszXML); // indirect call
      IntPtr piTag = Marshal.StringToBSTR(lpszTagname); // indirect call
      try {
        Byte rVal = _XML_AddBinaryLong(ref piXml, piTag, dwData, dwLen);
        lpszXML = Marshal.PtrToStringBSTR(piXml);
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeBSTR(piXml); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piTag); // indirect call and stringtobstr has to be freed
      }
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool XML_AddBinaryUnicode(ref string lpszXML, string lpszTagname, string lpszData)
    {
      IntPtr piXml = Marshal.StringToBSTR(lpszXML); // indirect call Need to be freed
      IntPtr piTag = Marshal.StringToBSTR(lpszTagname); // indirect call Need to be freed
      // The data string uses the HGlobal allocator and is freed with FreeHGlobal. The XML and tag
      // are BSTRs.
      IntPtr piData = Marshal.StringToHGlobalUni(lpszData); // indirect call Need to be freed
      try {
        Byte rVal = _XML_AddBinaryUnicode(ref piXml, piTag, piData);
        lpszXML = Marshal.PtrToStringBSTR(piXml);
        return rVal > 0;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeBSTR(piXml); // indirect call and stringtobstr has to be freed
        Marshal.FreeBSTR(piTag); // indirect call and stringtobstr has to be freed
        Marshal.FreeHGlobal(piData); // indirect call and stringtobstr has to be freed
      }
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////
    public static bool GetPhotoLogData(int dwMachineNumber, int dwEnrollNumber, int dwYear, int dwMonth, int dwDay, int dwHour, int dwMinute, int dwSecond, out int dwSize, IntPtr dwData)
    {
      byte[] results = new byte[4];
      GCHandle gch = GCHandle.Alloc(results, GCHandleType.Pinned);

      dwSize = 0;

      try {
        IntPtr ptr = gch.AddrOfPinnedObject();

        // The caller owns dwData and must size it large enough for the photo. The size actually
        // written comes back through the pinned buffer.
        bool rVal = (_GetPhotoLogData(dwMachineNumber, dwEnrollNumber, dwYear, dwMonth, dwDay, dwHour, dwMinute, dwSecond, ptr, dwData) > 0);

        // dwSize is read even on failure, so check the return value before trusting it.
        dwSize = (new System.IO.BinaryReader(new System.IO.MemoryStream(results))).ReadInt32();  
        
        return rVal;
      } catch(Exception) {
        return false;
      }
      finally {
        gch.Free(); 
      }

    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////
    public static bool GetUserPhoto(int dwMachineNumber, int dwEnrollNumber, out int dwSize, IntPtr dwData)
    {
      byte[] results = new byte[4];
      GCHandle gch = GCHandle.Alloc(results, GCHandleType.Pinned);

      dwSize = 0;
      
      try {
        IntPtr ptr = gch.AddrOfPinnedObject();

        // The user photo size comes back through the pinned 4-byte buffer. The image bytes are
        // written into the caller's dwData buffer.
        bool rVal = (_GetUserPhoto(dwMachineNumber, dwEnrollNumber, ptr, dwData) > 0);

        dwSize = (new System.IO.BinaryReader(new System.IO.MemoryStream(results))).ReadInt32();  
        
        return rVal;
      } catch(Exception) {
        return false;
      }
      finally {
        gch.Free(); 
      }
    }   
    ///////////////////////////////////////////////////////////////////////////////////////////////////
    public static bool SetUserPhoto(int dwMachineNumber, int dwEnrollNumber, int dwSize, IntPtr dwData)
    {
      // dwSize gives the number of bytes in dwData that the device receives.
      return (_SetUserPhoto(dwMachineNumber, dwEnrollNumber, dwSize, dwData) > 0);
    }

    ////////////////////////////////////////////////////////////////////////
    public static bool VoIP_Init(string lpszRingWaveFile, out string lpszErrorMessage, int dwReserved, VoipMessage voipEventHandler)
    {
      // A null ring file name makes StringToHGlobalUni return IntPtr.Zero, which is then passed on
      // to the native call. FreeHGlobal accepts zero, so the finally block still runs cleanly.
      IntPtr piRingFile = Marshal.StringToHGlobalUni(lpszRingWaveFile); // indirect call Need to be freed

      lpszErrorMessage = "";
      IntPtr piErr = (IntPtr) 0;

      try {
        // IntPtr.Zero is passed as the context. The native side reports events through
        // voip_message_core, which ignores the context.
        bool rVal = (_VoIP_Init(piRingFile, out piErr, dwReserved, IntPtr.Zero, voip_message_core) > 0);
        // The error text is read from a pointer owned by the native library and is never freed
        // here. If the native call leaves piErr at zero, PtrToStringUni returns null, so
        // lpszErrorMessage can come back null instead of "".
        lpszErrorMessage = Marshal.PtrToStringUni(piErr);
        return rVal;
      } catch(Exception) {
        return false;
      }
      finally {
        Marshal.FreeHGlobal(piRingFile);
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    public static void VoIP_SendCommand(int dwCommand, int dwParam, int dwReserved)
    {
      _VoIP_SendCommand(dwCommand, dwParam, dwReserved);
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    public static int VoIP_GetStatus()
    {
      return _VoIP_GetStatus();
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    public static void VoIP_GetClientInfo(int[] dwParams)
    {
      // The caller's array itself is pinned, so the native side writes straight into it. The array
      // must be large enough for everything the native side fills in.
      GCHandle gch = GCHandle.Alloc(dwParams, GCHandleType.Pinned); // if we use unsafe flag then no need to do that

      try {
        IntPtr ptr = gch.AddrOfPinnedObject();

        // Exceptions are swallowed, so on failure dwParams keeps whatever it held before the call.
        _VoIP_GetClientInfo(ptr);
      } catch(Exception) {
      }
      finally {
          gch.Free(); 
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // NOTE dwImage size(> = width*height*4*2)
    public static bool VoIP_GetImage(IntPtr dwImage)
    {
      // Per the size note, a 640x480 image needs at least 640*480*4*2 = 2,457,600 bytes.
      return (_VoIP_GetImage(dwImage) > 0);
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // NOTE dwImage size(> = dwWidth*dwHeight*4*2)
    public static bool VoIP_GetImageExt(IntPtr dwImage, out int dwWidth, out int dwHeight)
    {
      byte[] results1 = new byte[4];
      byte[] results2 = new byte[4];
      GCHandle gch1 = GCHandle.Alloc(results1, GCHandleType.Pinned);
      GCHandle gch2 = GCHandle.Alloc(results2, GCHandleType.Pinned);

      dwWidth = 0;
      dwHeight = 0;

      try {
        IntPtr ptr1 = gch1.AddrOfPinnedObject();
        IntPtr ptr2 = gch2.AddrOfPinnedObject();
        // The width and height come back through pinned buffers. dwImage must already be large
        // enough, because its size cannot be checked here.
        bool rVal= (_VoIP_GetImageExt(dwImage, ptr1, ptr2) > 0);

        dwWidth = (new System.IO.BinaryReader(new System.IO.MemoryStream(results1))).ReadInt32();
        dwHeight = (new System.IO.BinaryReader(new System.IO.MemoryStream(results2))).ReadInt32();

        return rVal;
      } catch(Exception) {
        return false;
      }
      finally {
        gch1.Free();
        gch2.Free();
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    public static bool VoIP_DeInit(int dwReserved)
    {
      // The managed handler is cleared before native deinit, so late callbacks raised during
      // shutdown fall through the null check in voip_message_core.
      voip_message = null;
      return (_VoIP_DeInit(dwReserved) > 0);
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /// Discovers all of the accessible devices on a network during a given time period.
    /// @brief 
    ///   The function can discover all of the accessible devices to which the user can access through the network in a given time period.
    ///   Only ZK Finger-t/FaceReader devices can be discovered.
    ///
    /// @param[in] dwTimeout
    ///   Method's timeout in milliseconds
    /// @param[out] callback
    ///   Callback function to receive result of discovering
    ///
    /// @return
    //    A counter ofdiscovered device
    ////////////////////////////////////////////////////////////////////////////////////////////////////

    // Callback function to daemon that discovers the accessible devices on the network for a given time period. To set ID, PW to the unregistered (undefined) device, send <SetAuthenticationKey/> and <SetUserInfo/> to the DeviceID that has been called back, which is the same as the JSON/XML transfer method as defined in Protocol Reference Guides for Web Protocols.

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    public static Int32 DiscoverDevices(Int32 dwTimeout, DiscoveredDevice callback)
    {
      // Call to init "non-registed device detection"
       discovered_device = callback;

       // The static bridge is passed as the callback. The return value is the count of devices
       // discovered.
       return _DiscoverDevices(dwTimeout, IntPtr.Zero, discovered_device_core);
    }

	////////////////////////////////////////////////////////////////////////////////////////////////
	/// 
	/// @brief Begin capture
	///
	/// @param dwMachineNumber Device number
	///
	/// @param dwEnrollNumber Enroll number to register
	///
	/// @param dwFpNumber finger number to register
	///
	/// @return If the operation is successful return TRUE, otherwise return FALSE.
	public static bool EnrollImageStart(Int32 dwMachineNumber , Int32 dwEnrollNumber , Int32 dwFpNumber)
	{
		return (_EnrollImageStart(dwMachineNumber, dwEnrollNumber, dwFpNumber) > 0);
	}

	////////////////////////////////////////////////////////////////////////////////////////////////
	/// 
	/// @brief One of the captures. Repeated Attach a fingerprint six times
	///
	/// @param dwMachineNumber Device number
	///
	/// @param nStep Step of whole phase
	///
	/// @param lpszImageFilePath Bitmap file path
	///
	///	@return If the operation is successful return TRUE, otherwise return FALSE.
	public static bool EnrollImageNth(Int32 dwMachineNumber , Int32 nStep, string lpszImageFilePath)
	{
		// A null path gives IntPtr.Zero, and FreeHGlobal still accepts that in the finally block.
		IntPtr piPath = Marshal.StringToHGlobalUni(lpszImageFilePath);
		try
        {
		  // nStep selects which capture of the repeated sequence this image belongs to.
		  // EnrollImageStart comes first and EnrollImageEnd finishes the sequence.
		  Byte rVal = _EnrollImageNth(dwMachineNumber, nStep, piPath);
          return rVal > 0;
        }
        catch(Exception)
        {
		  return false;
        }
        finally {
          Marshal.FreeHGlobal(piPath);
        }
	}
	////////////////////////////////////////////////////////////////////////////////////////////////
	/// 
	/// @brief One of the captures. Repeated Attach a fingerprint six times
	///
	/// @param dwMachineNumber Device number
	///
	/// @param nStep Step of whole phase
	///
	/// @param dwData Bit map(Little endian)
	///
	///	@return If the operation is successful return TRUE, otherwise return FALSE.
	public static bool EnrollImageNthLE(Int32 dwMachineNumber , Int32 nStep, IntPtr dwData)
	{
		// The caller owns dwData and passes it straight through.
		return (_EnrollImageNthLE(dwMachineNumber, nStep, dwData) > 0);
	}

	////////////////////////////////////////////////////////////////////////////////////////////////
	/// 
	/// @brief Capture termination
	///
	/// @param dwMachineNumber Device number
	///
	///	@return If the operation is successful return TRUE, otherwise return FALSE.
	public static bool EnrollImageEnd(Int32 dwMachineNumber)
	{
		return (_EnrollImageEnd(dwMachineNumber) > 0);
	}

	////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// GUI customizing
	//	@brief Set Display Name
	//
	//	@param dwMachineNumber Device number
	//
	//	@param dwKeyIndex Key index number (between 1 and 16)
	//
	//	@param lpszKeyName Display name
	//
	//	@param lpszFontFace A font name to be displayed
	//
	//	@param dwFontHeight A font size
	//
	//	@param dwDecorationFlag Font decoration flags (bold 0x01, italic 0x02, underline 0x04, strikeout 0x08)
	//
	//	@param dwColor Text color
	/// </summary>
	public static bool SetFunckeyName(Int32 dwMachineNumber , Int32 dwKeyIndex, string lpszKeyName, string lpszFontFace, float dwFontHeight , Int32 dwDecorationFlag , Int32 dwColor, Int32 dwReserved)
	{
		// Null strings are rejected before any allocation takes place.
		if(lpszKeyName==null)
            return false;
		if(lpszFontFace==null)
            return false;
		// The key name and the font face are both HGlobal Unicode strings, passed by ref and freed
		// in the finally block.
		IntPtr piKeyName = Marshal.StringToHGlobalUni(lpszKeyName); // indirect call Need to be freed
		IntPtr piFace = Marshal.StringToHGlobalUni(lpszFontFace); // indirect call Need to be freed
		try
        {
		  return (_SetFunckeyName(dwMachineNumber, dwKeyIndex, ref piKeyName, ref piFace, dwFontHeight, dwDecorationFlag, dwColor, dwReserved) > 0);
        }
        catch(Exception)
        {
          return false;
        }
		finally
		{
		  Marshal.FreeHGlobal(piKeyName); // indirect call and stringtobstr has to be freed
		  Marshal.FreeHGlobal(piFace); // indirect call and stringtobstr has to be freed
		}
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Obtains the assigned key name.
	/// @brief 
	///    The function obtains the assigned key name.
	///
	/// @param dwMachineNumber Device number
	///
	/// @param dwKeyIndex Index number of function keys (1~16)
	///
	/// @param lpszKeyName Display name of a function key
	/// </summary>
	public static bool GetFunckeyName(Int32 dwMachineNumber , Int32 dwKeyIndex, out string lpszKeyName)
	{
		IntPtr piKeyName = (IntPtr) 0;
		lpszKeyName = "";

		try
        {
		  byte rVal = _GetFunckeyName(dwMachineNumber, dwKeyIndex, out piKeyName);
		  // The key name buffer belongs to the native side, and a zero pointer gives a null
		  // lpszKeyName.
		  lpszKeyName = Marshal.PtrToStringUni(piKeyName);
		  return rVal > 0;
        }
        catch(Exception)
        {
		  return false;
        }
		finally
		{
		}
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Sets up background image.
	/// @brief 
	///    The function sets up background image.
	///
	/// @param dwMachineNumber Device number
	///
	/// @param lpszBitmapFile Bit map file name
	/// </summary>
	public static bool SetBackgroundImage(Int32 dwMachineNumber, string lpszBitmapFile)
	{
		if(lpszBitmapFile==null)
            return false;
		// The bitmap path is allocated with StringToHGlobalUni and freed with FreeHGlobal in the
		// finally block.
		IntPtr piBitmapFile = Marshal.StringToHGlobalUni(lpszBitmapFile); // indirect call Need to be freed
		try
        {
		  return (_SetBackgroundImage(dwMachineNumber , ref piBitmapFile) > 0);
        }
        catch(Exception)
        {
          return false;
        }
		finally
		{
		  Marshal.FreeHGlobal(piBitmapFile); // indirect call and stringtobstr has to be freed
		}
	}


	////////////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	// Utility
	//	Converts the value from the Gregorian calendar to the Persian calendar.
	//	@brief 
	//		The function converts the value from the Gregorian calendar to the Persian calendar.
	//
	//	@param dwYear Year
	//	@param dwMonth Month
	//	@param dwDay Day
	/// </summary>
	public static void Util_ConvertGregorian2Persian(ref int dwYear, ref int dwMonth, ref int dwDay)
	{
		// Each int is boxed and the box is pinned, so the native call writes straight into the
		// boxed copy rather than into the caller's variable. That is why the results are read back
		// from Target afterwards.
		GCHandle gch1 = GCHandle.Alloc(dwYear, GCHandleType.Pinned);
		GCHandle gch2 = GCHandle.Alloc(dwMonth, GCHandleType.Pinned);
		GCHandle gch3 = GCHandle.Alloc(dwDay, GCHandleType.Pinned);

		try
        {
		  _Util_ConvertGregorian2Persian(gch1.AddrOfPinnedObject(), gch2.AddrOfPinnedObject(), gch3.AddrOfPinnedObject());
		  // Unboxing Target picks up what the native call wrote into the pinned box. Without these
		  // three assignments the ref arguments would come back unchanged.
		  dwYear = (int)gch1.Target;
		  dwMonth = (int)gch2.Target;
		  dwDay = (int)gch3.Target;
        }
        catch(Exception)
        {
        }
		finally
		{
		  gch1.Free();
		  gch2.Free();
		  gch3.Free();
		}

		return;
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	//	Converts the value from the Persian calendar to the Gregorian calendar.
	//	@brief 
	//		The function converts the value from the Persian calendar to the Gregorian calendar.
	//
	//	@param dwYear Year
	//	@param dwMonth Month
	//	@param dwDay Day
	/// </summary>
	public static void Util_ConvertPersian2Gregorian(ref int dwYear, ref int dwMonth, ref int dwDay)
	{
		// Each int is boxed and the box is pinned, so the native call converts the values in place
		// inside the boxes. The caller's ref variables are updated only by the Target reads after
		// the call.
		GCHandle gch1 = GCHandle.Alloc(dwYear, GCHandleType.Pinned);
		GCHandle gch2 = GCHandle.Alloc(dwMonth, GCHandleType.Pinned);
		GCHandle gch3 = GCHandle.Alloc(dwDay, GCHandleType.Pinned);

		try
        {
		  _Util_ConvertPersian2Gregorian(gch1.AddrOfPinnedObject(), gch2.AddrOfPinnedObject(), gch3.AddrOfPinnedObject());
		  // These reads copy the converted values out of the pinned boxes into the ref arguments.
		  // If the native call throws, the catch leaves the caller's year, month and day as they
		  // were.
		  dwYear = (int)gch1.Target;
		  dwMonth = (int)gch2.Target;
		  dwDay = (int)gch3.Target;
        }
        catch(Exception)
        {
        }
		finally
		{
		  gch1.Free();
		  gch2.Free();
		  gch3.Free();
		}

		return;
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Converts the fp template to or from the packet template.
	///	@brief 
    ///    The SDK provides the 2 type templates (Raw data and Packet data). For examples, MiniDB VB sample interface calls the SDK command 
	///		with the packet template and MiniDB VC sample code calls it with the raw template. This function converts the fp template between the raw template and the packet template.
	///
	///	@param dwTemplateRaw The raw fp template
	///
	///	@param dwTemplatePacket The packet fp template
	///
	///	@param bFromRaw If this value is TRUE, converts raw to packet. Otherwise, packet to raw.
    /// </summary>
	public static bool Util_ConvertTemplate(IntPtr dwTemplateRaw , IntPtr dwTemplatePacket , bool bFromRaw)
	{
		// bFromRaw chooses the direction: true converts raw to packet, false converts packet to
		// raw. Both buffers belong to the caller.
		return _Util_ConvertTemplate(dwTemplateRaw, dwTemplatePacket, bFromRaw);
	}

  } // end of class SFC3KPCDLL
} // end of namespace sfc3k
