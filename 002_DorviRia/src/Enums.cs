using System.ComponentModel;

namespace DorviRia
{
	/// <summary>
	/// Container for the nested enumerations, so code refers to them as Enums.Command,
	/// Enums.EventId and so on. The integer behind each member is what gets stored or exchanged, so
	/// renaming a member is harmless but changing its number is not.
	/// </summary>
	public 	class Enums
	{

		/// <summary>
		/// Uses the same numbering as System.DayOfWeek, with Sunday = 0 through Saturday = 6, so a
		/// cast between the two keeps the day. Inside Enums the short name DayOfWeek means this
		/// type, not System.DayOfWeek.
		/// </summary>
		public enum DayOfWeek : int 
		{
			/// <summary>
			/// Sunday is 0, so default(DayOfWeek) is Sunday and not an empty value.
			/// </summary>
			Sunday = 0,
			Monday = 1,
			Tuesday = 2,
			Wednesday = 3,
			Thursday = 4,
			Friday = 5,
			Saturday = 6

		}



        /// <summary>
        /// نوع کاربری مدیر
        /// </summary>
        public enum AdminLevel : int
        {
            /// <summary>
            /// کاربر عادی
            /// </summary>
            User = 0,
            /// <summary>
            /// مدیر
            /// </summary>
            Admin = 1,
            /// <summary>
            /// مدیر شبکه
            /// </summary>
            NetworkAdmin = 2,
            /// <summary>
            /// مسئول افراد
            /// </summary>
            UsersAdmin = 3,
            /// <summary>
            /// کاربر ویژه
            /// </summary>
            SpacialUser = 4
        };

        /// <summary>
        /// نوع احراز هویت
        /// </summary>
        public enum AuthModeType :  int
        {
            /// <summary>
            /// عادی
            /// </summary>
            Single = 0,
            /// <summary>
            /// برای ثبت و باز شدن درب مدیر باید احراز هویت شود
            /// </summary>
            WithAdmin = 1,
            /// <summary>
            /// برای ثبت و باز شدن درب کاربر ویژه باید احراز هویت شود
            /// </summary>
            withSpecialUser = 2,
            /// <summary>
            /// برای باز شدن درب فرد دیگری از همان گروه باید احراز هویت شود
            /// </summary>
            WithSameGroup = 3,
            /// <summary>
            /// برای باز شدن درب فرد دیگر باید احراز هویت شود
            /// </summary>
            WithAnotherPerson = 4,
            /// <summary>
            /// برای باز شدن درب افراد دیگر باید احراز هویت شوند
            /// </summary>
            withAnotherPersons = 5
        }

        /// <summary>
        /// Disable is 0, so an uninitialised field means no background.
        /// </summary>
        public enum BackgroundType :  int
        {
            Disable = 0,
            Fix = 1,
            Slide = 2,
            Notice = 3
        }

        /// <summary>
        /// مدت زمان روشن ماندن ال سی دی
        /// </summary>
        public enum BacklightTimeout :  int
        {
             /// <summary>
             /// غیرفعال
             /// </summary>
            BT_None = -1,
            /// <summary>
            /// 15 ثانیه
            /// </summary>
            BT_15s = 15, 
            /// <summary>
            /// 30 ثانیه
            /// </summary>
            BT_30s = 30, 
            /// <summary>
            /// یک دقیقه
            /// </summary>
            BT_1m = 60, 
            /// <summary>
            /// دو دقیقه
            /// </summary>
            BT_2m = 120, 
            /// <summary>
            /// ده دقیقه
            /// </summary>
            BT_10m = 600, 
            /// <summary>
            /// سی دقیقه
            /// </summary>
            BT_30m = 1800
        }

        /// <summary>
        /// Each value is the rate in bits per second. For example (int)BaudRate.B115200 is 115200,
        /// so a cast gives the number a serial port expects.
        /// </summary>
        public enum BaudRate :  int
        {
            B9600 = 9600,
            B19200 = 19200,
            B38400 = 38400,
            B57600 = 57600,
            B115200 = 115200
        }

        /// <summary>
        /// نوع کارت
        /// </summary>
        public enum CardType :  int
        {
            /// <summary>
            /// The values are not consecutive. Hex groups them as 0x01–0x03, 0x10–0x11, 0x20–0x22,
            /// 0x30 and 0x50, so a new type cannot simply take the next integer.
            /// </summary>
            MIFARE1K = 1,
            EM4100 = 2,
            MIFARE4K = 3,
            /// <summary>
            /// HID is 16 (0x10), so CardType cannot be used as an array index without mapping.
            /// </summary>
            HID = 16,
            T5567 = 17,
            TwoNdCard = 32,
            ISO14443B = 33,
            FELICA = 34,
            Label15693 = 48,
            CPUCard = 80
        }

        /// <summary>
        /// نوع فرمان
        /// </summary>
        public enum Command :  int
        {
            /// <summary>
            /// آزمایش اتصال
            /// </summary>
            TestConnection = 0,
            /// <summary>
            /// دریافت تاریخ و ساعت
            /// </summary>
            GetDateTime = 1,
            /// <summary>
            /// تعیین تاریخ و ساعت
            /// </summary>
            SetDateTime,
            /// <summary>
            /// بازنشانی
            /// </summary>
            Reset,
            /// <summary>
            /// بروزرسانی نرمافزار
            /// </summary>
            UpgradeFirmware,
            /// <summary>
            /// دریافت وضعیت فعال بودن دستگاه
            /// </summary>
            GetDeviceIsActive,
            /// <summary>
            /// تعیین فعال بودن دستگاه
            /// </summary>
            SetDeviceIsActive,
            /// <summary>
            /// دریافت مدهای فعال
            /// </summary>
            GetActivities,
            /// <summary>
            /// تعیین مدهای فعال
            /// </summary>
            SetActivities,
            /// <summary>
            /// تنظیم دستگاه به حالت کارخانه
            /// </summary>
            FactoryDefault,
            /// <summary>
            /// دریافت تعداد واقعهها
            /// </summary>
            GetLogCount,
            /// <summary>
            /// بازیابی واقعهها
            /// </summary>
            RecoverLogs,
            /// <summary>
            /// حذف واقعهها
            /// </summary>
            DeleteAllLogs,
            /// <summary>
            /// دریافت تعداد واقعه با تصویر
            /// </summary>
            GetImageLogCount,
            /// <summary>
            /// دریافت واقعهها
            /// </summary>
            GetImageLogs,
            /// <summary>
            /// دریافت همه واقعهها
            /// </summary>
            GetAllImageLogs,
            /// <summary>
            /// حذف همه واقعه‌های تصویری
            /// </summary>
            DeleteAllImageLogs,
            /// <summary>
            /// دریافت جزئیات واقعه
            /// </summary>
            GetLogDetails,
            /// <summary>
            /// حذف جزئیات واقعهها
            /// </summary>
            DeleteAllLogDetails,
            /// <summary>
            /// افزودن تصویر پس زمینه
            /// </summary>
            AddBackgroundImage,
            /// <summary>
            /// دریافت تصویر پس زمینه
            /// </summary>
            GetBackgroundImage,
            /// <summary>
            /// حذف تصویر پس زمینه
            /// </summary>
            DeleteBackgroundImage,
            /// <summary>
            /// تعیین نوع تصویر پس زمینه
            /// </summary>
            SetBackgroundType,
            /// <summary>
            /// تعیین صدای واقعه
            /// </summary>
            SetSoundEvent,
            /// <summary>
            /// حذف صدای واقعه
            /// </summary>
            DeleteSoundEvent,
            /// <summary>
            /// دریافت فایل زبان
            /// </summary>
            GetLanguageFile,
            /// <summary>
            /// تعیین فایل زبان
            /// </summary>
            SetLanguageFile,
            /// <summary>
            /// ارسال دستور متنی
            /// </summary>
            SendNotice,
            /// <summary>
            /// دریافت اطلاعات دستگاه
            /// </summary>
            GetSysInfo,
            /// <summary>
            /// دریافت تنظیمات نمایش
            /// </summary>
            GetDisplaySettings,
            /// <summary>
            /// تعیین تنظیمات نمایش
            /// </summary>
            SetDisplaySettings,
            /// <summary>
            /// دریافت برچسبها
            /// </summary>
            GetTNACodes,
            /// <summary>
            /// افزودن برچسب
            /// </summary>
            AddTNACodes,
            /// <summary>
            /// ویرایش برچسب
            /// </summary>
            ModifyTNACodes,
            /// <summary>
            /// حذف برچسب
            /// </summary>
            RemoveTNACodes,
            /// <summary>
            /// دریافت مد پیشفرض احراز هویت
            /// </summary>
            GetDefaultAuthMode,
            /// <summary>
            /// تعیین مد پیشفرض احراز هویت
            /// </summary>
            SetDefaultAuthMode,
            /// <summary>
            /// دریافت تنظیمات شبکه
            /// </summary>
            GetNetworkSettings,
            /// <summary>
            /// تعیین تنظیمات شبکه
            /// </summary>
            SetNetworkSettings,
            /// <summary>
            /// دریافت تنظیمات انگشتنگاری
            /// </summary>
            GetFingerModuleConfig,
            /// <summary>
            /// تعیین تنظیمات انگشتنگاری
            /// </summary>
            SetFingerModuleConfig,
            /// <summary>
            /// دریافت تنظیمات ورودی / خروجی
            /// </summary>
            GetIOConfig,
            /// <summary>
            /// تعیین تنظیمات ورودی / خروجی
            /// </summary>
            SetIOConfig,
            /// <summary>
            /// دریافت سیگنال‌ها
            /// </summary>
            GetSignals,
            /// <summary>
            /// افزودن سیگنال‌ها
            /// </summary>
            AddSignals,
            /// <summary>
            /// حذف سیگنال‌ها
            /// </summary>
            DeleteSignals,
            /// <summary>
            /// دریافت جزئیات ورودی و خروجی
            /// </summary>
            GetIoDetail,
            /// <summary>
            /// تینظیم جزئیات ورودی و خروجی
            /// </summary>
            SetIoDetail,
            /// <summary>
            /// حذف جزئیات ورودی و خروجی
            /// </summary>
            DeleteIoDetail,
            /// <summary>
            /// فعال سازی و یا غیر فعال ساختن خروجی
            /// </summary>
            IOControl,
            /// <summary>
            /// کنترل درب
            /// </summary>
            DoorControl,
            /// <summary>
            /// دریافت تعطیلات
            /// </summary>
            GetHolidays,
            /// <summary>
            /// افزودن تعطیلات
            /// </summary>
            AddHolidays,
            /// <summary>
            /// حذف تعطیلات
            /// </summary>
            DeleteHolidays,
            /// <summary>
            /// حذف همه تعطیلات
            /// </summary>
            DeleteAllHoliday,
            /// <summary>
            /// دریافت ناحیه زمانی
            /// </summary>
            GetTimeZones,
            /// <summary>
            /// افزودن ناحیه زمانی
            /// </summary>
            AddTimeZones,
            /// <summary>
            /// حذف ناحیه زمانی
            /// </summary>
            DeleteTimeZones,
            /// <summary>
            /// حذف همه ناحیههای زمانی
            /// </summary>
            DeleteAllTimeZones,
            /// <summary>
            /// دریافت ساعت
            /// </summary>
            GetTimeSlots,
            /// <summary>
            /// افزودن ساعت
            /// </summary>
            AddTimeSlots,
            /// <summary>
            /// حذف ساعت
            /// </summary>
            DeleteTimeSlots,
            /// <summary>
            /// حذف همه ساعتها
            /// </summary>
            DeleteAllTimeSlots,
            /// <summary>
            /// دریافت روز هفته
            /// </summary>
            GetWeekDays,
            /// <summary>
            /// افزودن روز هفته
            /// </summary>
            AddWeekDays,
            /// <summary>
            /// حذف روز هفته
            /// </summary>
            DeleteWeekDays,
            /// <summary>
            /// حذف همه روزهای هفته
            /// </summary>
            DeleteAllWeekDays,
            /// <summary>
            /// دریافت جزئیات زمانی
            /// </summary>
            GetTimeZoneDetails,
            /// <summary>
            /// افزودن جزئیات زمانی
            /// </summary>
            AddTimeZoneDetails,
            /// <summary>
            /// حذف جزئیات زمانی
            /// </summary>
            DeleteTimeZoneDetails,
            /// <summary>
            /// حذف همه جزئیات زمانی
            /// </summary>
            DeleteAllTimeZoneDetails,
            /// <summary>
            /// افزودن ساعت به روز هفته
            /// </summary>
            AddTimeSlotToWeekDays,
            /// <summary>
            /// حذف ساعت از روز هفته
            /// </summary>
            RemoveTimeSlotFromWeekDay,
            /// <summary>
            /// افزودن روز هفته به جزئیات زمانی
            /// </summary>
            AddWeekDayToTimeDetail,
            /// <summary>
            /// حذف روز هفته از جزئیات زمانی
            /// </summary>
            RemoveWeekDayFromTimeDetail,
            /// <summary>
            /// افزودن جزئیات زمانی به ناحیه زمانی
            /// </summary>
            AddTimeDetailToTimeZone,
            /// <summary>
            /// حذف جزئیات زمانی از ناحیه زمانی
            /// </summary>
            RemoveTimeDetailFromTimeZone,
            /// <summary>
            /// افزودن صدا
            /// </summary>
            AddSound,
            /// <summary>
            /// ثبت کاربر
            /// </summary>
            EnrollUsers,
            /// <summary>
            /// حذف کاربر
            /// </summary>
            DeleteUsers,
            /// <summary>
            /// حذف همه کاربران
            /// </summary>
            DeleteAllUsers,
            /// <summary>
            /// دریافت کاربر
            /// </summary>
            GetUsers,
            /// <summary>
            /// دریافت همه کاربران
            /// </summary>
            GetAllUsers,
            /// <summary>
            /// ویرایش کاربر
            /// </summary>
            EditUsers,
            /// <summary>
            /// دریافت تعداد کاربران
            /// </summary>
            GetUserCount,
            /// <summary>
            /// دریافت تعداد هشها
            /// </summary>
            GetFingerTemplateCount,
            /// <summary>
            /// اسکن هش
            /// </summary>
            ScanFingerTemplate,
            /// <summary>
            /// اسکن کارت
            /// </summary>
            ScanCard,
            /// <summary>
            /// These placeholders hold nine positions in the implicit numbering. Because of them,
            /// GetStatusDoor and the members after it keep their values. Removing or renaming them
            /// into real commands shifts or reassigns those values.
            /// </summary>
            reserve1,
            /// <summary>
            /// Part of the reserved block. Its position matters, not its name.
            /// </summary>
            reserve2,
            reserve3,
            reserve4,
            reserve5,
            reserve6,
            reserve7,
            reserve8,
            /// <summary>
            /// The last reserved slot. The members below number on from here.
            /// </summary>
            reserve9,
            /// <summary>
            /// دریافت وضعیت درب
            /// </summary>
            GetStatusDoor,
            /// <summary>
            /// دریافت آخرین ورود و خروج افراد
            /// </summary>
            GetLastTrafficUserInZone,
            /// <summary>
            /// دریافت تعداد کاربران داخل هر منطقه
            /// </summary>
            GetNumberInZone,
            /// <summary>
            /// ذخیره همه واقعه ها به صورت همزمان در مادر
            /// </summary>
            SaveLogInMaster,
            /// <summary>
            /// تلاش برقراری ارتباط برای دریافت اطلاعات
            /// </summary>
            Connecting
        };

        /// <summary>
        /// The order here is year–month–day = 0 and year–day–month = 1. DateFormatType uses
        /// different orders for the same numbers, so neither can be cast to the other.
        /// </summary>
        public enum DateFormat : int
        {
            /// <summary>
            /// YYYY_MM_DD is 0, so it is the default.
            /// </summary>
            YYYY_MM_DD = 0,
            YYYY_DD_MM = 1
        } 
        /// <summary>
        /// Here 0 means month first and 1 means day first, which is a separate scheme from
        /// DateFormat. Convert by meaning, not by cast.
        /// </summary>
        public enum DateFormatType : int
        {
            /// <summary>
            /// mmddyyyy is 0, so it is the default.
            /// </summary>
            mmddyyyy = 0,
            ddmmyyyy = 1
        }

        /// <summary>
        /// نوع قرارگیری تاریخ و زمان
        /// </summary>
        public enum DateTime_Flag :  int
        {
            /// <summary>
            /// قسمت تاریخ و زمان
            /// </summary>
            DateTime = 0x00000001,
            /// <summary>
            /// قسمت منطقه زمانی
            /// </summary>
            TimeZone = 0x00000002,
            /// <summary>
            /// قسمت شروع و پایان ساعت تابستانی
            /// </summary>
            DayLightSaving = 0x00000004,
            /// <summary>
            /// قسمت وضعیت فعال بودن ساعت تابستانی
            /// </summary>
            DayLightActive = 0x00000008
        }

        /// <summary>
        /// Each member is one bit, so several can be OR-ed into one mask. For example, FingerSensor
        /// | CardReader = 0x3. The type has no [Flags] attribute, so ToString on a combined value
        /// prints the number, not the names.
        /// </summary>
        public enum DeviceActivityFlag :  int
        {
            /// <summary>
            /// حسگر انگشتنگاری
            /// </summary>
            FingerSensor = 0x00000001,
            /// <summary>
            /// حسگر کارت
            /// </summary>
            CardReader = 0x00000002,
            /// <summary>
            /// پدشماره گیر
            /// </summary>
            TouchPad = 0x00000004,
            /// <summary>
            /// کابل متصل USB به PC فعال
            /// </summary>
            USBDevice = 0x00000008,
            /// <summary>
            /// امکان اتصال دستگاههای USB
            /// </summary>
            USBHost = 0x00000010,
            /// <summary>
            /// فایلهای صوتی سفارشی
            /// </summary>
            CustomVoice = 0x00000020,
            /// <summary>
            /// کارتهای از پیش تعریف شده
            /// </summary>
            PreCard = 0x00000040,
            /// <summary>
            /// کلیدهای از پیش تعریف شده
            /// </summary>
            FunctionKey = 0x00000080,
            /// <summary>
            /// امکان اتصال دستگاههای پیکربندی سریال
            /// </summary>
            Serial = 0x00000100,
            /// <summary>
            /// امکان اتصال دستگاههای wiegand خوانشی
            /// </summary>
            Wiegand1 = 0x00000200,
            /// <summary>
            /// امکان اتصال دستگاههای wiegand نوشتاری
            /// </summary>
            Wiegand2 = 0x00000400
        }

        /// <summary>
        /// نوع نواحی زمانی دستگاه
        /// </summary>
        public enum DeviceTimeZones :  int
        {
            /// <summary>
            /// The Description attribute holds the IANA time-zone name and can be read through
            /// DescriptionAttribute. The integer is what identifies the zone. The list is not in
            /// alphabetical or offset order, so sorting or inserting must not renumber it.
            /// </summary>
            [Description("Africa/Nairobi")]Africa_Nairobi = 0,
            [Description("Africa/Abidjan")]Africa_Abidjan = 1,
            [Description("America/Argentina/Catamarca")]America_Argentina_Catamarca = 2,
            [Description("America/Adak")]America_Adak = 3,
            [Description("America/Argentina/Buenos_Aires")]America_Argentina_Buenos_Aires = 4,
            [Description("America/Atikokan")]America_Atikokan = 5,
            [Description("America/Argentina/Cordoba")]America_Argentina_Cordoba = 6,
            [Description("America/Tijuana")]America_Tijuana = 7,
            [Description("America/Indiana/Indianapolis")]America_Indiana_Indianapolis = 8,
            [Description("America/Argentina/Jujuy")]America_Argentina_Jujuy = 9,
            [Description("America/Indiana/Knox")]America_Indiana_Knox = 10,
            [Description("America/Kentucky/Louisville")]America_Kentucky_Louisville = 11,
            [Description("America/Argentina/Mendoza")]America_Argentina_Mendoza = 12,
            [Description("America/Toronto")]America_Toronto = 13,
            [Description("America/Rio_Branco")]America_Rio_Branco = 14,
            [Description("America/Denver")]America_Denver = 15,
            [Description("America/Port_of_Spain")]America_Port_of_Spain = 16,
            [Description("Pacific/Auckland")]Pacific_Auckland = 17,
            [Description("Asia/Ashgabat")]Asia_Ashgabat = 18,
            [Description("Asia/Kolkata")]Asia_Kolkata = 19,
            [Description("Asia/Shanghai")]Asia_Shanghai = 20,
            [Description("Asia/Dhaka")]Asia_Dhaka = 21,
            [Description("Asia/Urumqi")]Asia_Urumqi = 22,
            [Description("Asia/Kathmandu")]Asia_Kathmandu = 23,
            [Description("Asia/Macau")]Asia_Macau = 24,
            [Description("Asia/Yangon")]Asia_Yangon = 25,
            [Description("Asia/Ho_Chi_Minh")]Asia_Ho_Chi_Minh = 26,
            [Description("Asia/Jerusalem")]Asia_Jerusalem = 27,
            [Description("Asia/Thimphu")]Asia_Thimphu = 28,
            [Description("Asia/Makassar")]Asia_Makassar = 29,
            [Description("Asia/Ulaanbaatar")]Asia_Ulaanbaatar = 30,
            [Description("Atlantic/Faroe")]Atlantic_Faroe = 31,
            [Description("Europe/Oslo")]Europe_Oslo = 32,
            [Description("Australia/Sydney")]Australia_Sydney = 33,
            [Description("Australia/Lord_Howe")] Australia_Lord_Howe = 34,
            [Description("Australia/Darwin")]Australia_Darwin = 35,
            [Description("Australia/Brisbane")]Australia_Brisbane = 36,
            [Description("Australia/Adelaide")]Australia_Adelaide = 37,
            [Description("Australia/Hobart")]Australia_Hobart = 38,
            [Description("Australia/Melbourne")]Australia_Melbourne = 39,
            [Description("Australia/Perth")]Australia_Perth = 40,
            [Description("Australia/Broken_Hill")] Australia_Broken_Hill = 41,
            [Description("America/Noronha")]America_Noronha = 42,
            [Description("America/Sao_Paulo")]America_Sao_Paulo = 43,
            [Description("America/Manaus")]America_Manaus = 44,
            [Description("America/Halifax")]America_Halifax = 45,
            [Description("America/Winnipeg")]America_Winnipeg = 46,
            [Description("America/Regina")]America_Regina = 47,
            [Description("America/Edmonton")]America_Edmonton = 48,
            [Description("America/St_Johns")]America_St_Johns = 49,
            [Description("America/Vancouver")]America_Vancouver = 50,
            [Description("America/Whitehorse")]America_Whitehorse = 51,
            [Description("America/Santiago")]America_Santiago = 52,
            [Description("Pacific/Easter")]Pacific_Easter = 53,
            [Description("America/Havana")]America_Havana = 54,
            [Description("Africa/Cairo")]Africa_Cairo = 55,
            [Description("Europe/Dublin")]Europe_Dublin = 56,
            [Description("Europe/London")]Europe_London = 57,
            [Description("Europe/Chisinau")]Europe_Chisinau = 58,
            /// <summary>
            /// Etc/GMT, Etc/UCT and Etc/UTC are separate members (59, 80 and 87). Each must be
            /// matched by its own number, even where their names look interchangeable.
            /// </summary>
            [Description("Etc/GMT")]Etc_GMT = 59,
            [Description("Asia/Hong_Kong")]Asia_Hong_Kong = 60,
            [Description("Atlantic/Reykjavik")]Atlantic_Reykjavik = 61,
            [Description("Asia/Tehran")]Asia_Tehran = 62,
            [Description("America/Jamaica")]America_Jamaica = 63,
            [Description("Asia/Tokyo")]Asia_Tokyo = 64,
            [Description("Pacific/Kwajalein")]Pacific_Kwajalein = 65,
            [Description("Africa/Tripoli")]Africa_Tripoli = 66,
            [Description("America/Mazatlan")]America_Mazatlan = 67,
            [Description("America/Mexico_City")]America_Mexico_City = 68,
            [Description("Pacific/Chatham")]Pacific_Chatham = 69,
            [Description("Pacific/Honolulu")]Pacific_Honolulu = 70,
            [Description("Pacific/Pohnpei")]Pacific_Pohnpei = 71,
            [Description("Pacific/Pago_Pago")]Pacific_Pago_Pago = 72,
            [Description("Pacific/Chuuk")]Pacific_Chuuk = 73,
            [Description("Europe/Warsaw")]Europe_Warsaw = 74,
            [Description("Europe/Lisbon")]Europe_Lisbon = 75,
            [Description("Asia/Taipei")]Asia_Taipei = 76,
            [Description("Asia/Seoul")]Asia_Seoul = 77,
            [Description("Asia/Singapore")]Asia_Singapore = 78,
            [Description("Europe/Istanbul")]Europe_Istanbul = 79,
            [Description("Etc/UCT")]Etc_UCT = 80,
            [Description("America/Anchorage")]America_Anchorage = 81,
            [Description("America/Phoenix")]America_Phoenix = 82,
            [Description("America/Chicago")]America_Chicago = 83,
            [Description("America/New_York")]America_New_York = 84,
            [Description("America/Detroit")]America_Detroit = 85,
            [Description("America/Los_Angeles")]America_Los_Angeles = 86,
            [Description("Etc/UTC")]Etc_UTC = 87,
            /// <summary>
            /// Values run without gaps from 0 to 88. Any new zone has to take 89 or higher so the
            /// existing numbers stay put.
            /// </summary>
            [Description("Europe/Moscow")]Europe_Moscow = 88
        }

        /// <summary>
        /// نوع دستگاه
        /// </summary>
        public enum DeviceType : int
        {
            /// <summary>
            /// نامشخص
            /// </summary>
            None = 0
        }

        /// <summary>
        /// These are single-bit values, so a mask built from them says which display settings a
        /// call carries. For example, languageType | volume = 0x41. Without [Flags], combined
        /// values print as numbers.
        /// </summary>
        public enum DisplayItem : int
        {
            languageType = 0x00001,
            layoutRTL = 0x00002,
            menuTimeout = 0x00004,
            messageTimeout = 0x00008,
            backLightTimeout = 0x00010,
            useCustomVoice = 0x00020,
            volume = 0x00040,
            dateFormat = 0x00080,
            timeFormat = 0x00100,
            timeDisplayType = 0x00200,
            hideAuthMessage = 0x00400,
            /// <summary>
            /// showFingerImage is bit 0x800, the highest one used. A new item would take 0x1000.
            /// </summary>
            showFingerImage = 0x00800
        }

        /// <summary>
        /// نوع واقعهها
        /// </summary>
        public enum EventId :  int
        {
            /// <summary>
            /// احراز هویت موفق
            /// </summary>
            Identify_Success = 0x0001,
            /// <summary>
            /// The event codes are grouped into numeric ranges with gaps between them, such as
            /// 0x40, 0x59, 0x72, 0x7D and 0xB4. The numbers are fixed per event, so a new event
            /// needs an unused code, not the next free line.
            /// </summary>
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
            /// <summary>
            /// 0x00D is the same value as 0x000D, which is 13.
            /// </summary>
            Verify_ID_And_Pin_And_Card = 0x00D,
            Identify_Duress_Success = 0x000E,
            Verify_Duress_Success = 0x000F,

            /// <summary>
            /// The 0x10–0x14 codes match the AuthModeType cases that need a second person to
            /// authenticate.
            /// </summary>
            Traffic_With_Admin = 0x0010,
            Traffic_With_Same_Group = 0x0011,
            Traffic_With_Another_Persons = 0x0012,
            Traffic_With_Another = 0x0013,
            Traffic_With_Special_Person = 0x0014,
            Multi_Auth_Timeout = 0x0015,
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
            Master_Disconnected = 0x0029,
            Traffic_Fail_Exception = 0x002A,

            TimeZone_Failed = 0x002B,
            User_Disable = 0x002C,
            Password_Wrong = 0x002D,
            Auth_Mode_Failed = 0x002E,
            Expire_date_Wrong = 0x002F,
            Start_date_Wrong = 0x0030,
            Is_Black_List = 0x0031,
            Holiday_Restricted = 0x0032,

            /// <summary>
            /// This block holds group-setting changes. The matching user-setting changes start at
            /// 0x59.
            /// </summary>
            Group_Auth_Mode_Changed = 0x0040,
            Group_Multi_Auth_Time_Out_Changed = 0x0041,
            Group_Other_Person_Number_Changed = 0x0042,
            Group_Time_Zone_Changed = 0x0043,
            Group_Traffic_Type_Changed = 0x0044,
            Group_Auth_Mode_Changed_to_Device_Default = 0x0045,

            /// <summary>
            /// These user-level codes follow the same order as the group block at 0x40–0x45.
            /// </summary>
            User_Auth_Mode_Changed = 0x0059,
            User_Multi_Auth_Time_Out_Changed = 0x005A,
            User_Other_Person_Number_Changed = 0x005B,
            User_Time_Zone_Changed = 0x005C,
            User_Traffic_Type_Changed = 0x005D,
            User_Auth_Mode_Changed_to_Device_Default = 0x005E,

            Device_Auth_Mode_Finger_Category_Changed = 0x0072,
            Device_Auth_Mode_Card_Category_Changed = 0x0073,
            Device_Auth_Mode_ID_Category_Changed = 0x0074,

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

            TNA_Added = 0x00F0,
            TNA_Removed = 0x00F1,
            TNA_Modified = 0x00F2,

            Time_Zone_Added = 0x00FF,
            Time_Zone_Deleted = 0x0100,
            All_Time_Zone_Deleted = 0x0101,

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

            /// <summary>
            /// This code is written far outside the 0x011x–0x013x run around it, so it cannot be
            /// found by scanning that range.
            /// </summary>
            Device_Default_Time_Zone_Changed = 0x0BAC,
            Enroll_User_Default_Group_Changed = 0x0121,
            Extra_Settings_Changed = 0x0122,
            Func_Keys_Is_Active_Changed = 0x0123,
            Custom_Voice_Is_Active_Changed = 0x0124,
            IR_Sensitivity_Changed = 0x0125,
            Image_Type_Changed = 0x0126,
            KeyPad_Is_Active_Changed = 0x0127,
            Language_Changed = 0x0128,
            RTL_Changed = 0x0129,
            Local_Time_Zone_Changed  = 0x012A,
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

            Device_Reset = 0x0140,
            Device_Start = 0x0141,
            Reset_To_Factory_Default = 0x0142,
            Watch_Dog_Started = 0x0143,
            Device_Locked = 0x0144,
            Device_Unlocked = 0x0145,
            Device_Upgraded = 0x0146,
            Device_Upgrade_Failed = 0x0147,

            Delete_All_Logs = 0x0148,
            Delete_All_Log_Details = 0x0149,
            Delete_All_Image_Logs = 0x014A,

            Date_Format_Changed = 0x014B,
            Time_Format_Changed = 0x014C,
            Time_Display_Changed = 0x014D,
            Hide_Auth_Message_Changed = 0x014E,
            Show_Finger_Image_Changed = 0x014F,
            Display_Item_Changed = 0x0150,
            Photo_Type_Changed = 0x0151,

            DHCP_Changed = 0x0154,
            Baud_Rate_Changed = 0x0155,
            DNS1_Changed = 0x0156,
            DNS2_Changed = 0x0157,
            Gate_Way_Changed = 0x0158,
            IP_Changed = 0x0159,
            Is_Server_Active_Changed = 0x015A,
            Net_Type_Changed = 0x015B,
            Receive_Packet_Time_Out_Changed = 0x015C,
            Send_Packet_Time_Out_Changed = 0x015D,
            Port_Changed = 0x015E,
            Serial_Port_Status_Changed = 0x015F,
            Server_Command_Port_Changed = 0x0160,
            Server_IP_Changed = 0x0161,
            Server_Log_Port_Changed = 0x0162,
            Subnet_Mask_Changed = 0x0163,
            USB_Device_Is_Active_Changed = 0x0164,
            USB_Host_Is_Active_Changed = 0x0165,
            Wiegand1_Is_Active_Changed = 0x0166,
            Wiegand2_Is_Active_Changed = 0x0167,

            Socket_Connected = 0x0168,
            Socket_Disconnected = 0x0169,
            Connect_To_Server_Success = 0x016A,
            DHCP_Get_IP_Failed = 0x016B,
            RJ45_Link_Connected = 0x016C,
            RJ45_Link_Disconnected = 0x016D,
            Connection_To_Master_Device_Success = 0x016E,
            Connect_To_Master_Device_Failed = 0x016F,
            Wfi_Setting_Changed = 0x0170,

            Request_To_Exit = 0x017C,
            Door_Opend = 0x017D,
            Door_Closed = 0x017E,
            Relay_On = 0x017F,
            Relay_Off = 0x0180,
            Identify_mode_Not_Activated = 0x0181,
            Verify_Mode_Not_Activated = 0x0182,
            Max_Count_Limit_Exceeded = 0x0183,
            Traffic_Is_Repetitive = 0x0184,
            Access_Denied = 0x0185,
            Expired_User_Detected = 0x0186,
            Forced_Open_Active = 0x0187,
            Door_Held_Open = 0x0188,
            Door_Held_Close = 0x0189,
            Anti_pass_Back_Failed = 0x018A,
            Black_List_User_Detected = 0x018B,
            User_Expired = 0x018C,
            Access_Not_Granted_Yet = 0x018D,
            Admin_User_Detected = 0x018E,
            Call_Button_Pressed = 0x018F,

            Relay_Config_Changed = 0x01A1,
            GPIO_Config_Changed = 0x01A2,
            SecureIO_Config_Changed = 0x01A3,
            TamperSwitch_Config_Changed = 0x01A4,
            Relay_Activity_Changed = 0x01A5,
            GPIO_Activity_Changed = 0x01A6,
            SecureIO_Activity_Changed = 0x01A7,
            TamperSwitch_Activity_Changed = 0x01A8,
            Signal_Added = 0x01A9,
            Signal_Name_Changed = 0x01AA,
            Signal_On_Duration_Changed = 0x01AB,
            Signal_Off_Duration_Changed = 0x01AC,
            Signal_Start_Delay_Changed = 0x01AD,
            Alarm_Activated = 0x01AE, 
            Alarm_DiActivated = 0x01AF,

            /// <summary>
            /// The four inputs and outputs take consecutive codes. Input n is 0x01AF + (n − 1), and
            /// output n is 0x01B3 + (n − 1).
            /// </summary>
            Detect_Input1 = 0x01AF,
            Detect_Input2 = 0x01B0,
            Detect_Input3 = 0x01B1,
            Detect_Input4 = 0x01B2,
            Out_Put1_Activated = 0x01B3,
            Out_Put2_Activated = 0x01B4,
            Out_Put3_Activated = 0x01B5,
            Out_Put4_Activated = 0x01B6,
            Tamper_Switch_On = 0x01B7,
            Tamper_Switch_Off = 0x01B8,

            /// <summary>
            /// The secure-I/O input, relay-on and relay-off codes are listed individually, so use
            /// the named member rather than computing an offset.
            /// </summary>
            Detect_SIO_Input0 = 0x01B9,
            Detect_SIO_Input1 = 0x01BA,
            SIO_Relay0_On = 0x01BB,
            SIO_Relay0_Off = 0x01BD,
            SIO_Relay1_On = 0x01BE,
            SIO_Relay1_Off = 0x01BF,

            Other_Device_Added = 0x01CC,
            Other_Device_Removed = 0x01CD,
            Other_Device_IP_Changed = 0x01CE,
            Other_Device_Role_Type_Changed = 0x01CF,
            Is_Access_Zone_Changed = 0x01D0,
            Is_Door_Changed = 0x01D1,
            Is_Inter_Lock_Changed = 0x01D2,
            Is_Master_Changed = 0x01D3,
            Other_Device_Port_Changed = 0x01D4,
            Device_Connected_To_Master_Success = 0x01D5

        }

        /// <summary>
        /// نوع هشهای انگشت نگاری
        /// </summary>
        public enum FingerTemplateType : int { 
            /// <summary>
            /// Suprema is 0, so default(FingerTemplateType) selects it, not an "unset" value.
            /// </summary>
            Suprema = 0,  
            ISO_19794_2 = 1,  
            ANSI378 = 2
        } 

        /// <summary>
        /// جنسیت
        /// </summary>
        public enum Gender :  int
        {
            /// <summary>
            /// مرد
            /// </summary>
            male = 0, 
            /// <summary>
            /// زن
            /// </summary>
            female = 1
        }

        /// <summary>
        /// شناسه ورودی / خروجی
        /// </summary>
        public enum IOId : int
        {
            /// <summary>
            /// رله 1
            /// </summary>
            Relay1 = 0x00000001,
            /// <summary>
            /// رله 2
            /// </summary>
            Relay2 = 0x00000002,
            /// <summary>
            /// The GPIO lines continue the bit sequence after the two relays. GPIOn is 0x4 &lt;&lt;
            /// (n − 1), so GPIO6 is 0x80. Every IOId is one bit and can be combined into a mask.
            /// </summary>
            GPIO1 = 0x00000004,
            GPIO2 = 0x00000008,
            GPIO3 = 0x00000010,
            GPIO4 = 0x00000020,
            GPIO5 = 0x00000040,
            GPIO6 = 0x00000080,
            SecureIO = 0x00000100,
            TamperSwitch = 0x00000200,
            /// <summary>
            /// Reset is bit 0x400, the last one assigned.
            /// </summary>
            Reset = 0x00000400
        }

        /// <summary>
        /// نوع عملکرد
        /// </summary>
        public enum IOOperation : int
        {
            /// <summary>
            /// Normal is 0 and is the default operation for an I/O line.
            /// </summary>
            Normal = 0,
            Fire = 1,
            Door = 2,
            ExitButton = 3
        } 

        /// <summary>
        /// نوع ورودی / خروجی 
        /// </summary>
        public enum IOType : int
        {
            /// <summary>
            /// رله
            /// </summary>
            Relay, 
            /// <summary>
            /// ورودی / خروجی همه منظوره
            /// </summary>
            GPIO, 
            /// <summary>
            /// ورودی / خروجی برای دستگاههای امن
            /// </summary>
            SecureIO, 
            /// <summary>
            /// سوئیچ دستکاری
            /// </summary>
            TamperSwitch, 
            /// <summary>
            /// کلید بازنشانی
            /// </summary>
            Reset
        }


        /// <summary>
        /// Implicit numbering gives input = 0 and output = 1. Reordering the members swaps their
        /// meaning.
        /// </summary>
        public enum IoDirection : int
        {
            /// <summary>
            /// input is 0, so default(IoDirection) is input.
            /// </summary>
            input,
            output
        }


        /// <summary>
        /// None is 0, so an unset language reads as None and not as Farsi.
        /// </summary>
        public enum LanguageType :  int
        {
            None = 0,
            Farsi = 1,
            English = 2,
            Custom = 3
        }

        /// <summary>
        /// WithImage is 0, so default(LogImageSetting) reports all logs with images.
        /// </summary>
        public enum LogImageSetting :  int
        {
            /// <summary>
            /// همه لاگها را به همراه تصویر
            /// </summary>
            WithImage = 0, 
            /// <summary>
            /// همه لاگها را گزارش بده بدون تصویر
            /// </summary>
            WithoutImage = 1,
            /// <summary>
            /// Only logs that carry an image are returned. This is the counterpart of
            /// OnlyLogHasNotImage.
            /// </summary>
            OnlyLogHasImage = 2,
            /// <summary>
            /// همه لاگها را گزارش بده که لاگ تصویر ندارند
            /// </summary>
            OnlyLogHasNotImage = 3
        }

        /// <summary>
        /// مدت زمان خروج خودکار از منو
        /// </summary>
        public enum MenuTimeout :  int
        {
            /// <summary>
            /// غیرفعال
            /// </summary>
            MT_None = -1, 
            /// <summary>
            /// 10 ثانیه
            /// </summary>
            MT_10s = 10, 
            /// <summary>
            /// 20 ثانیه
            /// </summary>
            MT_20s = 20, 
            /// <summary>
            /// 30 ثانیه
            /// </summary>
            MT_30s = 30, 
            /// <summary>
            /// 1 دقیقه
            /// </summary>
            MT_1m = 60, 
            /// <summary>
            /// 2 دقیقه
            /// </summary>
            MT_2m = 120, 
            /// <summary>
            /// 10 دقیقه
            /// </summary>
            MT_10m = 600,
            /// <summary>
            /// 30 دقیقه
            /// </summary>
            MT_30m = 1800
        }

        /// <summary>
        /// Every key takes its value implicitly from its position, starting at 0. Inserting,
        /// removing or reordering a key renumbers every key after it, so new keys belong at the
        /// end.
        /// </summary>
        public enum MessageKey : int
        {
            /// <summary>
            /// enter is 0, so default(MessageKey) is enter.
            /// </summary>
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
            disbled_user_group, 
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
            HW_Version, 
            FW_Version, 
            Kernel_Version, 
            hint_time_zone_search, 
            searchview_description_clear, 
            no_results_found, 
            /// <summary>
            /// This is the last key. Append new keys after it.
            /// </summary>
            palestine_display_name
        }

        /// <summary>
        /// The values are seconds. There is no disable member, and 6, 8 and 9 are not valid, so any
        /// integer outside the listed set is invalid. default(MessageTimeout) is 0, which matches
        /// no member.
        /// </summary>
        public enum MessageTimeout :  int
        {
            /// <summary>
            /// یک ثانیه
            /// </summary>
            MsgT_1s = 1, 
            /// <summary>
            /// 2 ثانیه
            /// </summary>
            MsgT_2s = 2, 
            /// <summary>
            /// سه ثانیه
            /// </summary>
            MsgT_3s = 3, 
            /// <summary>
            /// چهار ثانیه
            /// </summary>
            MsgT_4s = 4, 
            /// <summary>
            /// پنج ثانیه
            /// </summary>
            MsgT_5s = 5, 
            /// <summary>
            /// هفت ثانیه
            /// </summary>
            MsgT_7s = 7, 
            /// <summary>
            /// ده ثانیه
            /// </summary>
            MsgT_10s = 10
        }

        /// <summary>
        /// نوع شبکه دستگاه
        /// </summary>
        public enum NetType :  int
        {
            /// <summary>
            /// Disable is 0, so an unset network type means no network.
            /// </summary>
            Disable = 0, 
            /// <summary>
            /// اترنت فعال است
            /// </summary>
            Ethernet = 1, 
            /// <summary>
            /// وای فی فعال است
            /// </summary>
            Wifi = 2
        }

        /// <summary>
        /// This matches DeviceActivityFlag bit for bit, from FingerSensor = 0x1 to Wiegand2 =
        /// 0x400. A mask can be cast between the two. The touch bit is called Touch here and
        /// TouchPad there.
        /// </summary>
        public enum PrepheralFlag : int
        {
            /// <summary>
            /// حسگر انگشت‌نگاری فعال است
            /// </summary>
            FingerSensor = 0x00000001, 
            /// <summary>
            /// خواننده کارت فعال است
            /// </summary>
            CardReader = 0x00000002, 
            /// <summary>
            /// شماره گیر فعال است
            /// </summary>
            Touch = 0x00000004, 
            /// <summary>
            /// ورود از طریق درگاه USB فعال است
            /// </summary>
            USBDevice = 0x00000008, 
            /// <summary>
            /// خروج از طریق درگاه USB فعال است
            /// </summary> 
            USBHost = 0x00000010, 
            /// <summary>
            /// صدای سفارشی فعال است
            /// </summary>
            CustomVoice = 0x00000020, 
            /// <summary>
            /// کد از پیش تعیین شده
            /// </summary>
            PreCard = 0x00000040, 
            /// <summary>
            /// کلید از پیش تعریف شده
            /// </summary>
            FunctionKey = 0x00000080, 
            /// <summary>
            /// سریال پورت فعال است
            /// </summary>
            Serial = 0x00000100, 
            /// <summary>
            /// wiegand ورودی فعال است
            /// </summary>
            Wiegand1 = 0x00000200, 
            /// <summary>
            /// wiegand خروجی فعال است
            /// </summary>
            Wiegand2 = 0x00000400
        }

        /// <summary>
        /// کدهای پاسخ
        /// </summary>
        /// <remarks>
        /// فرمان متناظر با پاسخ های ذیل در دستگاه‌های مختلف متفاوت می باشد 
        /// </remarks>
        public enum ResultCode :  int
        {
            /// <summary>
            /// نامشخص
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// موفقیت آمیز
            /// </summary>
            Success = 1,
            /// <summary>
            /// ناموفق
            /// </summary>
            Fail = 2,
            /// <summary>
            /// تکراری
            /// </summary>
            Duplicate = 3,
            /// <summary>
            /// انگشت اجبار
            /// </summary>
            Duress = 4,
            /// <summary>
            /// غیر فعال
            /// </summary>
            Disable = 5,
            /// <summary>
            /// استثنا
            /// </summary>
            Exception = 6,
            /// <summary>
            /// These codes continue the sequence above without gaps, through SignalIsNull = 28.
            /// </summary>
            SaveEventFail = 7,
            CardDuplicate = 8,
            CardSaveFail = 9,
            FingerDuplicate = 10,
            /// <summary>
            /// خواندن انگشت ناموفق
            /// </summary>
            FingerReadFail = 11,
            FingerSaveFail = 12,
            UserNotExist = 13,
            DeleteTemplateFail = 14,
            DeleteCardFail = 15,
            CardEditFail = 16,
            UserImageFail = 17,
            ExpireCommand = 18,
            TimeZoneNotExist = 19,
            ResourceSizeError = 20,
            Timeout = 21,
            FingerSensorErr = 22,
            DeviceMenuBusy = 23,
            DeviceBusy = 24,
            ItemNotExist = 25,
            FinishRecord = 26,
            LayoutDirectionConflict = 27,
            SignalIsNull = 28,
            /// <summary>
            /// Set to 100, apart from the 0–28 block, so new result codes can take 29 and up
            /// without colliding with it. Unknown = 0 stays the default for a result that was never
            /// set.
            /// </summary>
            DeviceNotConnected = 100
        }

        /// <summary>
        /// Start = 0 is the default.
        /// </summary>
        public enum SoundEvent : int
        {
            Start = 0,
            FingerDetect = 1,
            AuthSuccess = 2
        }

        /// <summary>
        /// The values run from 0 to 9 without gaps, so they can index a 10-entry table of sounds.
        /// AuthSuccess is 0 here but 2 in SoundEvent, so the two types cannot be cast to each
        /// other.
        /// </summary>
        public enum SoundEventID :  int
        {
            AuthSuccess = 0,
            AuthFailed = 1,
            AuthDuplicated = 2,
            AccessDenied = 3,
            EntranceLimit = 4,
            AnyiPassBackFail = 5,
            HeldOpenDoor = 6,
            ForcedOpenDoor = 7,
            EnrollSuccess = 8,
            EnrollFail = 9

        }

        /// <summary>
        /// دسته بندی برچسب
        /// </summary>
        public enum TNACategory : int
        {
            /// <summary>
            /// With implicit numbering, Finger = 0, Card = 1 and ID = 2. These line up with the
            /// Device_Auth_Mode_*_Category_Changed events, which go Finger, Card, ID.
            /// </summary>
            Finger, 
            Card, 
            ID
        }

        /// <summary>
        /// نوع عملکرد
        /// </summary>
        public enum TNAtype :  int
        {
            /// <summary>
            /// بدون دکمه
            /// </summary>
            None, 
            /// <summary>
            /// کلید
            /// </summary>
            Key, 
            /// <summary>
            /// کارت
            /// </summary>
            Card, 
            /// <summary>
            /// کارت ثابت
            /// </summary>
            FixedCard
        }

        /// <summary>
        /// نوع آنالوگ یا دیجیتال ساعت
        /// </summary>
        public enum TimeDispalyType :  int
        {
            /// <summary>
            /// بدون نمایش
            /// </summary>
            None = 0, 
            /// <summary>
            /// ساعت دیجیتال
            /// </summary>
            Digital = 1, 
            /// <summary>
            /// ساعت آنالوگ
            /// </summary>
            Analog = 2
        }

        /// <summary>
        /// نوع فرمت ساعت
        /// </summary>
        public enum TimeFormatType :  int
        {
            /// <summary>
            /// h12 is 0, so the 12-hour format is the default.
            /// </summary>
            h12 = 0,
            h24 = 1
        }

        /// <summary>
        /// نوع ترافیک
        /// </summary>
        public enum TrafficType :  int
        {
            /// <summary>
            /// Disable is 0, so default(TrafficType) allows no traffic mode. The other values run
            /// 1–15 without gaps, in the same order as the summaries below.
            /// </summary>
            Disable = 0, 
            /// <summary>
            /// انگشت
            /// </summary>
            Finger = 1, 
            /// <summary>
            /// انگشت و کد پاسخ
            /// </summary>
            FingerAndPin = 2, 
            /// <summary>
            /// کارت
            /// </summary>
            Card = 3, 
            /// <summary>
            /// کارت و انگشت
            /// </summary>
            CardAndFinger = 4,
            /// <summary>
            /// کارت و کد پاسخ
            /// </summary>
            CardAndPin = 5,  
            /// <summary>
            /// کارت و انگشت و کد پاسخ
            /// </summary>
            CardAndFingerAndPin = 6, 
            /// <summary>
            /// کارت و انگشت یا کد پاسخ
            /// </summary>
            CardAndFingerOrPin = 7, 
            /// <summary>
            /// شماره پرسنلی و انگشت
            /// </summary>
            IdAndFinger = 8, 
            /// <summary>
            /// شماره پرسنلی و کد پاسخ
            /// </summary>
            IdAndPin = 9, 
            /// <summary>
            /// شماره پرسنلی و کد پاسخ و انگشت
            /// </summary>
            IdAndpinAndFinger = 10,
            /// <summary>
            /// شماره پرسنلی و کد پاسخ یا انگشت
            /// </summary>
            IdAndPinOrFinger = 11, 
            /// <summary>
            /// شماره پرسنلی و کارت
            /// </summary>
            IdAndCard = 12, 
            /// <summary>
            /// شماره پرسنلی و کارت و کد پاسخ
            /// </summary>
            IdAndpinAndCard = 13, 
            /// <summary>
            /// شماره پرسنلی و کد پاسخ یا کارت
            /// </summary>
            IdAndPinOrCard = 14, 
            /// <summary>
            /// شماره پرسنلی و کارت یا انگشت
            /// </summary>
            IdAndCardOrFinger = 15
        }

        /// <summary>
        /// نوع مشخصات فردی
        /// </summary>
        public enum UserItem :  int
        {
            /// <summary>
            /// همه
            /// </summary>
            All = 0x00000001,
            /// <summary>
            /// شماره پرسنلی
            /// </summary>
            UserNumber = 0x00000002,
            /// <summary>
            /// نام
            /// </summary>
            Name = 0x00000004,
            /// <summary>
            /// نام خانوادگی
            /// </summary>
            Family = 0x00000008,
            /// <summary>
            /// گذرواژه
            /// </summary>
            Password = 0x00000010,
            /// <summary>
            /// جنسیت
            /// </summary>
            Gender = 0x00000020,
            /// <summary>
            /// تاریخ آغاز
            /// </summary>
            StartDate = 0x00000040,
            /// <summary>
            /// تاریخ پایان
            /// </summary>
            ExpireDate = 0x00000080,
            /// <summary>
            /// فعال بودن
            /// </summary>
            IsActive = 0x00000100,
            /// <summary>
            /// انگشت نگاری اجبار
            /// </summary>
            FingerDuress = 0x00000200,
            /// <summary>
            /// لیست سیاه
            /// </summary>
            IsBlackList = 0x00000400,
            /// <summary>
            /// اجبار به مد احراز هویت متفاوت
            /// </summary>
            ForcePrivateAuthMode = 0x00000800,
            /// <summary>
            /// شناسه بخش
            /// </summary>
            DepartmentID = 0x00001000,
            /// <summary>
            /// سطح دسترسی
            /// </summary>
            AdminLevel = 0x00002000,
            /// <summary>
            /// شناسه گروه
            /// </summary>
            GroupID = 0x00004000,
            /// <summary>
            /// انگشت نگاری ها
            /// </summary>
            Fingers = 0x00008000,
            /// <summary>
            /// کارت ها
            /// </summary>
            Cards = 0x00010000,
            /// <summary>
            /// تصویر
            /// </summary>
            Image = 0x00020000
        }
	}
}
