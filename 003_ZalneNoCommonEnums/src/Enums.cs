/*
 * Defines the shared enumerations, nested in one container class, that give names to numeric
 * codes: user roles, serial speeds, card kinds, timeouts, event and result codes, command names,
 * peripheral and setting bitmasks, UI message keys and time zone identifiers. The code holds no
 * state and no logic, so names and integers are converted by casting. Some enums give each member
 * its own bit so several fit in one integer. Others number members one after another, and those
 * without explicit values take their numbers from declaration order, so inserting or moving a
 * member renumbers every later one. The only attribute used is Description, from
 * System.ComponentModel, on the time zone members.
 */
using System;
using System.ComponentModel;

namespace ZalneNo.CommonEnums
{
    /// <summary>
    /// A container only: a non-static class with no fields or methods, whose nested enums are
    /// reached as Enums.AdminLevel, Enums.EventId and so on. Because a nested DayOfWeek is declared
    /// here, code inside this class that writes DayOfWeek unqualified gets the nested enum, not
    /// System.DayOfWeek.
    /// </summary>
    public class Enums
    {
        /// <summary>
        /// Roles are numbered 0 to 4 with no gaps, and default(AdminLevel) is 0, User, so an unset
        /// field reads as the first role. Member names are used exactly as written, SpacialUser
        /// included, and that text is what ToString returns and Enum.Parse expects.
        /// </summary>
        public enum AdminLevel
        {
            User = 0,
            Admin = 1,
            NetworkAdmin = 2,
            UsersAdmin = 3,
            SpacialUser = 4
        }
        /// <summary>
        /// Each member's value is the speed its name shows, so (int)BaudRate.B57600 is 57600 and no
        /// lookup table is needed. Casting an unlisted number such as 4800 to BaudRate does not
        /// throw; it yields an unnamed value, which Enum.IsDefined reports as false.
        /// default(BaudRate) is 0, which has no name.
        /// </summary>
        public enum BaudRate
        {
            B9600 = 9600,
            B19200 = 19200,
            B38400 = 38400,
            B57600 = 57600,
            B115200 = 115200
        }
        /// <summary>
        /// Explicit hexadecimal codes are declared out of numeric order (EM4100 = 0x02 comes before
        /// MIFARE1K = 0x01); declaration order has no effect on the values. The codes sit in
        /// clusters, 0x01–0x03, 0x10–0x11, 0x20–0x22, 0x30, 0x50 and 0x60–0x63, with gaps between
        /// them, so a number from elsewhere needs Enum.IsDefined before it is treated as a named
        /// card type. Zero has no member.
        /// </summary>
        public enum CardType
        {
            EM4100 = 0x02,
            MIFARE1K = 0x01,
            MIFARE4K = 0x03,
            HID = 0x10,
            T5567 = 0x11,
            TwoNdCard = 0x20,
            ISO14443B = 0x21,
            FELICA = 0x22,
            Label15693 = 0x30,
            CPUCard = 0x50,
            MifareCard = 0x60,
            HIDCard = 0x61,
            NormalCard = 0x62,
            EEMarineCard = 0x63
        }
        /// <summary>
        /// Each value is the number of seconds its name shows, so MT_1m = 60 and MT_30m = 1800, and
        /// a value can be used as a seconds count directly. MT_None = -1 is the only negative
        /// member and stands for no timeout. Turning it into a TimeSpan with TimeSpan.FromSeconds
        /// gives a negative interval, so it has to be tested for before any conversion.
        /// </summary>
        public enum MenuTimeout
        {
            MT_None = -1,
            MT_10s = 10,
            MT_20s = 20,
            MT_30s = 30,
            MT_1m = 60,
            MT_2m = 120,
            MT_10m = 600,
            MT_30m = 1800
        }
        /// <summary>
        /// Values are whole seconds from 1 to 10, with 6, 8 and 9 absent. Unlike the menu and
        /// backlight enums it has no None member and no member for 0, so default(MessageTimeout) is
        /// an unnamed value.
        /// </summary>
        public enum MessageTimeout
        {
            MsgT_1s = 1,
            MsgT_2s=2,
            MsgT_3s=3,
            MsgT_4s=4,
            MsgT_5s=5,
            MsgT_7s = 7,
            MsgT_10s=10
        }
        /// <summary>
        /// Same layout as MenuTimeout: seconds in the value and -1 for none. The steps differ: the
        /// list starts at 15 instead of 10 and has no 20-second member. A cast between the two
        /// enums by value can therefore land on nothing: (BacklightTimeout)MenuTimeout.MT_10s is
        /// 10, which names no backlight member.
        /// </summary>
        public enum BacklightTimeout
        {
            BT_None = -1,
            BT_15s = 15,
            BT_30s = 30,
            BT_1m = 60,
            BT_2m = 120,
            BT_10m = 600,
            BT_30m = 1800
        }
        /// <summary>
        /// Single-bit values, so bitwise OR combines them without overlap, and all four together
        /// give 0x000F; test one with (value &amp; DateTime_Flag.TimeZone) != 0. The first member
        /// is named DateTime but does not clash with System.DateTime, because enum members are
        /// always reached through the enum name, as DateTime_Flag.DateTime.
        /// </summary>
        public enum DateTime_Flag : int
        {
            DateTime = 0x0001,
            TimeZone = 0x0002,
            DayLightSaving = 0x0004,
            DayLightActive = 0x0008,
        }
        /// <summary>
        /// Event codes with explicit int values, grouped in blocks with gaps between them, such as
        /// 0x0033 to 0x0040 and 0x00A0 to 0x00B4. Zero has no member, so default(EventId) is
        /// unnamed, and a number inside a gap casts without error to an unnamed value;
        /// Enum.IsDefined tells the two apart. The values are not bits: Identify_Finger_Only (2) |
        /// Identify_Card_Only (4) = 6, which is Verify_Card_And_Finger, so compare with equality.
        /// </summary>
        public enum EventId : int
        {
            Identify_Success = 0x0001,
            Identify_Finger_Only = 0x0002,
            Identify_Face_Only = 0x0003,
            Identify_Card_Only = 0x0004,
            Verify_Finger_And_Pin = 0x0005,
            Verify_Card_And_Finger = 0x0006,
            Verify_Card_And_PIN = 0x0007,
            Verify_Card_And_Finger_And_Pin = 0x0008,
            Verify_ID_And_Finger = 0x0009,
            Verify_ID_And_Pin = 0x000A,
            Verify_ID_And_Pin_And_Finger = 0x000B,
            Verify_ID_And_Card = 0x000C,
            Verify_ID_And_Pin_And_Card = 0x000D,
            Identify_Duress_Success = 0x000E,
            Verify_Duress_Success = 0x000F,
            Traffic_With_Admin = 0x0010,
            Traffic_With_Same_Group = 0x0011,
            Traffic_With_Another_Persons = 0x0012,
            Traffic_With_Another = 0x0013,
            Traffic_With_Special_Person = 0x0014,
            Multi_Auth_Timeout = 0x0015,
            /// <summary>
            /// The failure codes continue the first run with no gap, from 0x0016 up to
            /// Group_Disable = 0x0033; the next member jumps to 0x0040.
            /// </summary>
            Identify_Fail = 0x0016,
            Identify_Timeout = 0x0017,
            Verify_Failed = 0x0018,
            Verify_Duress_Failed = 0x0019,
            Identify_Fail_User_Not_match = 0x001A,
            Identify_Fail_User_Not_Exist = 0x001B,
            Identify_Fail_Finger_Not_Found = 0x001C,
            Identify_Fail_card_not_exist = 0x001D,
            Identify_Fail_card_Invalid = 0x001E,
            User_Does_Not_Finger = 0x001F,
            User_Does_Not_Password = 0x0020,
            User_Does_Not_Card = 0x0021,
            Not_In_AccessZone = 0x0022,
            AntiPassBack_Enter_Failed = 0x0023,
            AntiPassBack_Exit_Failed = 0x0024,
            Entrance_Limited_Failed = 0x0025,
            InterLock_Failed = 0x0026,
            Min_Duration_Failed = 0x0027,
            Min_Duration_AccessZone_Failed = 0x0028,
            /// <summary>
            /// The uppercase 0X prefix is accepted by C# the same as 0x, so this value is 41, one
            /// above Min_Duration_AccessZone_Failed.
            /// </summary>
            Master_Disconnected = 0X0029,
            Traffic_Fail_Exception = 0x002A,
            TimeZone_Failed = 0x002B,
            User_Disable = 0x002C,
            Password_Wrong = 0x002D,
            Auth_Mode_Failed = 0x002E,
            Expire_date_Wrong = 0x002F,
            Start_date_Wrong = 0x0030,
            Is_Black_List = 0x0031,
            Holiday_Restricted = 0x0032,
            Group_Disable = 0x0033,
            /// <summary>
            /// Group change events 0x0040–0x0045 line up with the user change events at
            /// 0x0059–0x005E: each user code is its group counterpart plus 0x19. For example,
            /// Group_Time_Zone_Changed 0x0043 + 0x19 = 0x005C = User_Time_Zone_Changed. This offset
            /// holds only while both blocks keep the same order.
            /// </summary>
            Group_Auth_Mode_Changed = 0x0040,
            Group_Multi_Auth_Time_Out_Changed = 0x0041,
            Group_Other_Person_Number_Changed = 0x0042,
            Group_Time_Zone_Changed = 0x0043,
            Group_Traffic_Type_Changed = 0x0044,
            Group_Auth_Mode_Changed_to_Device_Default = 0x0045,
            User_Auth_Mode_Changed = 0x0059,
            User_Multi_Auth_Time_Out_Changed = 0x005A,
            User_Other_Person_Number_Changed = 0x005B,
            User_Time_Zone_Changed = 0x005C,
            User_Traffic_Type_Changed = 0x005D,
            User_Auth_Mode_Changed_to_Device_Default = 0x005E,
            /// <summary>
            /// Three device-level auth mode events, 0x0072–0x0074, named in the same Finger, Card,
            /// ID order that AuthCategory numbers 0, 1 and 2.
            /// </summary>
            Device_Auth_Mode_Finger_Category_Changed = 0x0072,
            Device_Auth_Mode_Card_Category_Changed = 0x0073,
            Device_Auth_Mode_ID_Category_Changed = 0x0074,
            /// <summary>
            /// User record events run 0x007D–0x0082, then enrolment, scan and delete failures
            /// 0x0092–0x0096; nothing is defined from 0x0083 to 0x0091.
            /// </summary>
            User_Enrolled = 0x007D,
            User_Deleted = 0x007E,
            User_Info_Edited = 0x007F,
            User_Card_Edited = 0x0080,
            User_Finger_Edited = 0x0081,
            User_Image_Edited = 0x0082,
            Enroll_Bad_Finger = 0x0092,
            Enroll_Failed = 0x0093,
            Scan_Finger_Failed = 0x0094,
            Scan_Card_Failed = 0x0095,
            Delete_User_Failed = 0x0096,
            /// <summary>
            /// Deleted_All_Users stands alone at 0x00A0; the group configuration block after it
            /// starts at 0x00B4.
            /// </summary>
            Deleted_All_Users = 0x00A0,
            Group_Added = 0x00B4,
            Group_Name_Changed = 0x00B5,
            Max_Traffic_Per_User_Changed = 0x00B6,
            Max_Traffic_Duration_Changed = 0x00B7,
            Max_Traffic_Duration_Per_User_Changed = 0x00B8,
            Group_Is_Active_Changed = 0x00B9,
            Group_Private_Auth_Mode_Changed = 0x00BA,
            TimeZone_Added_To_Group = 0x00BB,
            TimeZone_Removed_From_Group = 0x00BC,
            /// <summary>
            /// The zone block runs without gaps from 0x00C8 to 0x00E4, ending with the alarm start
            /// and stop pairs at 0x00E1–0x00E4.
            /// </summary>
            Zone_Added = 0x00C8,
            Zone_Removed = 0x00C9,
            Zone_Name_Changed = 0x00CA,
            Zone_Is_Active_Changed = 0x00CB,
            Zone_Time_Zone_Changed = 0x00CC,
            Zone_Reset_Time_Changed = 0x00CD,
            Zone_Reset_Day_Changed = 0x00CE,
            In_Case_Disconnect_Changed = 0x00CF,
            Zone_Min_Traffic_Duration_Changed = 0x00D0,
            AntiPassBack_Is_Active_Changed = 0x00D1,
            Entrance_Limit_Is_Active_Changed = 0x00D2,
            Entrance_Limit_Added = 0x00D3,
            Entrance_Limit_Deleted = 0x00D4,
            Entrance_Limit_From_Time_Changed = 0x00D5,
            Entrance_Limit_To_Time_Changed = 0x00D6,
            Entrance_Limit_Max_Traffic_Count_Changed = 0x00D7,
            Extra_Zone_Added = 0x00D8,
            Extra_Zone_deleted = 0x00D9,
            Extra_Zone_Name_Changed = 0x00DA,
            Extra_Zone_Zone_ID_Changed = 0x00DB,
            Extra_Zone_Is_Active_Changed = 0x00DC,
            Extra_Zone_Zone_Type_Changed = 0x00DD,
            Extra_Zone_In_Case_Of_Disconnected_Changed = 0x00DE,
            Group_Added_To_Zone = 0x00DF,
            Group_Removed_From_Zone = 0x00E0,
            Alarm_zone_Alarm_Started = 0x00E1,
            Fire_zone_Alarm_Started = 0x00E2,
            Alarm_zone_Alarm_Stoped = 0x00E3,
            Fire_zone_Alarm_Stoped = 0x00E4,
            /// <summary>
            /// TNA entries take 0x00F0–0x00F2 and time zone entries 0x00FF–0x0101. Time_Zone_Added
            /// (0x00FF) and TimeZone_Failed (0x002B) differ in name only by an underscore yet are
            /// unrelated codes, so code should use the member itself rather than a name spelled by
            /// hand.
            /// </summary>
            TNA_Added = 0x00F0,
            TNA_Removed = 0x00F1,
            TNA_Modified = 0x00F2,
            Time_Zone_Added = 0x00FF,
            Time_Zone_Deleted = 0x0100,
            All_Time_Zone_Deleted = 0x0101,
            /// <summary>
            /// The device setting block runs from Turn_On = 0x010E through
            /// Take_Photo_Time_Zone_Deleted = 0x013F with no gaps, giving 0x013F - 0x010E + 1 = 50
            /// consecutive codes.
            /// </summary>
            Turn_On = 0x010E,
            Enter_Menu = 0x010F,
            Precard_Added = 0x0110,
            Precard_Deleted = 0x0111,
            FunctionKey_Added = 0x0112,
            FunctionKey_Deleted = 0x0113,
            Backlight_Timeout_Changed = 0x0114,
            Finger_Is_Active_Changed = 0x0115,
            Card_Is_Active_Changed = 0x0116,
            Check_Duplicate_Face_Changed = 0x0117,
            Check_Duplicate_Finger_Changed = 0x0118,
            Date_Is_Shamsi_Changed = 0x0119,
            Day_Light_Saving_Changed = 0x011A,
            Day_Light_Saving_Added = 0x011B,
            Day_Light_Saving_Removed = 0x011C,
            Default_Precard_Code_Changed = 0x011D,
            Default_Precard_Name_Changed = 0x011E,
            Device_Is_Active_Changed = 0x011F,
            Device_Default_Time_Zone_Changed = 0x0120,
            Enroll_User_Default_Group_Changed = 0x0121,
            Extra_Settings_Changed = 0x0122,
            Func_Keys_Is_Active_Changed = 0x0123,
            Custom_Voice_Is_Active_Changed = 0x0124,
            IR_Sensitivity_Changed = 0x0125,
            Image_Type_Changed = 0x0126,
            KeyPad_Is_Active_Changed = 0x0127,
            Language_Changed = 0x0128,
            RTL_Changed = 0x0129,
            Local_Time_Zone_Changed = 0x012A,
            Menu_Time_Out_Changed = 0x012B,
            Message_Time_Out_Changed = 0x012C,
            One_N_Delay_Changed = 0x012D,
            Person_Number_Is_Numeric_Changed = 0x012E,
            PreCard_Is_Active_Changed = 0x012F,
            Resource_Version_Changed = 0x0130,
            Product_Date_Changed = 0x0131,
            Device_Role_Changed = 0x0132,
            Scan_Time_Out_Changed = 0x0133,
            Sync_Time_Interval_Changed = 0x0134,
            Take_Photo_Time_Zone_Changed = 0x0135,
            Volume_Changed = 0x0136,
            Date_Time_Changed = 0x0137,
            Device_Master_Status_Changed = 0x0138,
            Default_Traffic_Type_Changed = 0x0139,
            Department_Added = 0x013A,
            Department_Removed = 0x013B,
            Department_Name_Updated = 0x013C,
            Resource_Table_Changed = 0x013D,
            Take_Photo_Time_Zone_Added = 0x013E,
            Take_Photo_Time_Zone_Deleted = 0x013F,
            /// <summary>
            /// The run continues unbroken from 0x0140, one above Take_Photo_Time_Zone_Deleted, up
            /// to Photo_Type_Changed = 0x0151.
            /// </summary>
            Device_Reset = 0x0140, // DT_DEVICE_RESET
            Device_Start = 0x0141, // DT_DEVICE_START
            Reset_To_Factory_Default = 0x0142, // DT_RESET_TO_FACTORY_DEFAULT
            Watch_Dog_Started = 0x0143, // 	DT_WATCH_DOG_STARTED
            Device_Locked = 0x0144, // DT_DEVICE_LOCKED
            Device_Unlocked = 0x0145, // DT_DEVICE_UNLOCKED
            Device_Upgraded = 0x0146, // DT_DEVICE_UPGRADED
            Device_Upgrade_Failed = 0x0147, // DT_DEVICE_UPGRADE_FAILED
            Delete_All_Logs = 0x0148, // DT_DELETE_ALL_LOGS
            Delete_All_Log_Details = 0x0149, // DT_DELETE_ALL_LOG_DETAILS
            Delete_All_Image_Logs = 0x014A, // DT_DELETE_ALL_IMAGE_LOGS
            Date_Format_Changed = 0x014B, // DT_DATE_FORMAT_CHANGED
            Time_Format_Changed = 0x014C, // DT_TIME_FORMAT_CHANGED
            Time_Display_Changed = 0x014D, // DT_TIME_DISPLAY_CHANGED
            Hide_Auth_Message_Changed = 0x014E, // DT_HIDE_AUTH_MESSAGE_CHANGED
            Show_Finger_Image_Changed = 0x014F, // DT_SHOW_FINGER_IMAGE_CHANGED
            Display_Item_Changed = 0x0150, // DT_DISPLAY_ITEM_CHANGED
            Photo_Type_Changed = 0x0151, // DT_PHOTO_TYPE_CHANGED
            /// <summary>
            /// 0x0152 and 0x0153 have no member; the network block resumes at 0x0154 and runs
            /// without gaps to Wfi_Setting_Changed = 0x0170, 29 codes in all.
            /// </summary>
            DHCP_Changed = 0x0154, // DT_DHCP_CHANGED
            Baud_Rate_Changed = 0x0155, // DT_BAUD_RATE_CHANGED
            DNS1_Changed = 0x0156, // DT_DNS1_CHANGED
            DNS2_Changed = 0x0157, // DT_DNS2_CHANGED
            Gate_Way_Changed = 0x0158, // DT_GATEWAY_CHANGED
            IP_Changed = 0x0159, // DT_IP_CHANGED
            Is_Server_Active_Changed = 0x015A, // DT_IS_SERVER_ACTIVE_CHANGED
            Net_Type_Changed = 0x015B, // DT_NET_TYPE_CHANGED
            Receive_Packet_Time_Out_Changed = 0x015C, // DT_RECEIVE_PACKET_TIME_OUT_CHANGED
            Send_Packet_Time_Out_Changed = 0x015D, // DT_SEND_PACKET_TIME_OUT_CHANGED
            Port_Changed = 0x015E, // DT_PORT_CHANGED
            Serial_Port_Status_Changed = 0x015F, // DT_SERIAL_PORT_STATUS_CHANGED
            Server_Command_Port_Changed = 0x0160, // DT_SERVER_COMMAND_PORT_CHANGED
            Server_IP_Changed = 0x0161, // DT_SERVER_IP_CHANGED
            Server_Log_Port_Changed = 0x0162, // DT_SERVER_LOG_PORT_CHANGED
            Subnet_Mask_Changed = 0x0163, // DT_SUBNET_MASK_CHANGED
            USB_Device_Is_Active_Changed = 0x0164, // 	DT_USB_DEVICE_IS_ACTIVE_CHANGED
            USB_Host_Is_Active_Changed = 0x0165, // DT_USB_HOST_IS_ACTIVE_CHANGED
            Wiegand1_Is_Active_Changed = 0x0166, // DT_WIEGAND1_IS_ACTIVE_CHANGED
            Wiegand2_Is_Active_Changed = 0x0167, // DT_WIEGAND2_IS_ACTIVE_CHANGED
            Socket_Connected = 0x0168, // DT_SOCKET_CONNECTED_CHANGED
            Socket_Disconnected = 0x0169, // 	DT_SOCKET_DISCONNECTED_CHANGED
            Connect_To_Server_Success = 0x016A, // DT_CONNECT_TO_SERVER_SUCCESS
            DHCP_Get_IP_Failed = 0x016B, // DT_DHCP_GET_IP_FAILED
            RJ45_Link_Connected = 0x016C, // DT_RJ45_LINK_CONNECTED
            RJ45_Link_Disconnected = 0x016D, // 	DT_RJ45_LINK_DISCONNECTED
            Connection_To_Master_Device_Success = 0x016E, // DT_CONNECTION_TO_MASTER_DEVICE_SUCCESS
            Connect_To_Master_Device_Failed = 0x016F, // DT_CONNECT_TO_MASTER_DEVICE_FAILED
            Wfi_Setting_Changed = 0x0170, // DT_WFI_SETTING_CHANGED
            /// <summary>
            /// Door, relay and access outcome codes 0x017C–0x018F follow a gap after 0x0170.
            /// Several names here resemble earlier failure codes, such as Anti_pass_Back_Failed
            /// 0x018A beside AntiPassBack_Enter_Failed 0x0023, but they carry different values and
            /// are not interchangeable.
            /// </summary>
            Request_To_Exit = 0x017C, // DT_REQUEST_TO_EXIT
            Door_Opend = 0x017D, // DT_DOOR_OPENED
            Door_Closed = 0x017E, // DT_DOOR_CLOSED
            Relay_On = 0x017F, // DT_RELAY_ON
            Relay_Off = 0x0180, // DT_RELAY_OFF
            Identify_mode_Not_Activated = 0x0181, // DT_IDENTIFY_mode_Not_Activated
            Verify_Mode_Not_Activated = 0x0182, // DT_VERIFY_mode_Not_Activated
            Max_Count_Limit_Exceeded = 0x0183, // DT_MAX_COUNT_LIMIT_EXCEEDED
            Traffic_Is_Repetitive = 0x0184, // DT_TRAFFIC_is_REPETITIVE
            Access_Denied = 0x0185, // DT_ACCESS_DENIED
            Expired_User_Detected = 0x0186, // DT_EXPIRED_USER_DETECTED
            Forced_Open_Active = 0x0187, // DT_FORCED_OPEN_ACTIVE
            Door_Held_Open = 0x0188, // DT_DOOR_HELD_OPEN
            Door_Held_Close = 0x0189, // DT_DOOR_HELD_CLOSE
            Anti_pass_Back_Failed = 0x018A, // DT_ANTI_PASS_BACK_FAILED
            Black_List_User_Detected = 0x018B, // DT_BLACK_LIST_USER_DETECTED
            User_Expired = 0x018C, // DT_USER_EXPIRED
            Access_Not_Granted_Yet = 0x018D, // DT_ACCESS_NOT_GRANTED_YET
            Admin_User_Detected = 0x018E, // DT_ADMIN_USER_DETECTED
            Call_Button_Pressed = 0x018F, // DT_CALL_BUTTON_PRESSED
            /// <summary>
            /// IO configuration, signal and input/output codes start at 0x01A1 and run without gaps
            /// to 0x01BF, 31 codes.
            /// </summary>
            Relay_Config_Changed = 0x01A1, // DT_RELAY_CONFIG_CHANGED
            GPIO_Config_Changed = 0x01A2, // DT_GPIO_CONFIG_CHANGED
            SecureIO_Config_Changed = 0x01A3, // DT_SECURE_IO_CONFIG_CHANGED
            TamperSwitch_Config_Changed = 0x01A4, // DT_TAMPER_SWITCH_CONFIG_CHANGED
            Relay_Activity_Changed = 0x01A5, // DT_RELAY_ACTIVITY_CHANGED
            GPIO_Activity_Changed = 0x01A6, // DT_GPIO_ACTIVITY_CHANGED
            SecureIO_Activity_Changed = 0x01A7, // DT_SECURE_IO_ACTIVITY_CHANGED
            TamperSwitch_Activity_Changed = 0x01A8, // DT_TAMPER_SWITCH_ACTIVITY_CHANGED
            Signal_Added = 0x01A9, // DT_SIGNAL_ADDED
            Signal_Name_Changed = 0x01AA, // DT_SIGNAL_NAME_CHANGED
            Signal_On_Duration_Changed = 0x01AB, // DT_SIGNAL_ON_DURATION_CHANGED
            Signal_Off_Duration_Changed = 0x01AC, // DT_SIGNAL_OFF_DURATION_CHANGED
            Signal_Start_Delay_Changed = 0x01AD, // DT_SIGNAL_START_DELAY_CHANGED
            Alarm_Activated = 0x01AE, // DT_ALARM_ACTIVEATED
            Alarm_DiActivated = 0x01AF, // DT_ALARM_DIACTIVATED
            /// <summary>
            /// The numbered inputs and outputs follow a fixed pattern: Detect_InputN = 0x01AF + N
            /// and Out_PutN_Activated = 0x01B3 + N for N from 1 to 4, so Detect_Input3 is 0x01B2.
            /// </summary>
            Detect_Input1 = 0x01B0, // DT_DETECT_INPUT1
            Detect_Input2 = 0x01B1, // DT_DETECT_INPUT2
            Detect_Input3 = 0x01B2, // DT_DETECT_INPUT3
            Detect_Input4 = 0x01B3, // DT_DETECT_INPUT4
            Out_Put1_Activated = 0x01B4, // DT_OUTPUT1_ACTIVATED
            Out_Put2_Activated = 0x01B5, // DT_OUTPUT2_ACTIVATED
            Out_Put3_Activated = 0x01B6, // DT_OUTPUT3_ACTIVATED
            Out_Put4_Activated = 0x01B7, // DT_OUTPUT4_ACTIVATED
            Tamper_Switch_On = 0x01B8, // DT_TAMPER_SWITCH_ON
            Tamper_Switch_Off = 0x01B9, // DT_TAMPER_SWITCH_OFF
            Detect_SIO_Input0 = 0x01BA, // DT_DETECT_SIO_INPUT0
            Detect_SIO_Input1 = 0x01BB, // DT_DETECT_SIO_INPUT1
            SIO_Relay0_On = 0x01BC, // DT_SIO_RELAY0_ON
            SIO_Relay0_Off = 0x01BD, // DT_SIO_RELAY0_OFF
            SIO_Relay1_On = 0x01BE, // DT_SIO_RELAY1_ON
            SIO_Relay1_Off = 0x01BF, // DT_SIO_RELAY1_OFF
            /// <summary>
            /// The final run, 0x01CC to 0x01D5, follows a gap from 0x01BF. Its last member, 0x01D5
            /// (469), is the highest EventId value, so every member fits in an unsigned 16-bit
            /// number.
            /// </summary>
            Other_Device_Added = 0x01CC, // DT_OTHER_DEVICE_ADDED
            Other_Device_Removed = 0x01CD, // DT_OTHER_DEVICE_REMOVED
            Other_Device_IP_Changed = 0x01CE, // DT_OTHER_DEVICE_IP_CHANGED
            Other_Device_Role_Type_Changed = 0x01CF, // DT_OTHER_DEVICE_ROLE_TYPE_CHANGED
            Is_Access_Zone_Changed = 0x01D0, // DT_IS_ACCESS_ZONE_CHANGED
            Is_Door_Changed = 0x01D1, // DT_IS_DOOR_CHANGED
            Is_Inter_Lock_Changed = 0x01D2, // DT_IS_INTER_LOCK_CHANGED
            Is_Master_Changed = 0x01D3, // DT_IS_MASTER_CHANGED
            Other_Device_Port_Changed = 0x01D4, // DT_OTHER_DEVICE_PORT_CHANGED
            Device_Connected_To_Master_Success = 0x01D5 // DT_DEVICE_CONNECTED_TO_MASTER_SUCCESS
        }
        /// <summary>
        /// Result codes run from 0x00 to 0x1E without gaps, then DeviceNotConnected jumps to 100.
        /// default(ResultCode) is Unknown, so an uninitialised result never reads as Success. A
        /// success check has to compare with Success itself, since Fail and every other non-Unknown
        /// member are non-zero too.
        /// </summary>
        public enum ResultCode
        {
            Unknown = 0x00,
            Success = 0x01,
            Fail = 0x02,
            Duplicate = 0x03,
            Duress = 0x04,
            Disable = 0x05,
            Exception = 0x06,
            SaveEventFail = 0x07,
            CardDuplicate = 0x08,
            CardSaveFail = 0x09,
            FingerDuplicate = 0x0a,
            FingerReadFail = 0x0b,
            FingerSaveFail = 0x0c,
            UserNotExist = 0x0d,
            DeleteTemplateFail = 0x0e,
            DeleteCardFail = 0x0f,
            CardEditFail = 0x10,
            UserImageFail = 0x11,
            ExpireCommand = 0x12,
            TimeZoneNotExist = 0x13,
            ResourceSizeError = 0x14,
            Timeout = 0x15,
            FingerSensorErr = 0x16,
            DeviceMenuBusy = 0x17,
            DeviceBusy = 0x18,
            ItemNotExist = 0x19,
            FinishRecord = 0x1A,
            LayoutDirectionConflict = 0x1B,
            SignalIsNull = 0x1C,
            AuthSaveFail = 0x1D,
            AuthEditFail = 0x1E,

            /// <summary>
            /// Written in decimal while its neighbours use hexadecimal; 100 is 0x64, so codes
            /// appended after AuthEditFail = 0x1E stay clear of it up to 0x63.
            /// </summary>
            DeviceNotConnected = 100
        }
        /// <summary>
        /// The only member is None = 0, which is also default(DeviceType); any other number cast to
        /// this enum is unnamed.
        /// </summary>
        public enum DeviceType
        {
            None = 0
        }
        /// <summary>
        /// No explicit values, so Finger = 0, Card = 1 and ID = 2 come from declaration order.
        /// TNACategory declares the same three names with the same numbers, so a cast between the
        /// two keeps the meaning: (TNACategory)AuthCategory.Card is TNACategory.Card.
        /// </summary>
        public enum AuthCategory
        {
            Finger,
            Card,
            ID
        }
        /// <summary>
        /// Numbered 0 to 5 by declaration order, with Single = 0 as the default. Names start with
        /// mixed case (withSpecialUser, withAnotherPersons), so Enum.Parse without ignoreCase needs
        /// the exact casing. WithAnotherPerson (4) and withAnotherPersons (5) differ only by the
        /// trailing s.
        /// </summary>
        public enum AuthModeType
        {
            Single,
            WithAdmin,
            withSpecialUser,
            WithSameGroup,
            WithAnotherPerson,
            withAnotherPersons
        }
        /// <summary>
        /// Template formats carry explicit values 0, 1 and 2; default(FingerTemplateType) is the
        /// first member.
        /// </summary>
        public enum FingerTemplateType
        {
            Suprema = 0,
            ISO_19794_2 = 1,
            ANSI378 = 2
        }
        /// <summary>
        /// One bit per peripheral from 0x0001 to 0x0400, eleven members, so several fit in one int:
        /// FingerSensor | CardReader | Wiegand1 = 0x0203. Test one with (value &amp;
        /// PrepheralFlag.CardReader) != 0; all bits set is 0x07FF.
        /// </summary>
        public enum PrepheralFlag : int
        {
            FingerSensor = 0x0001,
            CardReader = 0x0002,
            Touch = 0x0004,
            USBDevice = 0x0008,
            USBHost = 0x0010,
            CustomVoice = 0x0020,
            PreCard = 0x0040,
            FunctionKey = 0x0080,
            Serial = 0x0100,
            Wiegand1 = 0x0200,
            Wiegand2 = 0x0400,

        }
        /// <summary>
        /// One bit per user field from 0x0001 to 0x40000, nineteen members. All is its own bit,
        /// 0x0001, not the union of the others, so (UserItem.All &amp; UserItem.Name) is 0 and a
        /// mask test never treats All as including Name. Cards = 0x10000 and the members after it
        /// need more than 16 bits, so the combined mask does not fit in a ushort. The member
        /// AdminLevel is reached as UserItem.AdminLevel and does not clash with the nested
        /// AdminLevel enum.
        /// </summary>
        public enum UserItem
        {
            All = 0x0001,
            UserNumber = 0x0002,
            Name = 0x0004,
            Family = 0x0008,
            Password = 0x0010,
            Gender = 0x0020,
            StartDate = 0x0040,
            ExpireDate = 0x0080,
            IsActive = 0x0100,
            FingerDuress = 0x0200,
            IsBlackList = 0x0400,
            ForcePrivateAuthMode = 0x0800,
            DepartmentID = 0x1000,
            AdminLevel = 0x2000,
            GroupID = 0x4000,
            Fingers = 0x8000,
            Cards = 0x10000,
            Image = 0x20000,
            AuthMode = 0x40000
        };
        /// <summary>
        /// male = 0 and female = 1, so default(Gender) is male and an unset gender cannot be told
        /// apart from male by value alone.
        /// </summary>
        public enum Gender : int
        {
            male = 0x00,
            female = 0x01
        }
        /// <summary>
        /// None = 0 is the default value; Farsi = 1, English = 2 and Custom = 3 follow in order.
        /// </summary>
        public enum LanguageType
        {
            None = 0x00,
            Farsi = 0x01,
            English = 0x02,
            Custom = 0x03
        }

        /// <summary>
        /// No explicit values: each key's number is its position, so enter = 0, exit = 1 and the
        /// last member is 284. Inserting or removing a member shifts every later number. ToString
        /// returns the identifier exactly as written, so any lookup keyed on that text must match
        /// it character for character, underscores and casing included.
        /// </summary>
        public enum MessageKey
        {
            enter,
            exit,
            vacation,
            mission,
            next_item,
            previous_item,
            dhcp,
            ip,
            netmask,
            gateway,
            dns1,
            dns2,
            server_ip,
            server_log_port,
            server_command_port,
            settings_network,
            settings_server,
            select_item,
            are_you_sure_to_exit_without_save,
            user_settings,
            delete_all_user,
            add_user,
            error_user_service,
            error_group_service,
            error_department_service,
            do_you_want_to_delete_user,
            do_you_want_to_delete_users,
            deleted_user,
            deleted_all_user,
            error_deleted_all_user,
            error_save_user,
            error_edit_user,
            error_delete_user,
            error_person_number_null,
            error_person_gender_null,
            error_admin_level_null,
            error_user_validation_null,
            people,
            user,
            users,
            user_specification,
            user_number,
            first_name,
            last_name,
            full_name,
            gender,
            validation,
            fingerprint,
            card,
            password,
            licenses,
            start_credit,
            end_credit,
            access_level,
            identify,
            traffic_type,
            category,
            group,
            part,
            male,
            female,
            admin,
            network_admin,
            persons_admin,
            user_special,
            user_save_success,
            user_edit_success,
            user_is_repetitive,
            user_not_find,
            user_not_exist,
            user_number_not_exist,
            users_search,
            search,
            insert_finger,
            insert_finger_again,
            Finger_is_repetetive,
            error_timeout,
            error_limited_finger,
            save_fingerprint_success,
            fingerprint_not_save,
            erroe_fingerprint_delete,
            error_fingerprint_module,
            disable_fingerprint_module,
            error_fingerprint_not_match,
            duress_finger,
            error_card_module,
            disable_card_module,
            error_card_save,
            card_is_repetitive,
            insert_card,
            enter_user_number,
            enter_id_finger_card,
            enter_id_finger,
            enter_finger_card,
            enter_finger_password,
            enter_card_password,
            enter_password,
            finger_not_exist,
            card_not_exist,
            card_is_invalid,
            user_not_match,
            user_is_not_active,
            start_date_is_invalid,
            user_expired,
            user_is_in_blacklist,
            error_traffic_type,
            error_traffic_type_disable,
            traffic_type_invalid,
            disabled_user_group,
            disabled_user,
            exit_time_zone,
            error_interlock,
            error_open_another_door,
            error_access_zone,
            error_timezone_of_zone,
            error_user_have_not_exit,
            error_user_have_not_enter,
            error_master_disconnected,
            error_limit_traffic,
            error_save_log,
            error_holiday,
            multi_auh_second_user,
            error_multi_auh_timeout,
            error_settings,
            error_read_setting,
            error_write_settings,
            settings,
            number,
            number_word,
            disable,
            photo,
            face_photo,
            type_of_pin,
            type_of_camera,
            timeouts,
            change_background,
            settigs_language,
            change_language,
            adjust_sound,
            adjust_date,
            adjust_time,
            timezone,
            find_timezone,
            daylightsaving,
            daylightsaving_summary,
            date_time,
            farsi,
            english,
            custom,
            rtl,
            ltr,
            enable,
            menu_timeout,
            menu_timeout_summary,
            message_timeout,
            message_timeout_summary,
            backlight_timeout,
            backlight_timeout_summary,
            selected,
            specification,
            tna_settings,
            tna_code,
            functions_key,
            function_key,
            pre_card,
            are_you_sure_to_delete_precard,
            are_you_sure_to_delete_function_key,
            error_read_precards,
            error_delete_precard,
            error_delete_function_key,
            deleted_precard,
            disable_precard,
            deleted_function_key,
            define_function_key,
            define_precard,
            name_precard,
            code_precard,
            person_not_exist,
            btn_next,
            btn_previous,
            added_precard,
            edit_precard_success,
            error_add_precard,
            added_function_key,
            edit_function_key_success,
            error_save_function_key,
            error_save_timezone,
            default_traffic_type,
            error_save_traffic_type,
            error_usb,
            save_setting_success,
            enter_country_name,
            are_you_sure_to_factory_default,
            device_set_to_factory_default,
            reset_factory,
            fill_name,
            fill_code,
            error_file,
            network,
            usb,
            communication,
            transfer_to_device,
            transfer_to_usb,
            firmware,
            records,
            error_network,
            usb_grant_invalid,
            usb_not_found,
            error_update,
            select_file,
            remove_all_records,
            logs,
            log_detail,
            do_you_want_to_delete_logs,
            deleted_all_log,
            error_deleted_all_log,
            record,
            date,
            time,
            event_name,
            logs_search,
            log_not_found,
            from_date,
            to_date,
            exceed_log_read,
            io,
            relay,
            relay_time,
            relay_start_time,
            on_duration,
            off_duration,
            count_pulse,
            relay_operation_mode,
            enable_for_all,
            enable_for_group,
            pins,
            secure_io,
            device_id,
            model_name,
            product_date,
            person_capacity,
            finger_capacity,
            log_capacity,
            log_image_capacity,
            face_capacity,
            memory_capacity,
            error,
            information,
            success,
            fail,
            alert,
            ok,
            cancel,
            defaultItem,
            save,
            are_you_sure_to_reset,
            getting,
            deleting,
            getted,
            error_getting,
            unsuccess,
            none,
            normal,
            invalid_traffic,
            access_denied,
            public_group,
            pass_wrong,
            user_does_not_have_password,
            user_does_not_have_finger,
            user_does_not_have_card,
            seconds,
            minutes,
            admin_login,
            input_face,
            device_inactive,
            error_directory_is_not_exist,
            error_file_is_not_exist,
            error_TNA_disable,
            HW_Version,
            FW_Version,
            Kernel_Version,
            hint_time_zone_search,
            searchview_description_clear,
            no_results_found,
            palestine_display_name
        }
        /// <summary>
        /// Commands are numbered by declaration order from TestConnection = 0 to SetBackgroundName
        /// = 104. Since no value is explicit, each command's number depends on every member above
        /// it, and reordering the list changes the numbers.
        /// </summary>
        public enum Command
        {
            TestConnection,
            GetDateTime,
            SetDateTime,
            Reset,
            UpgradeFirmware,
            GetDeviceIsActive,
            SetDeviceIsActive,
            GetActivities,
            SetActivities,
            FactoryDefault,
            GetLogCount,
            RecoverLogs,
            DeleteAllLogs,
            GetImageLogCount,
            GetImageLogs,
            GetAllImageLogs,
            DeleteAllImageLogs,
            GetLogDetails,
            DeleteAllLogDetails,
            AddBackgroundImages,
            GetAllBackgroundImages,
            DeleteAllBackgroundImages,
            SetBackgroundType,
            SetSoundEvent,
            DeleteSoundEvent,
            GetLanguageFile,
            SetLanguageFile,
            SendNotice,
            GetSysInfo,
            GetDisplaySettings,
            SetDisplaySettings,
            GetTNACodes,
            AddTNACodes,
            ModifyTNACodes,
            RemoveTNACodes,
            GetDefaultAuthMode,
            SetDefaultAuthMode,
            GetNetworkSettings,
            SetNetworkSettings,
            GetFingerModuleConfig,
            SetFingerModuleConfig,
            GetIOConfig,
            SetIOConfig,
            GetSignals,
            AddSignals,
            DeleteSignals,
            GetIoDetail,
            SetIoDetail,
            DeleteIoDetail,
            IOControl,
            DoorControl,
            GetHolidays,
            AddHolidays,
            DeleteHolidays,
            DeleteAllHoliday,
            GetTimeZones,
            AddTimeZones,
            DeleteTimeZones,
            DeleteAllTimeZones,
            GetTimeSlots,
            AddTimeSlots,
            DeleteTimeSlots,
            DeleteAllTimeSlots,
            GetWeekDays,
            AddWeekDays,
            DeleteWeekDays,
            DeleteAllWeekDays,
            GetTimeZoneDetails,
            AddTimeZoneDetails,
            DeleteTimeZoneDetails,
            DeleteAllTimeZoneDetails,
            AddTimeSlotToWeekDays,
            RemoveTimeSlotFromWeekDay,
            AddWeekDayToTimeDetail,
            RemoveWeekDayFromTimeDetail,
            AddTimeDetailToTimeZone,
            RemoveTimeDetailFromTimeZone,
            AddSound,
            EnrollUsers,
            DeleteUsers,
            DeleteAllUsers,
            GetUsers,
            GetAllUsers,
            EditUsers,
            GetUserCount,
            GetFingerTemplateCount,
            ScanFingerTemplate,
            ScanCard,
            /// <summary>
            /// reserve1 through reserve9 take the values 88 to 96, after ScanCard = 87, so
            /// GetStatusDoor is 97. Removing these members would give every later command a new
            /// number.
            /// </summary>
            reserve1,
            reserve2,
            reserve3,
            reserve4,
            reserve5,
            reserve6,
            reserve7,
            reserve8,
            reserve9,
            GetStatusDoor,
            GetLastTrafficUserInZone,
            GetNumberInZone,
            SaveLogInMaster,
            Connecting,
            RemoveAllTNACodes,
            SendOnlineLog,
            SetBackgroundName
        }
        /// <summary>
        /// Sunday = 0 through Saturday = 6 by declaration order, the same numbering as
        /// System.DayOfWeek, so a cast in either direction keeps the day:
        /// (Enums.DayOfWeek)System.DayOfWeek.Friday is Friday, 5.
        /// </summary>
        public enum DayOfWeek : int
        {
            Sunday,
            Monday,
            Tuesday,
            Wednesday,
            Thursday,
            Friday,
            Saturday
        }
        /// <summary>
        /// input = 0 and output = 1 by declaration order; the default is input.
        /// </summary>
        public enum IoDirection
        {
            input,
            output
        }
        /// <summary>
        /// Explicit values 0 to 3 with no gaps; Normal = 0 is the default.
        /// </summary>
        public enum IOOperation
        {
            Normal = 0x00,
            Fire = 0x01,
            Door = 0x02,
            ExitButton = 0x03
        }
        /// <summary>
        /// One bit per IO point from 0x0001 to 0x0400, so several points fit in one value, e.g.
        /// Relay1 | GPIO1 = 0x0005. IOType below is a plain index over kinds of point, not a mask:
        /// IOType.GPIO (1) equals IOId.Relay1 (1) as an integer, so the two must not be mixed.
        /// </summary>
        public enum IOId
        {
            Relay1 = 0x0001,
            Relay2 = 0x0002,
            GPIO1 = 0x0004,
            GPIO2 = 0x0008,
            GPIO3 = 0x0010,
            GPIO4 = 0x0020,
            GPIO5 = 0x0040,
            GPIO6 = 0x0080,
            SecureIO = 0x0100,
            TamperSwitch = 0x0200,
            Reset = 0x0400
        }
        /// <summary>
        /// Sequential values 0 to 4, one per kind of point rather than per individual point; Relay
        /// = 0 is the default.
        /// </summary>
        public enum IOType
        {
            Relay = 0x00,
            GPIO =0x01,
            SecureIO =0x02,
            TamperSwitch = 0x03,
            Reset = 0x04
        }
        /// <summary>
        /// Start = 0, FingerDetect = 1 and AuthSuccess = 2. SoundEventID also has an AuthSuccess
        /// member but with value 0, so a cast between the two by number changes meaning:
        /// (SoundEventID)SoundEvent.AuthSuccess is AuthDuplicated.
        /// </summary>
        public enum SoundEvent
        {
            Start = 0x00,
            FingerDetect =0x01,
            AuthSuccess = 0x02
        }
        /// <summary>
        /// Ten codes from 0x00 to 0x09 with no gaps, so for an int v, Enum.IsDefined gives the same
        /// answer as the range check 0 &lt;= v &lt;= 9.
        /// </summary>
        public enum SoundEventID
        {
            AuthSuccess = 0x00,
            AuthFailed=0x01,
            AuthDuplicated=0x02,
            AccessDenied =0x03,
            EntranceLimit=0x04,
            AnyiPassBackFail=0x05,
            HeldOpenDoor=0x06,
            ForcedOpenDoor=0x07,
            EnrollSuccess=0x08,
            EnrollFail=0x09
        }
        /// <summary>
        /// Values 0 to 3 are sequential, not bits, so Key (1) | Card (2) equals FixedCard (3). None
        /// = 0 is the default.
        /// </summary>
        public enum TNAtype
        {
            None = 0x00,
            Key= 0x01,
            Card = 0x02,
            FixedCard = 0x03
        }
        /// <summary>
        /// Explicit values 0 to 2 match AuthCategory's implicit numbering; because they are
        /// explicit here, reordering these members leaves their values unchanged.
        /// </summary>
        public enum TNACategory
        {
            Finger = 0x00,
            Card = 0x01,
            ID = 0x02
        }
        /// <summary>
        /// Same eleven bits as PrepheralFlag, member for member, with TouchPad matching Touch at
        /// 0x0004, so a cast from one type to the other keeps each bit's named counterpart.
        /// </summary>
        public enum DeviceActivityFlag
        {
            FingerSensor = 0x0001,
            CardReader = 0x0002,
            TouchPad = 0x0004,
            USBDevice = 0x0008,
            USBHost = 0x0010,
            CustomVoice = 0x0020,
            PreCard = 0x0040,
            FunctionKey = 0x0080,
            Serial = 0x0100,
            Wiegand1 = 0x0200,
            Wiegand2 = 0x0400
        }
            
        /// <summary>
        /// Two date orders, 0 and 1, with YYYY_MM_DD as the default. DateFormatType below also uses
        /// 0 and 1, and in both enums 0 puts the month before the day and 1 the day before the
        /// month.
        /// </summary>
        public enum DateFormat
        {
            YYYY_MM_DD=0x00,
            YYYY_DD_MM= 0x01
        }
        /// <summary>
        /// h12 = 0 is the default and h24 = 1; no other values are named.
        /// </summary>
        public enum TimeFormatType
        {
            h12=0x00,
            h24=0x01
        }

        public enum DateFormatType
        {
            mmddyyyy = 0x00,//Display date,for example (10-5-2019)
            ddmmyyyy = 0x01//Display date,for example (5-10-2019)
        }
        /// <summary>
        /// None = 0, Digital = 1 and Analog = 2 by declaration order, so the default is None.
        /// </summary>
        public enum TimeDispalyType
        {
            None,
            Digital,
            Analog
        }
        /// <summary>
        /// One bit per display setting from 0x00000001 to 0x00000800, twelve members, so several
        /// settings fit in one int: menuTimeout | volume = 0x0044, and all twelve together are
        /// 0x0FFF.
        /// </summary>
        public enum DisplayItem
        {
            languageType = 0x00000001,
            layoutRTL = 0x00000002,
            menuTimeout = 0x00000004,
            messageTimeout = 0x00000008,
            backLightTimeout = 0x00000010,
            useCustomVoice = 0x00000020,
            volume = 0x00000040,
            dateFormat = 0x00000080,
            timeFormat = 0x00000100,
            timeDisplayType = 0x00000200,
            hideAuthMessage = 0x00000400,
            showFingerImage = 0x00000800
        }
        /// <summary>
        /// Disable = 0 by declaration order, so the default reads as disabled; Ethernet = 1 and
        /// Wifi = 2.
        /// </summary>
        public enum NetType
        {
            Disable, 
            Ethernet, 
            Wifi
        }
        /// <summary>
        /// One bit per network setting from 0x00000001 to 0x00001000, thirteen members, so IP |
        /// port = 0x000C and all together are 0x1FFF. The tab alignment of the values has no effect
        /// on them.
        /// </summary>
        public enum NetworkItem
        {
	        netType			 = 0x00000001,
	        useDHCP			 = 0x00000002,
	        IP				 = 0x00000004,
	        port			 = 0x00000008,
	        subnetmask		 = 0x00000010,
	        gateway			 = 0x00000020,
	        dns1			 = 0x00000040,
	        serverIP		 = 0x00000080,
	        serverCommandPort= 0x00000100,
	        serverLogPort	 = 0x00000200,
	        sendPacketTimeOut= 0x00000400,
	        recievePackeTimeOut= 0x00000800,
            wifiSetting = 0x00001000
        }
        /// <summary>
        /// Each member carries a Description attribute holding an IANA time zone database
        /// identifier, and the member name is that string with '/' replaced by '_', since '/'
        /// cannot appear in a C# identifier. ToString returns the member name; the identifier
        /// string is read through reflection, e.g.
        /// GetField(name).GetCustomAttribute&lt;DescriptionAttribute&gt;(). With no explicit
        /// values, the numbers follow declaration order, from Africa_Nairobi = 0 to Europe_Moscow =
        /// 88, which is not alphabetical.
        /// </summary>
        public enum DeviceTimeZones
        {
            [Description("Africa/Nairobi")]
            Africa_Nairobi,
            [Description("Africa/Abidjan")]
            Africa_Abidjan,
            [Description("America/Argentina/Catamarca")]
            America_Argentina_Catamarca,
            [Description("America/Adak")]
            America_Adak,
            /// <summary>
            /// The identifier here already contains an underscore, so turning the member name back
            /// into an identifier by replacing every '_' with '/' gives the wrong
            /// America/Argentina/Buenos/Aires; the Description value is the only exact source.
            /// </summary>
            [Description("America/Argentina/Buenos_Aires")]
            America_Argentina_Buenos_Aires,
            [Description("America/Atikokan")]
            America_Atikokan,
            [Description("America/Argentina/Cordoba")]
            America_Argentina_Cordoba,
            [Description("America/Tijuana")]
            America_Tijuana,
            [Description("America/Indiana/Indianapolis")]
            America_Indiana_Indianapolis,
            [Description("America/Argentina/Jujuy")]
            America_Argentina_Jujuy,
            [Description("America/Indiana/Knox")]
            America_Indiana_Knox,
            [Description("America/Kentucky/Louisville")]
            America_Kentucky_Louisville,
            [Description("America/Argentina/Mendoza")]
            America_Argentina_Mendoza,
            [Description("America/Toronto")]
            America_Toronto,
            [Description("America/Rio_Branco")]
            America_Rio_Branco,
            [Description("America/Denver")]
            America_Denver,
            [Description("America/Port_of_Spain")]
            America_Port_of_Spain,
            [Description("Pacific/Auckland")]
            Pacific_Auckland,
            [Description("Asia/Ashgabat")]
            Asia_Ashgabat,
            [Description("Asia/Kolkata")]
            Asia_Kolkata,
            [Description("Asia/Shanghai")]
            Asia_Shanghai,
            [Description("Asia/Dhaka")]
            Asia_Dhaka,
            [Description("Asia/Urumqi")]
            Asia_Urumqi,
            [Description("Asia/Kathmandu")]
            Asia_Kathmandu,
            [Description("Asia/Macau")]
            Asia_Macau,
            [Description("Asia/Yangon")]
            Asia_Yangon,
            [Description("Asia/Ho_Chi_Minh")]
            Asia_Ho_Chi_Minh,
            [Description("Asia/Jerusalem")]
            Asia_Jerusalem,
            [Description("Asia/Thimphu")]
            Asia_Thimphu,
            [Description("Asia/Makassar")]
            Asia_Makassar,
            [Description("Asia/Ulaanbaatar")]
            Asia_Ulaanbaatar,
            [Description("Atlantic/Faroe")]
            Atlantic_Faroe,
            [Description("Europe/Oslo")]
            Europe_Oslo,
            [Description("Australia/Sydney")]
            Australia_Sydney,
            [Description("Australia/Lord_Howe")]
            Australia_Lord_Howe,
            [Description("Australia/Darwin")]
            Australia_Darwin,
            [Description("Australia/Brisbane")]
            Australia_Brisbane,
            [Description("Australia/Adelaide")]
            Australia_Adelaide,
            [Description("Australia/Hobart")]
            Australia_Hobart,
            [Description("Australia/Melbourne")]
            Australia_Melbourne,
            [Description("Australia/Perth")]
            Australia_Perth,
            [Description("Australia/Broken_Hill")]
            Australia_Broken_Hill,
            [Description("America/Noronha")]
            America_Noronha,
            [Description("America/Sao_Paulo")]
            America_Sao_Paulo,
            [Description("America/Manaus")]
            America_Manaus,
            [Description("America/Halifax")]
            America_Halifax,
            [Description("America/Winnipeg")]
            America_Winnipeg,
            [Description("America/Regina")]
            America_Regina,
            [Description("America/Edmonton")]
            America_Edmonton,
            [Description("America/St_Johns")]
            America_St_Johns,
            [Description("America/Vancouver")]
            America_Vancouver,
            [Description("America/Whitehorse")]
            America_Whitehorse,
            [Description("America/Santiago")]
            America_Santiago,
            [Description("Pacific/Easter")]
            Pacific_Easter,
            [Description("America/Havana")]
            America_Havana,
            [Description("Africa/Cairo")]
            Africa_Cairo,
            [Description("Europe/Dublin")]
            Europe_Dublin,
            [Description("Europe/London")]
            Europe_London,
            [Description("Europe/Chisinau")]
            Europe_Chisinau,
            /// <summary>
            /// Etc_GMT = 59, Etc_UCT = 80 and Etc_UTC = 87 are separate members with separate
            /// numbers, so comparing enum values treats them as different zones.
            /// </summary>
            [Description("Etc/GMT")]
            Etc_GMT,
            [Description("Asia/Hong_Kong")]
            Asia_Hong_Kong,
            [Description("Atlantic/Reykjavik")]
            Atlantic_Reykjavik,
            [Description("Asia/Tehran")]
            Asia_Tehran,
            [Description("America/Jamaica")]
            America_Jamaica,
            [Description("Asia/Tokyo")]
            Asia_Tokyo,
            [Description("Pacific/Kwajalein")]
            Pacific_Kwajalein,
            [Description("Africa/Tripoli")]
            Africa_Tripoli,
            [Description("America/Mazatlan")]
            America_Mazatlan,
            [Description("America/Mexico_City")]
            America_Mexico_City,
            [Description("Pacific/Chatham")]
            Pacific_Chatham,
            [Description("Pacific/Honolulu")]
            Pacific_Honolulu,
            [Description("Pacific/Pohnpei")]
            Pacific_Pohnpei,
            [Description("Pacific/Pago_Pago")]
            Pacific_Pago_Pago,
            [Description("Pacific/Chuuk")]
            Pacific_Chuuk,
            [Description("Europe/Warsaw")]
            Europe_Warsaw,
            [Description("Europe/Lisbon")]
            Europe_Lisbon,
            [Description("Asia/Taipei")]
            Asia_Taipei,
            [Description("Asia/Seoul")]
            Asia_Seoul,
            [Description("Asia/Singapore")]
            Asia_Singapore,
            [Description("Europe/Istanbul")]
            Europe_Istanbul,
            [Description("Etc/UCT")]
            Etc_UCT,
            [Description("America/Anchorage")]
            America_Anchorage,
            [Description("America/Phoenix")]
            America_Phoenix,
            [Description("America/Chicago")]
            America_Chicago,
            [Description("America/New_York")]
            America_New_York,
            [Description("America/Detroit")]
            America_Detroit,
            [Description("America/Los_Angeles")]
            America_Los_Angeles,
            [Description("Etc/UTC")]
            Etc_UTC,
            [Description("Europe/Moscow")]
            Europe_Moscow
        }
        /// <summary>
        /// Four log filter choices numbered 0 to 3 by declaration order; WithImage = 0 is the
        /// default.
        /// </summary>
        public enum LogImageSetting
        {
            WithImage,
            WithoutImage,
            OnlyLogHasImage,
            OnlyLogHasNotImage
        }
        /// <summary>
        /// Default = 0 is also default(BackgroundType); Image = 1 and AnimationImage = 2.
        /// </summary>
        public enum BackgroundType
        {
            Default = 0x00,
            Image = 0x01,
            AnimationImage = 0x02
        }
        /// <summary>
        /// Authentication combinations are numbered 1 to 15, with Disable = 0, as a dense sequence
        /// rather than bits, so OR gives the wrong member: Finger (1) | FingerAndPin (2) = 3 =
        /// Card. Compare with equality. A name containing Or, such as CardAndFingerOrPin = 7, is a
        /// single code of its own, not the union of two others.
        /// </summary>
        public enum TrafficType
        {
            Disable = 0,
            Finger = 0x0001,
            FingerAndPin = 0x0002,
            Card = 0x0003,          
            CardAndFinger = 0x0004,
            CardAndPin = 0x0005,
            CardAndFingerAndPin = 0x0006,
            CardAndFingerOrPin = 0x0007,
            IdAndFinger = 0x0008,
            IdAndPin = 0x0009,
            IdAndpinAndFinger = 0x000A,
            IdAndPinOrFinger = 0x000B,
            IdAndCard = 0x000C,
            IdAndpinAndCard = 0x000D,
            IdAndPinOrCard = 0x000E,
            IdAndCardOrFinger = 0x000F
        }
    }
}
