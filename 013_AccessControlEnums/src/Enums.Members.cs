/*
 * Collects the shared enumerations of the access-control code inside one static partial class, so
 * each is written Enums.X. Most enums number their members by position from 0, which means
 * inserting or reordering members changes the values that casts and stored numbers rely on. Others
 * carry explicit numbers, and several give one number to many names, so those names are the same
 * value. UserBioMetricFlag and the two top CardType members are bit sets. GetUserResult,
 * EnrollUserResult and VerifyResult take their numbers from ServerResultCode so they can be cast
 * into it, and TaskStatements holds a constant with the same number as a UserStatusInDatabase
 * member.
 */
namespace AccessControlEnums
{
    public static partial class Enums
    {
        /// <summary>
        /// Numbered by position: Card is 0 and Inherited is 5. The first five line up with
        /// BSAuthMode (Card_AND_Face and AUTH_CARD_AND_FACE are both 1), so a cast between the two
        /// keeps the meaning; Inherited has no BSAuthMode member.
        /// </summary>
        public enum AuthModeBioStation
        {
            Card,
            Card_AND_Face,
            Card_AND_Finger,
            Card_And_Finger_And_Face,
            IDnPIN_OR_Card,
            Inherited
        }

        /// <summary>
        /// Its only member is 0, which is the default value of any field of this type.
        /// </summary>
        public enum BS2CustomBackground
        {
            BS2BGDefault
        }

        /// <summary>
        /// Image is 0 and Notice is 1.
        /// </summary>
        public enum BS2ResourceType
        {
            Image,
            Notice
        }

        public enum BSAuthMode
        {
            /// <summary>
            /// AUTH_CARD is 0 and AUTH_ID_PIN_OR_CARD is 4, the highest; casting 5 into this enum
            /// gives an unnamed value.
            /// </summary>
            AUTH_CARD,
            AUTH_CARD_AND_FACE,
            AUTH_CARD_AND_FINGER,
            AUTH_CARD_AND_FINGER_AND_FACE,
            AUTH_ID_PIN_OR_CARD
        }

        /// <summary>
        /// Duress fingers as bits of the duress mask; MaximumOfEachTemplateUpToFiveFinger is the number of them.
        /// </summary>
        public enum BSDuressMask
        {
            /// <summary>
            /// Each finger has its own bit, so fingers combine with |, for example LeftIndex |
            /// LeftRing = 2 + 8 = 10, and (mask &amp; LeftRing) != 0 tests for one finger.
            /// </summary>
            LeftThumb = 1,
            LeftIndex = 2,
            LeftMiddle = 4,
            MaximumOfEachTemplateUpToFiveFinger = 5,
            LeftRing = 8,
            LeftLittle = 16
        }

        /// <summary>
        /// Only success (0) has a name; any other code cast in shows its number in ToString.
        /// </summary>
        public enum BSKNonZeroOutput
        {
            BS_SDK_SUCCESS = 0
        }

        public enum BS_SDK_Error
        {
            /// <summary>
            /// As in BSKNonZeroOutput, only 0 has a name, so other codes stay plain numbers.
            /// </summary>
            BS_SDK_SUCCESS = 0
        }

        /// <summary>
        /// Admin is 0 and None is 1, so a field of this type that was never set reads as admin.
        /// </summary>
        public enum BioStationAdminLevel
        {
            EuroPass_Admin_Level_Admin,
            EuroPass_Admin_Level_None
        }

        /// <summary>
        /// Same names and numbers as BioStationAdminLevel, so a cast between the two keeps the
        /// level.
        /// </summary>
        public enum BioStationAdminLevels
        {
            EuroPass_Admin_Level_Admin,
            EuroPass_Admin_Level_None
        }

        public enum BioStationAuthMode
        {
            /// <summary>
            /// A single member, 0, which is also the default.
            /// </summary>
            AUTH_GROUP
        }

        public enum CardFormat
        {
            /// <summary>
            /// Numbered by position: CORPOREATE1K35 is 0, PROXI_WIEGAND_H10301_26 is 1 and
            /// PROXI_WIEGAND_H10304_34 is 2.
            /// </summary>
            CORPOREATE1K35,
            PROXI_WIEGAND_H10301_26,
            PROXI_WIEGAND_H10304_34
        }

        /// <summary>
        /// The card kinds; None (0) is a device with no card type set. FP8000 and AcceptFP7000 are single bits, so their combination differs from every other member.
        /// </summary>
        public enum CardType
        {
            None = 0,
            /// <summary>
            /// Members 1 to 52 are plain numbers, not bits: ACS | AMP is 3, which reads as
            /// CORPOREATE1000_35. None (0), NONE (18), NoCard (19), NotKnown (38) and NotExits (43)
            /// are all different values.
            /// </summary>
            ACS = 1,
            AMP = 2,
            CORPOREATE1000_35 = 3,
            CSN = 4,
            Card125 = 5,
            Card1356andCSN32 = 6,
            CardPepperl = 7,
            EEMarineCard = 8,
            EM = 9,
            EM125KHZ = 10,
            EM16h = 11,
            HIDProx = 12,
            INVALID_MODE = 13,
            MIFARE = 14,
            MIFair = 15,
            MifareCard = 16,
            MifareIso = 17,
            NONE = 18,
            NoCard = 19,
            NormalCard = 20,
            PROXData = 21,
            PROXI_INTERLOCK_HID_26 = 22,
            PROXI_INTERLOCK_HID_26_BELGIUM = 23,
            RF_SUPREMA = 24,
            RF_Talrilia = 25,
            RawCard = 26,
            ReserveT = 27,
            SecondBarcode = 28,
            Smart_Talrilia = 29,
            Unknown = 30,
            UnknownCardType = 31,
            WEIGAND34 = 32,
            WEIGAND37H1 = 33,
            ZKTIClassSerial = 34,
            ZKTWeigan26Bits = 35,
            ZKTWeigan34Bits = 36,
            Both = 37,
            NotKnown = 38,
            SmartCardEM = 39,
            SmartCardMifare = 40,
            Normal_26 = 41,
            Normal_34 = 42,
            NotExits = 43,
            Smart_MifareASCII = 44,
            Normal = 45,
            WiegandCardFullByte = 46,
            WiegandCardNormal = 47,
            WiegandCardNumeric = 48,
            EMCard = 49,
            HIDIClassCSN = 50,
            HIDIClass_Corporate1000 = 51,
            ISO14443ACSN = 52,
            /// <summary>
            /// Every plain member is below 64, so x &amp; 63 recovers the card kind and x &amp; 64
            /// or x &amp; 128 reads each flag: MIFARE | FP8000 is 14 + 64 = 78.
            /// </summary>
            FP8000 = 64,
            AcceptFP7000 = 128
        }

        public enum DeviceBrandFlag
        {
            /// <summary>
            /// These values are consecutive, not bits, despite the name: Suprema | BioStation gives
            /// 3, which is Calmero, so brands are compared as single values.
            /// </summary>
            BioLiteNet = 0,
            Suprema = 1,
            BioStation = 2,
            Calmero = 3,
            DEVICE_EM = 4,
            DEVICE_ZKT = 5,
            IRev8Plus = 6,
            ISO14443_MIFARE_DESFIRE_CPSMART_D = 7,
            SUPREMABS2 = 8,
            SupremaBrand = 9,
            TalriliaBrand = 10,
            VIRDI = 11,
            EssexNeoproxII = 12
        }

        /// <summary>
        /// How a device is reached: 0 and 1 by IP, 2 by device ID.
        /// </summary>
        public enum DeviceCollectingDirection
        {
            Default = 0,
            SupremaType00 = 1,
            SupremaType01 = 2,
            DeviceToServer = 3
        }

        public enum DeviceOperationType
        {
            /// <summary>
            /// Numbered by position from SetNpitePNormalTemplate (0) to SetNpiteWierganTemplate
            /// (3).
            /// </summary>
            SetNpitePNormalTemplate,
            SetNpitePROTemplate,
            SetNpiteAnsiTemplate,
            SetNpiteWierganTemplate
        }

        public enum DeviceRellayState
        {
            /// <summary>
            /// A single member, 0, which is also the default.
            /// </summary>
            Enable
        }

        /// <summary>
        /// The device models. The BioStar 1 models (1..19) equal the SDK device-type codes; a BioStar 2 model is its SDK device type + 20.
        /// </summary>
        public enum DeviceType
        {
            /// <summary>
            /// OTHERS_DEVICE (0) is the default.
            /// </summary>
            OTHERS_DEVICE = 0,
            BioStation = 1,
            BioEntry = 2,
            BioLiteSolution = 3,
            XPass = 4,
            Slim = 5,
            XPassD2 = 6,
            Xpass2Slave = 7,
            BSL = 8,
            BAZ_00 = 9,
            BEPlus = 10,
            BLN = 11,
            FES = 12,
            BIOSTATION = 13,
            BioLiteNet = 14,
            BIOSTATIONT2 = 15,
            Suprema1 = 16,
            FaceStation = 17,
            /// <summary>
            /// Subtract 20 to get the BioStar 2 SDK device type: AccessControl 21 gives 1,
            /// BioStationT2 29 gives 9 and FaceStation2 46 gives 26.
            /// </summary>
            AccessControl = 21,
            BG = 22,
            BIOSTATION2 = 23,
            BS2 = 24,
            BS2_OBJECT_TYPE_DEVICE = 25,
            BSA2 = 26,
            BioEntryW = 27,
            BioEntryW2 = 28,
            BioStationT2 = 29,
            BioStation_A2 = 30,
            FL = 31,
            FS2 = 32,
            FaceStation_2 = 33,
            FaceStation_V2 = 34,
            MHFP = 35,
            OFC = 36,
            OFR = 37,
            Physical_ATLAS = 38,
            SFC = 39,
            SFR = 40,
            XPASS = 41,
            XPASS_D = 42,
            XPASS_FPRTD = 43,
            XPASS_SLIM = 44,
            BioStation2 = 45,
            FaceStation2 = 46,
            /// <summary>
            /// Members from 100 up lie outside both ranges given above, so neither the equal-code
            /// rule nor the minus-20 rule maps them.
            /// </summary>
            DEVICE_ZKT_F007 = 100,
            DeviceIsBusy = 101,
            Fingerprint = 102,
            FingerprintPlus = 103,
            Talrilia_BioLight = 104,
            Talrilia_BioStar = 105,
            Talrilia_FaceLight = 106,
            Talrilia_FaceStation = 107,
            Talrilia_Unknown = 108,
            Talrilia_Xpass = 109,
            Talrilia_XpassSlim = 110
        }

        public enum FakAuthMode
        {
            /// <summary>
            /// CHECKALL is 0 and therefore the default; NONE is the last member, 5, not 0.
            /// </summary>
            CHECKALL,
            FACE,
            FACEORFACEPINORID,
            FPCARDPINID,
            FPFACE,
            NONE
        }

        /// <summary>
        /// Seconds a device is held disabled for a command or a log read.
        /// </summary>
        public enum GeneralConstantValues
        {
            /// <summary>
            /// Casting to int gives seconds: (int)ReadTime is 30, three times SendCommand's 10.
            /// </summary>
            SendCommand = 10,
            ReadTime = 30
        }

        public enum LHServerAndClientErrors
        {
            /// <summary>
            /// CannotReset is 0 and therefore the default, while OperationSuccessfullyDone is 8 and
            /// noError is 23, so a zero value does not mean success here.
            /// </summary>
            CannotReset,
            CantFoundDevice,
            ERR_GETTING_DEVICE_ID,
            ERR_IP_ADDRESS_WAS_NOT_FOUND,
            ERR_OPERATION_FAILED,
            ErrorInReadCardIDFromDevice,
            ErrorInSendTimeToDeviceMethod,
            FaceDataCorrupt,
            OperationSuccessfullyDone,
            SupremaFaceTemplateLengthIsZero,
            UserNotExistInTheDB,
            cannotControlSuprenRelay,
            cannotDeleteAllLogs,
            cannotSaveMessageInSuprema,
            cannotsendNewImageToDevice,
            cantCalculateTimeOfDevice,
            cantCreateUDPForSearching,
            cantDeleteSupremaLogs,
            cantGetTheLogCount,
            cantSearchDevice,
            cantUpgradeFirmwareVersion,
            errorInConvertDateTime,
            faceNotDefined,
            noError
        }

        public enum RecordType
        {
            /// <summary>
            /// Numbered by position: AdminAccess is 0, All is 1 and AllRecord is 2, so All and
            /// AllRecord are different values.
            /// </summary>
            AdminAccess,
            All,
            AllRecord,
            Event,
            GeneralEvent,
            MissEvent,
            OneOrMoreTnaType,
            OnlyUser,
            OtherType,
            Raw,
            TNAEvent,
            VisiterPass
        }

        public enum ResetFactory
        {
            /// <summary>
            /// BasicFactory is 0, Default is 1 and Factory is 2; note that the member named Default
            /// is not the type's default value.
            /// </summary>
            BasicFactory,
            Default,
            Factory
        }

        public enum ResultCode
        {
            /// <summary>
            /// Success is 0, so an unset value reads as success; the failure reasons run from 1 to
            /// 11 in the order written.
            /// </summary>
            Success,
            UserNotSendToFingerDevice_BecauseOfDevieErrorInSendingCommandsOrReceiving,
            UserNotSendToFingerDevice_BecauseOfDuplicateCardError,
            UserNotSendToFingerDevice_BecauseOfMemoryFullError,
            UserNotSendToFingerDevice_ConnectToFingerDeviceWithErrorOrTimeOut,
            UserNotSendToFingerDevice_DeviceCardtypeIsUnknown,
            UserNotSendToFingerDevice_ErrorInBS2_GetAuthInfo,
            UserNotSendToFingerDevice_ErrorInBS2_GetDeviceInfo,
            UserNotSendToFingerDevice_GetAllUsersFromTblUsersReturnsNoRecord,
            UserNotSendToFingerDevice_GetAllUsersFromTblUsersToTransferToSuprema2WithError,
            UserNotSendToFingerDevice_GetBioMetricDataOfOneUserFromDBWithError,
            UserNotSendToFingerDevice_TooMuchNumberOfAdminUsers
        }

        public enum ResultCodeNumber
        {
            /// <summary>
            /// FailConnectToSelectedDevice is 0, so an unset value of this enum reads as that
            /// failure; the rest run 1 to 5.
            /// </summary>
            FailConnectToSelectedDevice,
            SetDevice_Biostar2_BS2_GetDeviceInfo_Faile,
            SetDevice_Biostar2_BS2_GetFingerprintConfig_Failed,
            SetDevice_Biostar2_BS2_Get_F2_FaceConfig_Faile,
            connectedDeviceNotSupportedF2authSchedule,
            deviceNotResponse_Biostar2_BS2_SetConfig_Faile
        }

        /// <summary>
        /// The result code a job hands back (cast to and from ushort). The numbers the doc comments give are kept: 1000 = successful, 79 = device not defined, 66 = no ping, 194 = user properties differ, 207 = enroll ended; the others are distinct.
        /// </summary>
        public enum ServerResultCode
        {
            /// <summary>
            /// Names that share a number, such as the pairs at 0, 79 and 1000, are one value: a
            /// ushort cast back, or ToString, cannot tell which of the two names was meant.
            /// </summary>
            _Other_Operation = 0,
            DefaultNoData = 0,
            /// <summary>
            /// The largest value, 2128, fits easily in a ushort, so the casts to and from ushort
            /// lose nothing.
            /// </summary>
            Error_In_Delete_User = 45,
            PLC_Is_Not_Connected = 66,
            Ping_UnSuccessful = 66,
            Cannot_Find_Device = 79,
            Device_Not_Found = 79,
            Error_in_databaseCommunication = 81,
            User_Properties_Are_Not_Same_in_Local_And_Remote = 194,
            Enroll_End = 207,
            Could_not_Insert_Finger_Template = 310,
            Could_not_Convert_Device_User_Data = 311,
            GetDateTime_Fail = 348,
            Data_Transfer_Fail = 399,
            Set_Device_Status_Fail = 495,
            Error_on_inserting_data_into_database = 499,
            Could_not_Delete_Biometric_Data = 501,
            This_kind_Of_Device_Does_Not_Support_Biometric_Data = 525,
            Faild_To_Insert_Cards = 542,
            This_kind_Of_Device_Does_Not_Support_Cards = 545,
            Faild_to_delete_cards_before_Inert = 546,
            ExclusiveException = 548,
            Search_Device_Fail = 601,
            GetRealTimeLog_Fail = 625,
            GetAdvancedInfo_Fail = 631,
            Restart_Fail = 632,
            DeleteAllLogs_Fail = 633,
            Shut_Down_Fail = 633,
            ClearAdmins_Fail = 634,
            Beep_Fail = 635,
            __Data_being_returned_is_wrong_ = 638,
            Could_not_Get_Data_From_Device = 641,
            Error_on_sdk = 642,
            MaximumUser = 650,
            ReadRecoveryLogFromUsbMemory_Fail = 682,
            All_Correct_Local_Database = 1000,
            __Successful___OPERATION = 1000,
            /// <summary>
            /// From 2001 to 2128 each member has its own number, one above the one before. Success
            /// (2083), Successful (2084), Successfull (2116) and SUCCESS (2128) are four distinct
            /// values, and none equals __Successful___OPERATION (1000).
            /// </summary>
            BioMetricInsertion_Fail = 2001,
            BioMetric_Is_Unknown = 2002,
            Card_Inserted = 2003,
            Card_Type_Is_Unknown = 2004,
            ConnectionFailed = 2005,
            ConnectionManagerMethodReturnError = 2006,
            ConnectionWithDeviceFailed = 2007,
            CopyToDeviceFailed = 2008,
            DBConnectionFailed = 2009,
            Data_Validation_Is_Wrong = 2010,
            DeleteUser_Fail = 2011,
            DeleteUsersFromDevice_Fail = 2012,
            DeviceIDNotExistsInServer = 2013,
            DeviceIdInvalid = 2014,
            DeviceNotFound = 2015,
            DeviceNotFoundInDB = 2016,
            DeviceReturnWrongDeviceID = 2017,
            Device_Have_No_Data_On_DownLoad = 2018,
            DevicesAreNotTypeBioStation = 2019,
            ERROR_DELETE_ALLUSER_FROM_DEVICE = 2020,
            ERROR_DELETE_LOG_FROM_DEVICE = 2021,
            ERROR_DELETE_USER_FROM_DEVICE = 2022,
            ERROR_GET_AUTH_CONFIG_FROM_DEVICE = 2023,
            FailInConnectingToTheDevice = 2024,
            FailInGetDeviceID = 2025,
            FailInOpeningUsbMemory = 2026,
            FailInReadingLogRecord = 2027,
            FailInSendingMessageToTheDevice = 2028,
            FailedToAccessDataBaseToCheckUserIDExists = 2029,
            FailedToConvertUserInfoFromDeviceToServerFormat = 2030,
            FailedToDeleteUserBioMetricDataFromDataBase = 2031,
            FailedToDeleteUserCardFromDataBase = 2032,
            FailedToDeleteUserFromDataBase = 2033,
            FailedToGetTimeFromDevice = 2034,
            FailedToGetUserBioMetricFromDataBase = 2035,
            FailedToLoadUserInfoFromDataBase = 2036,
            FailedToNormalizeCardType = 2037,
            FailedToReadAuthMode = 2038,
            FailedToReadDisplayConfig = 2039,
            FailedToReadEntranceLimitConfig = 2040,
            FailedToReadFSSerialConfig = 2041,
            FailedToReadFSUSBConfig = 2042,
            FailedToReadIpConfig = 2043,
            FailedToReadLanguage = 2044,
            FailedToReadSysInfo = 2045,
            FailedToReadTnaEventConfig = 2046,
            FailedToReadTnaEventExConfig = 2047,
            FailedToSaveDeviceUserInfoToDataBase = 2048,
            FailedToSaveDisplayConfig = 2049,
            FailedToSaveEntranceLimitConfig = 2050,
            FailedToSaveFSOPModeConfig = 2051,
            FailedToSaveFSSerialConfig = 2052,
            FailedToSaveFSUSBConfig = 2053,
            FailedToSaveFaceOperationIntoDB = 2054,
            FailedToSaveIpConfig = 2055,
            FailedToSaveTnaEventConfig = 2056,
            FailedToSaveTnaEventExConfig = 2057,
            FailedToSaveUserCardInfoToDataBase = 2058,
            FailtoReadFromSourceDevice = 2059,
            FailtoWriteToTargetDevice = 2060,
            FingerIsDuplication = 2061,
            FingerPrintDeviceNotFound = 2062,
            Finger_Deletion_Is_Wrong = 2063,
            GetDataFromDevice_Fail = 2064,
            IPNotPingable = 2065,
            InsertPerson_Fail = 2066,
            LogRecordReadSucc = 2067,
            MissmatchBetweenDeviceIDs = 2068,
            NoUserInDevice = 2069,
            Ok = 2070,
            OperationSuccessfullyDone = 2071,
            PersonIdNullorEmpty = 2072,
            PersonNotAddedtoDevice = 2073,
            Previous_Cards_Deletion_Is_Wrong = 2074,
            ReadBioMetric_Fail = 2075,
            RecordShowedToDeviceSucc = 2076,
            Registration_UserID_is_not_between_Zero_and_MaxInt = 2077,
            SDKCallFailedWhileDeviceAccessed = 2078,
            Server_Error_On_Inserting_New_User_Finger_Data = 2079,
            Server_IsUserIDExists_Fail = 2080,
            SetDataToDevice_Fail = 2081,
            SomeThingIsWrongInEnrolUserToselectedDevice = 2082,
            Success = 2083,
            Successful = 2084,
            SupremaDeviceConnectionFailed = 2085,
            SupremaUnableToDeleteMultipleUsers = 2086,
            TargetDeviceFingerMemoryIsFull = 2087,
            TransferUsersFromServerToSelectedDeviceFail = 2088,
            UnSuccessful_____OPERATION = 2089,
            Unable_To_Get_User_Properties = 2090,
            UserIDNotExists = 2091,
            User_Not_Found_In_Server = 2092,
            You_can_not_OveWrite_and_Merge_together = 2093,
            CanNotCheckTheUserIDExistsInDB = 2094,
            CanNotConnectToDevice = 2095,
            CanNotConvertStructureToPointer = 2096,
            CanNotDeleteBioMetricInfoFromDb = 2097,
            CanNotDeleteCardFromUserIDAndCardID = 2098,
            CanNotDeleteUserEntryFromDb = 2099,
            CanNotEroleInDevice = 2100,
            CanNotGetTimeFromDevice = 2101,
            CanNotGetUserInfoFromDB = 2102,
            CanNotInserCardNumberInDatabase = 2103,
            CanNotInsertInDB = 2104,
            CanNotReadDataFromDevice = 2105,
            CanNotReadDeviceIDFromDevice = 2106,
            CanNotReadDeviceInfo = 2107,
            CanNotReadUserbiometricInfoFromDB = 2108,
            CanNotSetDeviceID = 2109,
            CanNotValidateDataInProGramLayer = 2110,
            CanNotWriteOnDevice = 2111,
            CommunicationFailed = 2112,
            DeviceIDAndNewDeviceIDAreDifferent = 2113,
            DeviceNotAccessible = 2114,
            DeviceNotFoundInList = 2115,
            Successfull = 2116,
            UnwnownError = 2117,
            WrongDataFormat = 2118,
            WrongGetBioMetricTemplateMode = 2119,
            CONNECT_TO_DEVICE = 2120,
            COPRESSED_TEMPLATE_FOR_MEMBERSHIP = 2121,
            DEVICE_CARD_TYPE_IS_UNKNOWN_ERROR = 2122,
            DUPLICATED_CARD_IN_TEMPLATE = 2123,
            ERROR_IN_GETTING_DEVICE_INFO = 2124,
            FINGERPRINT_TEMPLATE_IS_FULL = 2125,
            GET_USER_PRIVILEGE_ERROR = 2126,
            NO_BIOMETRIC_DATA = 2127,
            SUCCESS = 2128
        }

        public enum SupremaAccessError
        {
            /// <summary>
            /// Success is 1000, the same number as ServerResultCode's success, so a cast between
            /// them keeps the meaning.
            /// </summary>
            Success = 1000
        }

        public enum SupremaConfigurationTypeCode
        {
            SYS_INFO = 65,
            TCPIP = 16
        }

        public enum SupremaResultCodes
        {
            /// <summary>
            /// The backing type is int, so the negative UserHeaderMismatch (-1) is allowed; NoError
            /// is 0 and is the default.
            /// </summary>
            UserHeaderMismatch = -1,
            NoError = 0
        }

        public enum SupremaReturn
        {
            /// <summary>
            /// Numbered by position from DeviceIDNotSet (0) to Successfull (4), so an unset value
            /// reads as DeviceIDNotSet.
            /// </summary>
            DeviceIDNotSet,
            Fail,
            FailDeviceAction,
            FailDeviceStatus,
            Successfull
        }

        /// <summary>The operation recorded after a daylight-saving clock set: Mehr (autumn, as 006 records 2) or Farvardin (spring, 1).</summary>
        public enum TalriliaDeviceSetOperationCode
        {
            /// <summary>
            /// Neither member is 0, so the default value of this enum is unnamed.
            /// </summary>
            Set_Time = 2,
            Set_Timee = 1
        }

        /// <summary>The template index a face is stored under, after the finger indexes 0 to 9.</summary>
        public enum TalriliaFingerTemplateIndex
        {
            FACE = 10
        }

        public enum UserAuthority
        {
            /// <summary>
            /// A single member, 0, which is also the default.
            /// </summary>
            StandardOrUserOrDisabled
        }

        /// <summary>
        /// Template and card kinds as bit flags (a template flag plus a card flag is summed): 1 = finger, 2 = ANSI, 4 = Suprema, 16 = ISO, 64 = ZKT (64 + 1 = 65, the ZKT finger flag), 1024 = other.
        /// </summary>
        public enum UserBioMetricFlag
        {
            /// <summary>
            /// All eight of these names are 0, meaning no flag. They compare equal, and
            /// Enum.HasFlag with any of them always returns true.
            /// </summary>
            DEVICE_NONE = 0,
            DefaultNoData = 0,
            NA = 0,
            None = 0,
            NotDefined = 0,
            NotSet = 0,
            NotKnown = 0,
            NotExists = 0,
            /// <summary>
            /// Each later group of names shares one power of two, so parts add without overlap:
            /// SupremaFinger | ProxCard is 4 + 131072 = 131076, and each part is found again with
            /// &amp;.
            /// </summary>
            BS2__USERINFO__USERHEADER_ONLY = 1,
            Figner = 1,
            FingerPrint = 1,
            ANSI = 2,
            ANSIFinger = 2,
            ANSITemplate = 2,
            AnsiFinger = 2,
            Ansi = 2,
            FPTemplateSuprema = 4,
            SUPREMA = 4,
            Suprema = 4,
            SupremaFinger = 4,
            SupremaTemplate = 4,
            Face = 8,
            ISO = 16,
            ISOFinger = 16,
            ISOTemplate = 16,
            IsoFinger = 16,
            Iso = 16,
            FPTemplate384 = 32,
            DEVICE_ZKT_TYPE_9_2 = 64,
            TalriliaFingerStand = 128,
            TalriliaFaceStand = 256,
            Z84 = 512,
            BiometricDataFromDevice = 1024,
            FaceSuprema = 2048,
            FaceSupremaF2 = 4096,
            Suprema1Face = 8192,
            FPTemplate384Ansi = 16384,
            TorvinixFinger = 32768,
            FINGERPRINTCV5 = 65536,
            ProxCard = 131072,
            MifairCard = 262144,
            EM = 524288,
            Mifare = 1048576,
            card26bit = 2097152,
            card34bit = 4194304,
            ACCESSONV2_CARD = 8388608,
            CardBypass = 16777216,
            MifareFinger = 33554432,
            EMFinger = 67108864,
            Suprema1FaceProCardNormal = 134217728,
            Suprema1FaceProCardNumeric = 268435456,
            Suprema1FaceProCardFullByte = 536870912,
            /// <summary>
            /// 1073741824 is 2^30, the highest bit of a 32-bit int below the sign bit.
            /// </summary>
            OperationDeviceSettings = 1073741824,
            /// <summary>
            /// All is int.MaxValue, with bits 0 to 30 set, so x &amp; All keeps every flag that x
            /// holds.
            /// </summary>
            All = 2147483647
        }

        /// <summary>
        /// A device user compared with the database: 0 = new, 1 = same, 3 = different.
        /// </summary>
        public enum UserStatusInDataBase
        {
            /// <summary>
            /// No member is 2, so casting 2 into this enum gives an unnamed value.
            /// </summary>
            NewUser = 0,
            UserExists = 1,
            UserInfoIsDiffrent = 3
        }

        /// <summary>
        /// A device user compared with the database: 0 = new, 1 = same, 3 = different, 4 = transferred to the device.
        /// </summary>
        public enum UserStatusInDatabase
        {
            /// <summary>
            /// The numbers match UserStatusInDataBase (0, 1, 3), so a cast between the two keeps
            /// the status; TransferedToDevice (4) has no member there.
            /// </summary>
            NotExist = 0,
            NotExists = 0,
            Exist = 1,
            Exists = 1,
            ExistWithDiff = 3,
            ExistButWithDiffValues = 3,
            TransferedToDevice = 4
        }

        public enum UserSupervisoryLevel
        {
            UserSupervisoryLevel_User
        }

        /// <summary>
        /// The ZK terminal date formats, numbered as ZKTrapper.CommonEnums.Enums.DateTimeFormat (the two are cast to each other).
        /// </summary>
        public enum ZKTDateTimeFormat
        {
            /// <summary>
            /// Format1 is 0 through Format10 at 9, then none is 10 and yyyymmdd is 11. The cast to
            /// the other enum goes by number, so inserting or reordering members here breaks the
            /// match.
            /// </summary>
            Format1,
            Format2,
            Format3,
            Format4,
            Format5,
            Format6,
            Format7,
            Format8,
            Format9,
            Format10,
            none,
            yyyymmdd
        }

        /// <summary>
        /// There are no members, so a value is only 0 (the default) or a cast number, and ToString
        /// shows just that number.
        /// </summary>
        public enum AppLanguages
        {
        }

        /// <summary>
        /// Outcomes of copying a user from one terminal to another, cast into ServerResultCode.
        /// </summary>
        public enum GetUserResult
        {
            /// <summary>
            /// This is 2105; cast into ServerResultCode it reads as CanNotReadDataFromDevice.
            /// </summary>
            UserNotEnrolled = (int)ServerResultCode.CanNotReadDataFromDevice
        }

        public enum EnrollUserResult
        {
            /// <summary>
            /// This is 2100; cast into ServerResultCode it reads as CanNotEroleInDevice.
            /// </summary>
            CannotReadUserData = (int)ServerResultCode.CanNotEroleInDevice
        }

        public enum VerifyResult
        {
            /// <summary>
            /// This is 1000, which ServerResultCode names both __Successful___OPERATION and
            /// All_Correct_Local_Database.
            /// </summary>
            Successful = (int)ServerResultCode.__Successful___OPERATION
        }

        /// <summary>
        /// Task states stored in CommonUserProperties.StatusInDataBase (4 = transferred to the device).
        /// </summary>
        public static class TaskStatements
        {
            /// <summary>
            /// This equals (ushort)UserStatusInDatabase.TransferedToDevice. As a const it is
            /// compiled into each place that reads it, so code built against an older value keeps
            /// that value until it is recompiled.
            /// </summary>
            public const ushort Transfered = 4;
        }
    }
}

namespace AccessControlEnums.Events
{
}
