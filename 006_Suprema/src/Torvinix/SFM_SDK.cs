/*
 * Declares the managed side of calls into the native SFM_SDK.dll: opening a serial port and
 * choosing a protocol, identifying, enrolling, reading and converting images, and reading log
 * records. It also defines a log record layout for marshalling and delegate types that native code
 * calls back through. All imports are private, so only code inside this class can call them.
 */
using System;
using System.Runtime.InteropServices;

namespace Torvinix
{
	public class SFM_SDK
	{
		/********************* Inner Structures *********************/

		public struct UFLogRecord
		{
			/// <summary>
			/// With sequential layout, the two event bytes and two 3-byte arrays fill exactly 8
			/// bytes, so userID sits at offset 8 and reserved at 12, for 16 bytes per record.
			/// </summary>
			public byte eventID;
			public byte source;

			/// <summary>
			/// Marshalled inline as exactly three bytes, so the managed array must have length 3.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			public byte[] date;			// YYMMDD

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			public byte[] time;			// HHMMSS

			public UInt32 userID;
			public UInt32 reserved;
		}

		/********************* IMPORT Methods *********************/
		[DllImport("SFM_SDK.dll", CharSet = CharSet.Ansi)]
		private static extern int UF_InitCommPort(string commPort, int baudrate, int asciiMode);

		[DllImport("SFM_SDK.dll", CharSet = CharSet.Auto)]
		private static extern void UF_SetProtocol(int protocol, UInt32 moduleID);

		[DllImport("SFM_SDK.dll", CharSet = CharSet.Auto)]
		private static extern int UF_Identify(ref Int32 userID, ref byte subID);

		[DllImport("SFM_SDK.dll", CharSet = CharSet.Auto)]
		private static extern int UF_ReadImage(IntPtr image);

		[DllImport("SFM_SDK.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr UF_ConvertToBitmap(IntPtr image);

		/// <summary>
		/// Native code keeps this delegate, so the caller must hold a managed reference to it or
		/// the garbage collector may reclaim it.
		/// </summary>
		[DllImport("SFM_SDK.dll", CharSet = CharSet.Auto)]
		private static extern void UF_SetIdentifyCallback(IdentifyCallback callback);

		[DllImport("SFM_SDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Winapi)]
		private static extern void UF_SetEnrollCallback(EnrollCallback callback);

		[DllImport("SFM_SDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Winapi)]
		private static extern void UF_SetReceiveDataPacketCallback(DataCallback callback);
		
		[DllImport("SFM_SDK.dll", CharSet = CharSet.Auto)]
		private static extern void UF_SetReceiveRawDataCallback(RawDataCallback callback);


		[DllImport("SFM_SDK.dll", CharSet = CharSet.Auto)]
		private static extern int UF_Enroll(UInt32 userID, int option, ref UInt32 enrollID, ref byte imageQuality);

		/// <summary>
		/// At 16 bytes per record, a buffer for 10 records needs 160 bytes.
		/// </summary>
		[DllImport("SFM_SDK.dll", CharSet = CharSet.Auto)]
		private static extern int UF_ReadLog(int startIndex, int count, IntPtr logRecords, ref int readCount);



		/********************* Callback stuffs *********************/
		public delegate void IdentifyCallback(byte errorCode);
		public delegate void EnrollCallback(byte errorCode, int enrollMode, int numOfSuccess);
		public delegate void DataCallback(int packetIndex, int numOfPacket);
		public delegate void RawDataCallback(int transferred, int totalSize);
	}
}
