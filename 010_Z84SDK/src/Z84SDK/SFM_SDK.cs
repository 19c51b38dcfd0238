/*
 * Declares P/Invoke bindings to the native SFM_SDK.dll, along with the enums and struct its calls
 * pass or return. The static externs cover socket setup and teardown, deleting users, counting
 * templates, reading system parameters, listing user info, and scanning, reading and enrolling
 * templates. Each extern returns a plain int, which can be cast to UF_RET_CODE because that enum
 * is int-based. The class holds no fields, so no managed state is shared between calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Z84SDK
{
	/// <summary>
	/// Only a container for nested types and static externs, so it is never instantiated for any
	/// purpose shown here.
	/// </summary>
	public class SFM_SDK
	{		
		// return codes	
		public enum UF_RET_CODE : int
		{
			/// <summary>
			/// Zero is the only success value. Errors are negative and grouped by hundreds:
			/// communication from -1 to -8, module from -101 to -119, application from -200 to
			/// -203, and socket from -301 to -307.
			/// </summary>
			UF_RET_SUCCESS = 0,

			/* error codes for communication */
			UF_ERR_CANNOT_OPEN_SERIAL		= (-1),
			UF_ERR_CANNOT_SETUP_SERIAL		= (-2),
			UF_ERR_CANNOT_WRITE_SERIAL		= (-3),
			UF_ERR_WRITE_SERIAL_TIMEOUT		= (-4),
			UF_ERR_CANNOT_READ_SERIAL		= (-5),
			UF_ERR_READ_SERIAL_TIMEOUT		= (-6),
			UF_ERR_CHECKSUM_ERROR			= (-7),
			UF_ERR_CANNOT_SET_TIMEOUT		= (-8),
	
			/* error codes from sdk */
			UF_ERR_SCAN_FAIL				= (-101),
			UF_ERR_NOT_FOUND				= (-102),
			UF_ERR_NOT_MATCH				= (-103),
			UF_ERR_TRY_AGAIN				= (-104),
			UF_ERR_TIME_OUT					= (-105),
			UF_ERR_MEM_FULL					= (-106),
			UF_ERR_EXIST_ID					= (-107),
			UF_ERR_FINGER_LIMIT				= (-108),
			UF_ERR_UNSUPPORTED				= (-109),
			UF_ERR_INVALID_ID				= (-110),
			UF_ERR_TIMEOUT_MATCH			= (-111),
			UF_ERR_BUSY						= (-112),
			UF_ERR_CANCELED					= (-113),
			UF_ERR_DATA_ERROR				= (-114),
			UF_ERR_EXIST_FINGER				= (-115),
			UF_ERR_DURESS_FINGER			= (-116),
			UF_ERR_CARD_ERROR				= (-117),
			UF_ERR_LOCKED					= (-118),
			UF_ERR_ACCESS_NOT_GRANTED		= (-119),


			/* error codes for application */
			UF_ERR_OUT_OF_MEMORY			= (-200),
			UF_ERR_INVALID_PARAMETER		= (-201),
			UF_ERR_FILE_IO					= (-202),
			UF_ERR_INVALID_FILE				= (-203),

			
			/* error codes for socket communication */
			UF_ERR_CANNOT_START_SOCKET		= (-301),
			UF_ERR_CANNOT_OPEN_SOCKET		= (-302),
			UF_ERR_CANNOT_CONNECT_SOCKET	= (-303),
			UF_ERR_CANNOT_READ_SOCKET		= (-304),
			UF_ERR_READ_SOCKET_TIMEOUT		= (-305),
			UF_ERR_CANNOT_WRITE_SOCKET		= (-306),
			UF_ERR_WRITE_SOCKET_TIMEOUT		= (-307),


			/// <summary>
			/// Lies outside every group, so a range check on the hundreds never places it in a
			/// group.
			/// </summary>
			UF_ERR_UNKNOWN					= (-9999)
		};

		// option for enroll
		public enum UF_ENROLL_OPTION : int
		{
			UF_ENROLL_NONE				= 0,
			/// <summary>
			/// Several values here repeat values in UF_SYS_PARAM, for example 0x71 and 0x84. They
			/// do not clash, because each enum is a separate type and is marshalled by its own int
			/// value.
			/// </summary>
			UF_ENROLL_ADD_NEW			= 0x71,		// 'q'
			UF_ENROLL_AUTO_ID			= 0x79,		// 'y'
			UF_ENROLL_CONTINUE			= 0x74,		// 't'
			UF_ENROLL_CHECK_ID			= 0x70,		// 'p'
			UF_ENROLL_CHECK_FINGER		= 0x84,
			UF_ENROLL_CHECK_FINGER_AUTO_ID  = 0x85,
			UF_ENROLL_DURESS			= 0x92
		};

		// system parameter IDs
		public enum UF_SYS_PARAM : int
		{
			/// <summary>
			/// Passed as the first argument of UF_GetSysParameter and marshalled as a 4-byte int,
			/// since the enum's underlying type is int.
			/// </summary>
			UF_SYS_TIMEOUT				= 0x62,		// 'b'
			UF_SYS_TEMPLATE_SIZE		= 0x64,		// 'd'
			UF_SYS_ENROLL_MODE			= 0x65,		// 'e'
			UF_SYS_SECURITY_LEVEL		= 0x66,		// 'f'
			UF_SYS_ENCRYPTION_MODE		= 0x67,		// 'g'
			UF_SYS_SENSOR_TYPE			= 0x68,		// 'h'
			UF_SYS_ROTATION				= 0x78,		// 'x'
			UF_SYS_IMAGE_FORMAT			= 0x6C,		// 'l'
			UF_SYS_MODULE_ID			= 0x6D,		// 'm'
			UF_SYS_FIRMWARE_VERSION		= 0x6E,		// 'n'
			UF_SYS_SERIAL_NUMBER		= 0x6F,		// 'o'
			UF_SYS_BAUDRATE				= 0x71,		// 'q'
			UF_SYS_AUX_BAUDRATE			= 0x72,		// 'r'	
			UF_SYS_ENROLLED_FINGER		= 0x73,		// 's'
			UF_SYS_AVAILABLE_FINGER 	= 0x74,		// 't'
			UF_SYS_SEND_SCAN_SUCCESS	= 0x75,		// 'u'
			UF_SYS_ASCII_PACKET			= 0x76,		// 'v'
			UF_SYS_ROTATE_IMAGE			= 0x77,		// 'w'
			UF_SYS_SENSITIVITY			= 0x80,
			UF_SYS_IMAGE_QUALITY		= 0x81,
			UF_SYS_AUTO_RESPONSE		= 0x82,
			UF_SYS_NETWORK_MODE			= 0x83,
			UF_SYS_FREE_SCAN			= 0x84,
			UF_SYS_PROVISIONAL_ENROLL	= 0x85,
			UF_SYS_PASS_WHEN_EMPTY		= 0x86,
			UF_SYS_RESPONSE_DELAY		= 0x87,
			UF_SYS_MATCHING_TIMEOUT		= 0x88,
			UF_SYS_BUILD_NO				= 0x89,
			UF_SYS_ENROLL_DISPLACEMENT	= 0x8A,
			UF_SYS_LIGHTING_CONDITION	= 0x90,
			UF_SYS_FREESCAN_DELAY		= 0x91,
			UF_SYS_CARD_ENROLL_MODE		= 0x92,
			UF_SYS_FAST_MODE			= 0x93,
			UF_SYS_WATCHDOG				= 0x94,
			UF_SYS_RESERVED				= 0xFF
		};

		// user information
		public struct UFUserInfo {
			/// <summary>
			/// A C# struct has sequential layout by default, so the native side sees a 4-byte
			/// userID, two 1-byte fields and 2 inline reserved bytes. That is 4+1+1+2, so
			/// Marshal.SizeOf gives 8 bytes.
			/// </summary>
			public uint			userID;				// ID of a user
			public byte 		numOfTemplate;		// number of templates a user enrolled
			public byte 		adminLevel;			// administrator level	
			/// <summary>
			/// ByValArray copies exactly SizeConst bytes inline in the struct rather than
			/// marshalling a pointer to an array.
			/// </summary>
			[ MarshalAs( UnmanagedType.ByValArray, SizeConst = 2 ) ]
			public byte[]		reserved;			// reserved area
		};
		

		[DllImport("SFM_SDK.dll", EntryPoint = "UF_Delete", CharSet = CharSet.Ansi)]
				public static extern int UF_Delete( uint UserID );

		/// <summary>
		/// CharSet.Ansi matters only here, where IP is marshalled as a null-terminated ANSI string.
		/// </summary>
		[DllImport("SFM_SDK.dll", EntryPoint = "UF_InitSocket", CharSet = CharSet.Ansi)]
				 public static extern int UF_InitSocket( string IP, int Port, int asciiMode );

		[DllImport("SFM_SDK.dll", EntryPoint = "UF_CloseSocket", CharSet = CharSet.Ansi)]
				 public static extern int UF_CloseSocket();

		[DllImport("SFM_SDK.dll", EntryPoint = "UF_DeleteAll", CharSet = CharSet.Ansi)]
				 public static extern int UF_DeleteAll();

		/// <summary>
		/// Passing by ref hands the native code a pointer to the uint, so the count it writes is
		/// visible to the caller after the call.
		/// </summary>
		[DllImport("SFM_SDK.dll", EntryPoint = "UF_GetNumOfTemplate", CharSet = CharSet.Ansi)]
		public static extern int UF_GetNumOfTemplate(ref uint numOfTemplate) ;

			[DllImport("SFM_SDK.dll", EntryPoint = "UF_GetMaxNumOfTemplate", CharSet = CharSet.Ansi)]
	public static extern int UF_GetMaxNumOfTemplate(ref uint maxNumOfTemplate) ;

			[DllImport("SFM_SDK.dll", EntryPoint = "UF_GetSysParameter", CharSet = CharSet.Ansi)]
	public static extern int UF_GetSysParameter(UF_SYS_PARAM parameter, ref uint value) ;

			/// <summary>
			/// The IntPtr is passed as a raw pointer with no marshalling. The caller must supply
			/// unmanaged memory, for example n times 8 bytes for n UFUserInfo entries, and read
			/// each entry back with Marshal.PtrToStructure.
			/// </summary>
			[DllImport("SFM_SDK.dll", EntryPoint = "UF_GetAllUserInfo", CharSet = CharSet.Ansi)]
			public static extern int UF_GetAllUserInfo(IntPtr UFUserInfo, ref uint numOfUser, ref uint numOfTemplate);

			/// <summary>
			/// A byte array is blittable, so it is pinned and passed as a pointer, and native
			/// writes land in it. Its length is not passed, so the array must already be large
			/// enough.
			/// </summary>
			[DllImport("SFM_SDK.dll", EntryPoint = "UF_ScanTemplate", CharSet = CharSet.Ansi)]
	public static extern int UF_ScanTemplate (Byte[] templateData, ref uint templateSize, ref uint imageQuality);

		[DllImport("SFM_SDK.dll", EntryPoint = "UF_ReadTemplate", CharSet = CharSet.Ansi)]
            public static extern int UF_ReadTemplate (uint UserID, ref uint NumOftemplate, Byte[] templateData);

		/// <summary>
		/// Although named NumOftemplate, the second argument is typed UF_ENROLL_OPTION and is sent
		/// as that option's int value.
		/// </summary>
		[DllImport("SFM_SDK.dll", EntryPoint = "UF_EnrollTemplate", CharSet = CharSet.Ansi)]
            public static extern int UF_EnrollTemplate ( uint UserID, UF_ENROLL_OPTION NumOftemplate, Byte[] templateData);

		/// <summary>
		/// Both arrays are passed as bare pointers without lengths, so the counts given in the
		/// other arguments must match their sizes.
		/// </summary>
		[DllImport("SFM_SDK.dll", EntryPoint = "UF_EnrollMultipleTemplates", CharSet = CharSet.Ansi)]
			public static extern int UF_EnrollMultipleTemplates ( uint UserID, UF_ENROLL_OPTION NumOftemplate, int NumOfTemplate, uint templateSize, Byte[] templateData, uint[] enrollID);
	}

}
