/*
 * Drives a sensor over TCP with two frame shapes. Query methods send a 15-byte frame of type 0x41
 * that differs only in its ID, reserved byte and checksum, and read one value from a single reply
 * whose status sits at offset 12. Command methods send 13-byte frames of type 0x40, or 398-byte
 * frames carrying template data, and find the status at offset 10. Each network method opens its
 * own TcpClient, writes, reads, closes, and turns any caught exception into an event-log entry and
 * a false return. User IDs go out as their decimal text read as hex, and come back as hex digits
 * read as decimal, so the two conversions undo each other. The remaining two methods pass a handle
 * and device ID to Z84 calls and treat a zero return as success.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Common;

namespace SFM3520Rapper
{
    /// <summary>
    /// Has no fields, so calls share no state and may run in any order; every TCP method connects,
    /// talks and disconnects inside one call.
    /// </summary>
    public class SFM
    {
        /// <summary>
        /// Reports failure in two ways: the bool return, and ResultCode set to 1 when the open call
        /// fails or anything throws, or to 3 when the short-mode call fails. On success ResultCode
        /// is left as the caller passed it, and H holds whatever the open call wrote through its
        /// ref parameter.
        /// </summary>
        public bool ConnectToFP7000AndShortMode(byte FP7000DeviceID, string FP7000DeviceIP, byte Protocol, Int32 FP700Port, ref Int32 H,ref ushort ResultCode)
        {
            int ErrorCode = -1;
            try
            {
                // Protocol 0 passes false as the last argument; every other value, not only 1,
                // passes true.
                if (Protocol == 0)
                    ErrorCode = Z84.FP_OpenEhternet(FP7000DeviceIP, FP700Port, ref H, 10, false);
                else
                    ErrorCode = Z84.FP_OpenEhternet(FP7000DeviceIP, FP700Port, ref H, 10, true);
                // Any nonzero return counts as failure, and the method stops before the short-mode
                // call, so that call only ever sees a handle from a successful open.
                if (ErrorCode != 0)
                {
                    ResultCode = 1;
                    return false;
                }

                // H is the value the open call just filled in, which is why this call must come
                // second.
                ErrorCode = Z84.FP_EnableShortMode(H, FP7000DeviceID);
                if (ErrorCode != 0)
                {
                    ResultCode = 3;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // A caught exception gives ResultCode 1, the same code as a failed open, so the
                // caller cannot tell the two apart from the code alone.
                ApplicationLog.CreateLogInEventViwer(Common.CommonEnum.ApplicationLayer.SecurityAccessUtility, "ConnectToFP7000AndShortMode", ex, "", EventLogEntryType.Error);
                ResultCode = 1;
                return false;
            }

        }
    

        /// <summary>
        /// Sends the status query with ID 0x04 and maps the number in the reply to Result: 48 gives
        /// 4 and 52 gives 5. The bool return only says whether the exchange ran without an
        /// exception.
        /// </summary>
        public bool CheckSystemStatus(string SensorIP, int SenesorPort, ref Int32 Result)
        {
            try
            {

                // Type 0x41 with a field length of 1 marks the short query frame that every
                // single-value method in this class sends.
                byte FieldType = 0x41;
                ushort FieldLen = 1;
                byte ID = 0x04;
                Int32 DestMachineID = 0;
                Int32 SrcMachineID = 0;
                byte Reserved = 0;
                // The checksum is the plain sum of the field values, with the two machine IDs
                // added as whole Int32 values and not byte by byte: 0x41 + 1 + 0x04 + 0 + 0 + 0 =
                // 70. Convert.ToByte throws OverflowException if the sum passes 255, so no modulo
                // is taken here.
                byte CheckSum = Convert.ToByte(FieldType + FieldLen + ID + DestMachineID + SrcMachineID + Reserved);
                byte ETX = 0x0A;

                // The size works out to 15 bytes: type at 0, length at 1-2, ID at 3, destination
                // at 4-7, source at 8-11, reserved at 12, checksum at 13 and the 0x0A terminator
                // at 14.
                byte[] Test = new byte[checked(1 + 2 + 1 + 4 + 4 + 1 + 1 + 1 - 1 + 1)];
                // Each one-byte field is widened to short and only the first byte of its
                // BitConverter output is copied. On a little-endian host that first byte is the
                // low byte, which holds the whole value.
                Array.Copy(BitConverter.GetBytes((short)FieldType), 0, Test, 0, 1);
                // The length goes out as two bytes in host order, which is 0x01, 0x00 on a
                // little-endian machine.
                Array.Copy(BitConverter.GetBytes(FieldLen), 0, Test, 1, 2);
                Array.Copy(BitConverter.GetBytes((short)ID), 0, Test, 3, 1);
                Array.Copy(BitConverter.GetBytes(DestMachineID), 0, Test, 4, 4);
                Array.Copy(BitConverter.GetBytes(SrcMachineID), 0, Test, 8, 4);
                Array.Copy(BitConverter.GetBytes((short)Reserved), 0, Test, 12, 1);
                Array.Copy(BitConverter.GetBytes((short)CheckSum), 0, Test, 13, 1);
                Array.Copy(BitConverter.GetBytes((short)ETX), 0, Test, 14, 1);

                // The constructor connects at once. A refused or unreachable endpoint throws, and
                // the catch below turns that into false.
                TcpClient tcpClient =new TcpClient(SensorIP, SenesorPort);
                NetworkStream stream = tcpClient.GetStream();
                stream.Write(Test, 0, Test.Length);
                // A single Read fills at most ReceiveBufferSize bytes of a buffer one byte longer,
                // so the last byte stays zero. Any bytes the sensor sends after this Read returns
                // are never seen.
                byte[] Rx = new byte[checked(tcpClient.ReceiveBufferSize + 1)];
                stream.Read(Rx, 0, tcpClient.ReceiveBufferSize);
                stream.Close();
                tcpClient.Close();
                // In replies to the 15-byte query, 97 (0x61) at offset 12 is the only value
                // accepted as success.
                if (Rx[12] == 97)
                {
                    byte[] RetParam = new byte[4];
                    // The answer is read from bytes 4-7 in host byte order.
                    Array.Copy(Rx, 4, RetParam, 0, 4);
                    // Values other than 48 and 52 leave Result as the caller passed it.
                    switch (BitConverter.ToInt32(RetParam, 0))
                    {
                        case 48:
                            {
                                Result = 4;
                                break;
                            }

                        case 52:
                            {
                                Result = 5;
                                break;
                            }
                    }
                }

                // Returns true whenever no exception occurred, including when the status byte was
                // not 97, so callers must judge the outcome from Result.
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Common.CommonEnum.ApplicationLayer.SecurityAccessUtility, "CheckSystemStatus", ex, "", EventLogEntryType.Error);
                return false;
            }

        }

        /// <summary>
        /// Reads four bytes from a query reply and returns them as text in reverse character order
        /// through FirmWare. Result is passed in but never set here.
        /// </summary>
        public bool GetFirmwareVersion(string SensorIP, int SensorPort, ref string FirmWare, ref Int32 Result)
        {
            try
            {
                byte FieldType = 0x41;
                ushort FieldLen = 1;
                byte ID = 0x03;
                Int32 DestMachineID = 0;
                Int32 SrcMachineID = 0;
                // The query methods differ only in this reserved byte, and therefore in the
                // checksum: 0x6E here, 0x6F serial number, 0x74 available count, 0x73 enrolled
                // count, 0x96 template type and 0x64 template size.
                byte Reserved = 0x6E;
                // 0x41 + 1 + 0x03 + 0 + 0 + 0x6E = 65 + 1 + 3 + 110 = 179, which still fits in a
                // byte.
                byte CheckSum = Convert.ToByte(FieldType + FieldLen + ID + DestMachineID + SrcMachineID + Reserved);
                byte ETX = 0x0A;

                byte[] Test = new byte[checked(1 + 2 + 1 + 4 + 4 + 1 + 1 + 1 - 1 + 1)];
                Array.Copy(BitConverter.GetBytes((short)FieldType), 0, Test, 0, 1);
                Array.Copy(BitConverter.GetBytes(FieldLen), 0, Test, 1, 2);
                Array.Copy(BitConverter.GetBytes((short)ID), 0, Test, 3, 1);
                Array.Copy(BitConverter.GetBytes(DestMachineID), 0, Test, 4, 4);
                Array.Copy(BitConverter.GetBytes(SrcMachineID), 0, Test, 8, 4);
                Array.Copy(BitConverter.GetBytes((short)Reserved), 0, Test, 12, 1);
                Array.Copy(BitConverter.GetBytes((short)CheckSum), 0, Test, 13, 1);
                Array.Copy(BitConverter.GetBytes((short)ETX), 0, Test, 14, 1);

                TcpClient tcpClient = new TcpClient(SensorIP, SensorPort);
                NetworkStream stream = tcpClient.GetStream();
                stream.Write(Test, 0, Test.Length);
                byte[] Rx = new byte[checked(tcpClient.ReceiveBufferSize + 1)];
                stream.Read(Rx, 0, tcpClient.ReceiveBufferSize);
                stream.Close();
                tcpClient.Close();
                // The status byte is checked before anything is parsed, and on failure the ref
                // outputs keep their incoming values.
                if (Rx[12] == 97)
                {
                    byte[] RetParam = new byte[4];
                    // The value sits in bytes 8-11, not 4-7 as in the status reply.
                    Array.Copy(Rx, 8, RetParam, 0, 4);
                    // The four bytes are decoded as UTF-8 and then reversed. For example, if bytes
                    // 8-11 hold the characters 4, 3, 2, 1, FirmWare becomes "1234". Zero bytes
                    // become null characters that stay in the string.
                    string VerBytes = Encoding.UTF8.GetString(RetParam);
                    FirmWare = Strings.StrReverse(VerBytes);
                    return true;
                }

                // Unlike CheckSystemStatus, a bad status byte gives false here.
                return false;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Common.CommonEnum.ApplicationLayer.SecurityAccessUtility, "GetFirmwareVersion", ex, "", EventLogEntryType.Error);
                return false;
            }


        }

        /// <summary>
        /// Same exchange as the firmware query, but reserved byte 0x6F. Bytes 8-11 of a successful
        /// reply are read as one Int32 into SerialNO.
        /// </summary>
        public bool ReadSerialNumber(string SensorIP, int SensorPort, ref Int32 SerialNO, ref Int32 Result)
        {
            try
            {
                byte FieldType = 0x41;
                ushort FieldLen = 1;
                byte ID = 0x03;
                Int32 DestMachineID = 0;
                Int32 SrcMachineID = 0;
                byte Reserved = 0x6F;
                // 65 + 1 + 3 + 111 = 180.
                byte CheckSum = Convert.ToByte(FieldType + FieldLen + ID + DestMachineID + SrcMachineID + Reserved);
                byte ETX = 0x0A;

                byte[] Test = new byte[checked(1 + 2 + 1 + 4 + 4 + 1 + 1 + 1 - 1 + 1)];
                Array.Copy(BitConverter.GetBytes((short)FieldType), 0, Test, 0, 1);
                Array.Copy(BitConverter.GetBytes(FieldLen), 0, Test, 1, 2);
                Array.Copy(BitConverter.GetBytes((short)ID), 0, Test, 3, 1);
                Array.Copy(BitConverter.GetBytes(DestMachineID), 0, Test, 4, 4);
                Array.Copy(BitConverter.GetBytes(SrcMachineID), 0, Test, 8, 4);
                Array.Copy(BitConverter.GetBytes((short)Reserved), 0, Test, 12, 1);
                Array.Copy(BitConverter.GetBytes((short)CheckSum), 0, Test, 13, 1);
                Array.Copy(BitConverter.GetBytes((short)ETX), 0, Test, 14, 1);

                TcpClient tcpClient = new TcpClient(SensorIP, SensorPort);
                NetworkStream stream = tcpClient.GetStream();
                stream.Write(Test, 0, Test.Length);
                byte[] Rx = new byte[checked(tcpClient.ReceiveBufferSize + 1)];
                stream.Read(Rx, 0, tcpClient.ReceiveBufferSize);
                stream.Close();
                tcpClient.Close();
                if (Rx[12] == 97)
                {
                    byte[] RetParam = new byte[4];
                    Array.Copy(Rx, 8, RetParam, 0, 4);
                    // Read in host byte order. For example, bytes 0x39, 0x30, 0x00, 0x00 give
                    // 0x3039 = 12345 on a little-endian machine.
                    SerialNO = BitConverter.ToInt32(RetParam, 0);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Common.CommonEnum.ApplicationLayer.SecurityAccessUtility, "ReadSerialNumber", ex, "", EventLogEntryType.Error);
                return false;
            }


        }

        /// <summary>
        /// Query with reserved byte 0x74. A successful reply's bytes 8-11 are returned as an Int32
        /// count.
        /// </summary>
        public bool GetAvailableFingerTemplateCount(string SensorIP, int SensorPort, ref Int32 AvailableFingerTemplate, ref Int32 Result)
        {
            try
            {
                byte FieldType = 0x41;
                ushort FieldLen = 1;
                byte ID = 0x03;
                Int32 DestMachineID = 0;
                Int32 SrcMachineID = 0;
                byte Reserved = 0x74;
                // 65 + 1 + 3 + 116 = 185.
                byte CheckSum = Convert.ToByte(FieldType + FieldLen + ID + DestMachineID + SrcMachineID + Reserved);
                byte ETX = 0x0A;

                byte[] Test = new byte[checked(1 + 2 + 1 + 4 + 4 + 1 + 1 + 1 - 1 + 1)];
                Array.Copy(BitConverter.GetBytes((short)FieldType), 0, Test, 0, 1);
                Array.Copy(BitConverter.GetBytes(FieldLen), 0, Test, 1, 2);
                Array.Copy(BitConverter.GetBytes((short)ID), 0, Test, 3, 1);
                Array.Copy(BitConverter.GetBytes(DestMachineID), 0, Test, 4, 4);
                Array.Copy(BitConverter.GetBytes(SrcMachineID), 0, Test, 8, 4);
                Array.Copy(BitConverter.GetBytes((short)Reserved), 0, Test, 12, 1);
                Array.Copy(BitConverter.GetBytes((short)CheckSum), 0, Test, 13, 1);
                Array.Copy(BitConverter.GetBytes((short)ETX), 0, Test, 14, 1);

                TcpClient tcpClient = new TcpClient(SensorIP, SensorPort);
                NetworkStream stream = tcpClient.GetStream();
                stream.Write(Test, 0, Test.Length);
                byte[] Rx = new byte[checked(tcpClient.ReceiveBufferSize + 1)];
                stream.Read(Rx, 0, tcpClient.ReceiveBufferSize);
                stream.Close();
                tcpClient.Close();
                if (Rx[12] == 97)
                {
                    byte[] RetParam = new byte[4];
                    Array.Copy(Rx, 8, RetParam, 0, 4);
                    // Written only on success; on any other path the ref argument is left
                    // untouched.
                    AvailableFingerTemplate = BitConverter.ToInt32(RetParam, 0);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Common.CommonEnum.ApplicationLayer.SecurityAccessUtility, "GetAvailableFingerTemplateCount", ex, "", EventLogEntryType.Error);
                return false;
            }


        }

        /// <summary>
        /// Query with reserved byte 0x73. Its reply is parsed exactly like the available-count
        /// query.
        /// </summary>
        public bool GetEnrolledFingerFingerTemplateCount(string SensorIP, int SensorPort, ref Int32 TemplateCount, ref Int32 Result)
        {
            try
            {
                byte FieldType = 0x41;
                ushort FieldLen = 1;
                byte ID = 0x03;
                Int32 DestMachineID = 0;
                Int32 SrcMachineID = 0;
                byte Reserved = 0x73;
                // 65 + 1 + 3 + 115 = 184.
                byte CheckSum = Convert.ToByte(FieldType + FieldLen + ID + DestMachineID + SrcMachineID + Reserved);
                byte ETX = 0x0A;

                byte[] Test = new byte[checked(1 + 2 + 1 + 4 + 4 + 1 + 1 + 1 - 1 + 1)];
                Array.Copy(BitConverter.GetBytes((short)FieldType), 0, Test, 0, 1);
                Array.Copy(BitConverter.GetBytes(FieldLen), 0, Test, 1, 2);
                Array.Copy(BitConverter.GetBytes((short)ID), 0, Test, 3, 1);
                Array.Copy(BitConverter.GetBytes(DestMachineID), 0, Test, 4, 4);
                Array.Copy(BitConverter.GetBytes(SrcMachineID), 0, Test, 8, 4);
                Array.Copy(BitConverter.GetBytes((short)Reserved), 0, Test, 12, 1);
                Array.Copy(BitConverter.GetBytes((short)CheckSum), 0, Test, 13, 1);
                Array.Copy(BitConverter.GetBytes((short)ETX), 0, Test, 14, 1);

                TcpClient tcpClient = new TcpClient(SensorIP, SensorPort);
                NetworkStream stream = tcpClient.GetStream();
                stream.Write(Test, 0, Test.Length);
                byte[] Rx = new byte[checked(tcpClient.ReceiveBufferSize + 1)];
                stream.Read(Rx, 0, tcpClient.ReceiveBufferSize);
                stream.Close();
                tcpClient.Close();
                if (Rx[12] == 97)
                {
                    byte[] RetParam = new byte[4];
                    Array.Copy(Rx, 8, RetParam, 0, 4);
                    TemplateCount = BitConverter.ToInt32(RetParam, 0);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Common.CommonEnum.ApplicationLayer.SecurityAccessUtility, "GetEnrolledFingerFingerTemplateCount", ex, "", EventLogEntryType.Error);
                return false;
            }


        }

        /// <summary>
        /// Query with reserved byte 0x96. The Int32 from bytes 8-11 is passed back unchanged,
        /// without checking it against any known set of values.
        /// </summary>
        public bool GetTemplateType(string SensorIP, int SensorPort, ref Int32 TemplateType, ref Int32 Result)
        {
            try
            {
                byte FieldType = 0x41;
                ushort FieldLen = 1;
                byte ID = 0x03;
                Int32 DestMachineID = 0;
                Int32 SrcMachineID = 0;
                byte Reserved = 0x96;
                // 65 + 1 + 3 + 150 = 219. The fixed fields add up to 69, so any reserved byte
                // above 0xBA (186) would push the sum past 255 and make Convert.ToByte throw.
                byte CheckSum = Convert.ToByte(FieldType + FieldLen + ID + DestMachineID + SrcMachineID + Reserved);
                byte ETX = 0x0A;

                byte[] Test = new byte[checked(1 + 2 + 1 + 4 + 4 + 1 + 1 + 1 - 1 + 1)];
                Array.Copy(BitConverter.GetBytes((short)FieldType), 0, Test, 0, 1);
                Array.Copy(BitConverter.GetBytes(FieldLen), 0, Test, 1, 2);
                Array.Copy(BitConverter.GetBytes((short)ID), 0, Test, 3, 1);
                Array.Copy(BitConverter.GetBytes(DestMachineID), 0, Test, 4, 4);
                Array.Copy(BitConverter.GetBytes(SrcMachineID), 0, Test, 8, 4);
                Array.Copy(BitConverter.GetBytes((short)Reserved), 0, Test, 12, 1);
                Array.Copy(BitConverter.GetBytes((short)CheckSum), 0, Test, 13, 1);
                Array.Copy(BitConverter.GetBytes((short)ETX), 0, Test, 14, 1);

                TcpClient tcpClient = new TcpClient(SensorIP, SensorPort);
                NetworkStream stream = tcpClient.GetStream();
                stream.Write(Test, 0, Test.Length);
                byte[] Rx = new byte[checked(tcpClient.ReceiveBufferSize + 1)];
                stream.Read(Rx, 0, tcpClient.ReceiveBufferSize);
                stream.Close();
                tcpClient.Close();
                if (Rx[12] == 97)
                {
                    byte[] RetParam = new byte[4];
                    Array.Copy(Rx, 8, RetParam, 0, 4);
                    TemplateType = BitConverter.ToInt32(RetParam, 0);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Common.CommonEnum.ApplicationLayer.SecurityAccessUtility, "GetTemplateType", ex, "", EventLogEntryType.Error);
                return false;
            }


        }


        /// <summary>
        /// Sends command 0x18 and gathers a possibly multi-chunk reply. It reads one 4-byte user ID
        /// per entry, then collapses repeats into one ListOfUsers per ID whose TemplateNO counts
        /// how often that ID appeared.
        /// </summary>
        public bool GetListUserID(string SensorIP, int SensorPort, ref List<ListOfUsers> ListofUsers, ref Int32 Result)
        {
            try
            {
                byte FieldType = 0x40;
                byte ID = 0x18;
                // "&H" followed by "0" is parsed as hex 0, so the destination field is all zero
                // bytes.
                uint DestMachineID = Conversions.ToUInteger("&H" + Conversions.ToString(0));
                // ParamTx is the sum of the four destination bytes, here 0. Command checksums add
                // field bytes rather than whole values.
                int ParamTx = Conversions.ToInteger(BitConverter.GetBytes(DestMachineID)[0] + (int)BitConverter.GetBytes(DestMachineID)[1] + BitConverter.GetBytes(DestMachineID)[2] + BitConverter.GetBytes(DestMachineID)[3]);
                int RetParamTX = 7000;
                // 7000 is 0x1B58, whose bytes 0x58, 0x1B, 0, 0 add up to 88 + 27 = 115.
                uint CS_Tx = Convert.ToByte(BitConverter.GetBytes(RetParamTX)[0] + BitConverter.GetBytes(RetParamTX)[1] + BitConverter.GetBytes(RetParamTX)[2] + BitConverter.GetBytes(RetParamTX)[3]);
                byte Reserved_tx = 0;
                // The sum is 0x40 + 0x18 = 88, plus 0 + 115 + 0, giving 203. That is not above
                // 255, so 203 is sent unchanged. Convert.ToByte throws if the final value is over
                // 255.
                byte Checksum_Tx = Convert.ToByte(RuntimeHelpers.GetObjectValue(Interaction.IIf(checked(Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx) > 255L, checked(Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx) % 256L, Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx)));
                byte ETX = 0x0A;
                // Command frame layout: type at 0, command at 1, destination at 2-5, parameter at
                // 6-9, reserved at 10, checksum at 11 and the 0x0A terminator at 12.
                byte[] Test = new byte[13];
                Array.Copy(BitConverter.GetBytes((short)FieldType), 0, Test, 0, 1);
                Array.Copy(BitConverter.GetBytes((short)ID), 0, Test, 1, 1);
                Array.Copy(BitConverter.GetBytes(DestMachineID), 0, Test, 2, 4);
                Array.Copy(BitConverter.GetBytes(RetParamTX), 0, Test, 6, 4);
                Array.Copy(BitConverter.GetBytes((short)Reserved_tx), 0, Test, 10, 1);
                Array.Copy(BitConverter.GetBytes((short)Checksum_Tx), 0, Test, 11, 1);
                Array.Copy(BitConverter.GetBytes((short)ETX), 0, Test, 12, 1);

                TcpClient tcpClient = new TcpClient(SensorIP, SensorPort);
                NetworkStream networkStream = tcpClient.GetStream();
                // Each Read below may block up to 90 seconds waiting for data before it throws
                // into the catch.
                networkStream.ReadTimeout = 90000;
                networkStream.Write(Test, 0, Test.Length);
                // The one-second pause lets the reply start arriving before the loop, which ends
                // as soon as DataAvailable is false.
                Thread.Sleep(1000);
                List<byte[]> RawData = new List<byte[]>();
                byte[] sensorResponse;

                // Reads at least one chunk, then keeps reading while more bytes are queued. Each
                // chunk is a new array, so earlier chunks are not overwritten.
                do
                {
                    sensorResponse = new byte[checked(tcpClient.ReceiveBufferSize + 1)];
                    networkStream.Read(sensorResponse, 0, tcpClient.ReceiveBufferSize);
                    RawData.Add(sensorResponse);
                    // The 70 ms pause gives the next segment time to arrive. If the sensor pauses
                    // longer than that between segments, the loop ends early.
                    Thread.Sleep(70);
                }
                while (networkStream.DataAvailable);

                // Each chunk gets a fixed slot of ReceiveBufferSize bytes at i times that size,
                // however many bytes Read actually returned. The spare last byte of each chunk is
                // dropped. For example, three chunks with a 8192-byte buffer give 24576 bytes.
                byte[] ServerResponse = new byte[checked(RawData.Count * tcpClient.ReceiveBufferSize - 1 + 1)];
                int loopTo = checked(RawData.Count - 1);
                for (int i = 0; i <= loopTo; i = checked(i + 1))
                    Array.Copy(RawData[i], 0, ServerResponse, checked(i * tcpClient.ReceiveBufferSize), tcpClient.ReceiveBufferSize);

                // Command replies carry the status at offset 10; only 0x61 is accepted, and
                // anything else returns false with ListofUsers unchanged.
                if (ServerResponse[10] == 0x61)
                {
                    List<ListOfUsers> UsersIDList = new List<ListOfUsers>();
                    // The number of entries is read as an Int32 from bytes 2-5 of the reply.
                    int NumberOfUsers = BitConverter.ToInt32(ServerResponse, 2);
                    // Entries begin after the 13-byte reply header and are 4 bytes apart.
                    int RetParamPosition = 13;
                    int loopTo1 = checked(NumberOfUsers - 1);
                    for (int i = 0; i <= loopTo1; i = checked(i + 1))
                    {
                        var UserInfo = new ListOfUsers();
                        byte[] RetParam = new byte[4];
                        // Copies the raw 4 bytes of the current entry before they are turned into
                        // text.
                        Array.Copy(ServerResponse, RetParamPosition, RetParam, 0, 4);
                        // The ID is rebuilt as text from two hex digits of each of bytes 3, 2, 1, 0 and parsed
                        // back. The checked casts throw above int.MaxValue, which ends up in the
                        // catch.
                        int UserID = checked((int)Conversions.ToUInteger(RetParam[3].ToString("X2") + RetParam[2].ToString("X2") + RetParam[1].ToString("X2") + RetParam[0].ToString("X2")));
                        // The ID passes through int only for the checked range test, then is
                        // stored back as uint.
                        UserInfo.UserID = checked((uint)UserID);
                        RetParamPosition = checked(RetParamPosition + 4);
                        UsersIDList.Add(UserInfo);
                        // After each entry, a 0x0A at the next position ends the list, even if
                        // fewer entries were read than the count in bytes 2-5.
                        if (ServerResponse[RetParamPosition] == 0x0A)
                        {
                            break;
                        }
                    }

                    // Keeps the first entry for each distinct ID. For example, the IDs 25, 25, 31
                    // give two users.
                    ListofUsers = UsersIDList.GroupBy(x => x.UserID).Select(g => g.First()).ToList();
                    foreach (var u in ListofUsers)
                        u.TemplateNO = UsersIDList.Count(x => x.UserID == u.UserID);
                    networkStream.Close();
                    tcpClient.Close();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a read timeout or a user ID the parse rejects, is
                // logged and gives false.
                ApplicationLog.CreateLogInEventViwer(Common.CommonEnum.ApplicationLayer.SecurityAccessUtility, "GetListUserID", ex, "", EventLogEntryType.Error);
                return false;
            }

        }





        /// <summary>
        /// Like GetListUserID, but sends command 0x86 with parameter 0 and parses 8-byte entries
        /// that also carry duress and admin flags. The frame is built and the connection opened
        /// before the try, so a failed connect throws to the caller instead of being logged.
        /// </summary>
        public bool GetListUserID_EX(string SensorIP, int SensorPort, ref List<ListOfUsers> ListofUsers, ref Int32 Result)
        {

            byte FieldType = 0x40;
            // 0x40 + 0x86 = 198, and the destination and parameter bytes add nothing, so the
            // checksum is 198.
            byte ID = 0x86;
            uint DestMachineID = Conversions.ToUInteger("&H" + Conversions.ToString(0));
            int ParamTx = Conversions.ToInteger(BitConverter.GetBytes(DestMachineID)[0] + (int)BitConverter.GetBytes(DestMachineID)[1] + BitConverter.GetBytes(DestMachineID)[2] + BitConverter.GetBytes(DestMachineID)[3]);
            int RetParamTX = 0;
            uint CS_Tx = Convert.ToByte(BitConverter.GetBytes(RetParamTX)[0] + BitConverter.GetBytes(RetParamTX)[1] + BitConverter.GetBytes(RetParamTX)[2] + BitConverter.GetBytes(RetParamTX)[3]);
            byte Reserved_tx = 0;
            byte Checksum_Tx = Convert.ToByte(RuntimeHelpers.GetObjectValue(Interaction.IIf(checked(Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx) > 255L, checked(Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx) % 256L, Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx)));
            byte ETX = 0x0A;
            byte[] Test = new byte[13];
            Array.Copy(BitConverter.GetBytes((short)FieldType), 0, Test, 0, 1);
            Array.Copy(BitConverter.GetBytes((short)ID), 0, Test, 1, 1);
            Array.Copy(BitConverter.GetBytes(DestMachineID), 0, Test, 2, 4);
            Array.Copy(BitConverter.GetBytes(RetParamTX), 0, Test, 6, 4);
            Array.Copy(BitConverter.GetBytes((short)Reserved_tx), 0, Test, 10, 1);
            Array.Copy(BitConverter.GetBytes((short)Checksum_Tx), 0, Test, 11, 1);
            Array.Copy(BitConverter.GetBytes((short)ETX), 0, Test, 12, 1);
            TcpClient tcpClient = new TcpClient(SensorIP, SensorPort);
            NetworkStream networkStream = tcpClient.GetStream();
            // The 90-second timeout only bounds Reads; the Write below has no timeout set here.
            networkStream.ReadTimeout = 90000;  // 90 seconds
            networkStream.Write(Test, 0, Test.Length);
            Thread.Sleep(1000); // 1 second
            try
            {
                List<byte[]> RawData = new List<byte[]>();
                byte[] sensorResponse;
                do
                {
                    // Here each chunk is exactly ReceiveBufferSize bytes, so the copy below uses
                    // every byte of it.
                    sensorResponse = new byte[checked(tcpClient.ReceiveBufferSize - 1 + 1)];
                    networkStream.Read(sensorResponse, 0, tcpClient.ReceiveBufferSize);
                    RawData.Add(sensorResponse);
                    Thread.Sleep(70);
                }
                while (networkStream.DataAvailable);
                byte[] ServerResponse = new byte[checked(RawData.Count * tcpClient.ReceiveBufferSize - 1 + 1)];
                int loopTo = checked(RawData.Count - 1);
                for (int i = 0; i <= loopTo; i = checked(i + 1))
                    Array.Copy(RawData[i], 0, ServerResponse, checked(i * tcpClient.ReceiveBufferSize), tcpClient.ReceiveBufferSize);
                if (ServerResponse[10] == 0x61)
                {
                    var UsersIDList = new List<ListOfUsers>();
                    int NumberOfUsers = BitConverter.ToInt32(ServerResponse, 2);
                    // Entries start at offset 26 here, not 13 as in GetListUserID.
                    int RetParamPosition = 26;
                    int loopTo1 = checked(NumberOfUsers - 1);
                    // The loop runs the full count from bytes 2-5, with no 0x0A early stop. A
                    // count larger than the data makes Array.Copy run past the end and throw into
                    // the catch.
                    for (int i = 0; i <= loopTo1; i = checked(i + 1))
                    {
                        var UserInfo = new ListOfUsers();
                        var RetParam = new byte[4];
                        Array.Copy(ServerResponse, RetParamPosition, RetParam, 0, 4);
                        // The bytes are turned into text most-significant first and parsed with no
                        // &H prefix, so the text is read as decimal. Bytes 0x25, 0, 0, 0 give
                        // "00000025" = 25, which undoes the "&H" encoding used when sending. A
                        // byte containing a hex letter makes the text non-numeric, and the parse
                        // throws.
                        var UserID = checked((int)Conversions.ToUInteger(RetParam[3].ToString("X2") + RetParam[2].ToString("X2") + RetParam[1].ToString("X2") + RetParam[0].ToString("X2")));
                        UserInfo.UserID = checked((uint)UserID);
                        // Any nonzero byte right after the ID marks duress.
                        UserInfo.IsDuress = ServerResponse[checked(RetParamPosition + 4)] != 0;
                        // Any nonzero byte at ID + 5 sets IsAdmin; the IIf only maps that
                        // comparison to true or false.
                        UserInfo.IsAdmin = Conversions.ToBoolean(Interaction.IIf(ServerResponse[checked(RetParamPosition + 5)] != 0, true, false));
                        // Each entry takes 8 bytes: 4 for the ID, one duress byte, one admin byte,
                        // and two bytes that are never read. So entries sit at 26, 34, 42 and so
                        // on.
                        RetParamPosition = checked(RetParamPosition + 8);
                        UsersIDList.Add(UserInfo);
                    }

                    // Same first-per-ID grouping and counting as GetListUserID, so TemplateNO
                    // counts duplicate IDs here too. IsDuress and IsAdmin come from each ID's
                    // first entry.
                    ListofUsers = UsersIDList.GroupBy(x => x.UserID).Select(g => g.First()).ToList();
                    foreach (var u in ListofUsers)
                        u.TemplateNO = UsersIDList.Count(v => v.UserID == u.UserID);

                    networkStream.Close();
                    tcpClient.Close();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Common.CommonEnum.ApplicationLayer.SecurityAccessUtility, "GetListUserID_EX", ex, "", EventLogEntryType.Error);
                return false;
            }

        }

        /// <summary>
        /// Query with reserved byte 0x64. The Int32 from bytes 8-11 of a successful reply goes to
        /// TemplateSize.
        /// </summary>
        public bool GetTemplateSize(string SensorIP, int SensorPort, ref int TemplateSize, ref int Result)
        {
            byte FieldType = 0x41;
            ushort FieldLen = 1;
            byte ID = 0x03;
            Int32 DestMachineID = 0;
            Int32 SrcMachineID = 0;
            byte Reserved = 0x64;
            // 65 + 1 + 3 + 100 = 169. It is built from constants before the try, so this
            // conversion cannot throw.
            byte CheckSum = Convert.ToByte(FieldType + FieldLen + ID + DestMachineID + SrcMachineID + Reserved);
            byte ETX = 0x0A;
            byte[] Test = new byte[checked(1 + 2 + 1 + 4 + 4 + 1 + 1 + 1 - 1 + 1)];
            Array.Copy(BitConverter.GetBytes((short)FieldType), 0, Test, 0, 1);
            Array.Copy(BitConverter.GetBytes(FieldLen), 0, Test, 1, 2);
            Array.Copy(BitConverter.GetBytes((short)ID), 0, Test, 3, 1);
            Array.Copy(BitConverter.GetBytes(DestMachineID), 0, Test, 4, 4);
            Array.Copy(BitConverter.GetBytes(SrcMachineID), 0, Test, 8, 4);
            Array.Copy(BitConverter.GetBytes((short)Reserved), 0, Test, 12, 1);
            Array.Copy(BitConverter.GetBytes((short)CheckSum), 0, Test, 13, 1);
            Array.Copy(BitConverter.GetBytes((short)ETX), 0, Test, 14, 1);

            try
            {
                TcpClient tcpClient = new TcpClient(SensorIP, SensorPort);
                NetworkStream stream = tcpClient.GetStream();
                stream.Write(Test, 0, Test.Length);
                byte[] Rx = new byte[checked(tcpClient.ReceiveBufferSize + 1)];
                stream.Read(Rx, 0, tcpClient.ReceiveBufferSize);
                stream.Close();
                tcpClient.Close();
                if (Rx[12] == 97)
                {
                    byte[] RetParam = new byte[4];
                    Array.Copy(Rx, 8, RetParam, 0, 4);
                    TemplateSize = BitConverter.ToInt32(RetParam, 0);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Common.CommonEnum.ApplicationLayer.SecurityAccessUtility, "GetTemplateSize", ex, "", EventLogEntryType.Error);
                return false;
            }


        }

        /// <summary>
        /// Asks the sensor about one user with command 0x19. A 0x6E status returns true and puts
        /// bytes 6-9 of the reply into TemplateNO. Every other status returns false and leaves
        /// TemplateNO unchanged.
        /// </summary>
        public bool CheckIfClockUserExistsOnSensor(string SensorIP, int SensorPort, uint UserID, ref Int32 TemplateNO)
        {
            byte FieldType = 0x40;
            byte ID = 0x19;
            // The decimal digits of UserID are read as hex. For example, 25 becomes 0x25 = 37 and
            // 1234 becomes 0x1234. An ID with more than eight digits cannot fit in a uint, and
            // because this line sits outside the try, any exception it raises reaches the caller.
            uint DestMachineID = Conversions.ToUInteger("&H" + UserID.ToString());
            // Byte sum of the encoded ID: 0x25 gives 37, and 0x1234 gives 0x34 + 0x12 = 52 + 18 =
            // 70.
            int ParamTx = Conversions.ToInteger(BitConverter.GetBytes(DestMachineID)[0] + (int)BitConverter.GetBytes(DestMachineID)[1] + BitConverter.GetBytes(DestMachineID)[2] + BitConverter.GetBytes(DestMachineID)[3]);
            int RetParamTX = 0;
            // Adds the parameter bytes with a byte cast after each step; each cast sits in a
            // checked context, so a partial sum above 255 would throw. With parameter 0 the result
            // is 0.
            int CS_Tx = checked((byte)unchecked(checked((byte)unchecked(checked((byte)unchecked(BitConverter.GetBytes(RetParamTX)[0] + BitConverter.GetBytes(RetParamTX)[1])) + BitConverter.GetBytes(RetParamTX)[2])) + BitConverter.GetBytes(RetParamTX)[3]));
            byte Reserved_tx = 0x00;
            // For UserID 25 the sum is 0x40 + 0x19 + 37 + 0 + 0 = 64 + 25 + 37 = 126, which is
            // under 255 and sent as is. Larger sums are reduced modulo 256.
            byte Checksum_Tx = Convert.ToByte(checked(Interaction.IIf(Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx > 255, (Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx) % 256, Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx)));
            byte ETX = 0x0A;
            byte[] Test = new byte[13];
            Array.Copy(BitConverter.GetBytes((short)FieldType), 0, Test, 0, 1);
            Array.Copy(BitConverter.GetBytes((short)ID), 0, Test, 1, 1);
            Array.Copy(BitConverter.GetBytes(DestMachineID), 0, Test, 2, 4);
            Array.Copy(BitConverter.GetBytes(RetParamTX), 0, Test, 6, 4);
            Array.Copy(BitConverter.GetBytes((short)Reserved_tx), 0, Test, 10, 1);
            Array.Copy(BitConverter.GetBytes((short)Checksum_Tx), 0, Test, 11, 1);
            Array.Copy(BitConverter.GetBytes((short)ETX), 0, Test, 12, 1);

            try
            {
	            TcpClient tcpClient =new TcpClient(SensorIP, SensorPort);
	            NetworkStream networkStream = tcpClient.GetStream();
	            // Waits at most 10 seconds for the single reply.
	            networkStream.ReadTimeout = 10000;  // 10 seconds
	            // A 100 ms pause between connecting and writing.
	            Thread.Sleep(100);
	            networkStream.Write(Test, 0, Test.Length);
	            byte[] ServerResponse = new byte[checked(tcpClient.ReceiveBufferSize + 1)];
	            networkStream.Read(ServerResponse, 0, tcpClient.ReceiveBufferSize);
	            networkStream.Close();
	            tcpClient.Close();
	            // This command uses 0x6E as its positive status, not the 0x61 that other commands
	            // treat as success.
	            if (ServerResponse[10] == 0x6E)
	            {
	                // Bytes 6-9 are read as UInt32. The checked cast throws above int.MaxValue,
	                // and the catch then gives false.
	                TemplateNO = checked((int)BitConverter.ToUInt32(ServerResponse, 6));
	                return true;
	            }
	            else if (ServerResponse[10] == 0x69)
	            {
	                return false;
	            }
	            else
	            {
	                return false;
	            }
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Common.CommonEnum.ApplicationLayer.SecurityAccessUtility, "CheckIfClockUserExistsOnSensor", ex, "", EventLogEntryType.Error);
                return false;
            }


        }

        /// <summary>
        /// Downloads one user's template with command 0x14 into a 768-byte array built from two
        /// 384-byte halves. TemplateNO is set to 2 on success.
        /// </summary>
        public bool GetUserTemplate(string SensorIP, int SensorPort, uint UserID, ref byte TemplateNO, ref byte[] TemplateData)
        {
            // The caller's array is replaced before anything is sent, so even a failed call leaves
            // TemplateData as a new zero-filled 768-byte array.
            TemplateData = new byte[768];
            byte FieldType = 0x40;
            byte ID = 0x14;
            uint DestMachineID = Conversions.ToUInteger("&H" + UserID.ToString());
            int ParamTx = Conversions.ToInteger(BitConverter.GetBytes(DestMachineID)[0] + (int)BitConverter.GetBytes(DestMachineID)[1] + BitConverter.GetBytes(DestMachineID)[2] + BitConverter.GetBytes(DestMachineID)[3]);
            Int32 RetParamTX = 0;
            uint CS_Tx = Convert.ToByte(BitConverter.GetBytes(RetParamTX)[0] + BitConverter.GetBytes(RetParamTX)[1] + BitConverter.GetBytes(RetParamTX)[2] + BitConverter.GetBytes(RetParamTX)[3]);
            byte Reserved_tx = 0;
            // For UserID 25 the sum is 0x40 + 0x14 + 37 = 64 + 20 + 37 = 121. CS_Tx is 0 because
            // the parameter is 0.
            byte Checksum_Tx = Convert.ToByte(RuntimeHelpers.GetObjectValue(Interaction.IIf(checked(Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx) > 255L, checked(Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx) % 256L, Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx)));

            byte ETX = 0x0A;
            byte[] Test = new byte[13];
            Array.Copy(BitConverter.GetBytes((short)FieldType), 0, Test, 0, 1);
            Array.Copy(BitConverter.GetBytes((short)ID), 0, Test, 1, 1);
            Array.Copy(BitConverter.GetBytes(DestMachineID), 0, Test, 2, 4);
            Array.Copy(BitConverter.GetBytes(RetParamTX), 0, Test, 6, 4);
            Array.Copy(BitConverter.GetBytes((short)Reserved_tx), 0, Test, 10, 1);
            Array.Copy(BitConverter.GetBytes((short)Checksum_Tx), 0, Test, 11, 1);
            Array.Copy(BitConverter.GetBytes((short)ETX), 0, Test, 12, 1);
            try
            {
	            TcpClient tcpClient = new TcpClient(SensorIP, SensorPort);
	            NetworkStream networkStream = tcpClient.GetStream();
	            networkStream.ReadTimeout = 10000;  // 10 seconds
	            networkStream.Write(Test, 0, Test.Length);
	            // Waits half a second before the first Read, then collects chunks the same way as
	            // the user-list methods.
	            Thread.Sleep(500);
	            List<byte[]> RawData = new List<byte[]>();
	            byte[] sensorResponse;
	            do
	            {
	                sensorResponse = new byte[checked(tcpClient.ReceiveBufferSize - 1 + 1)];
	                networkStream.Read(sensorResponse, 0, tcpClient.ReceiveBufferSize);
	                RawData.Add(sensorResponse);
	                Thread.Sleep(70);
	            }
	            while (networkStream.DataAvailable);
	            byte[] ServerResponse = new byte[checked(RawData.Count * tcpClient.ReceiveBufferSize - 1 + 1)];
	            int loopTo = checked(RawData.Count - 1);
	            for (int i = 0; i <= loopTo; i = checked(i + 1))
	                Array.Copy(RawData[i], 0, ServerResponse, checked(i * tcpClient.ReceiveBufferSize), tcpClient.ReceiveBufferSize);

	            // Accepts either 0x74 or 0x61 at offset 10. The non-short-circuit | only means
	            // both comparisons are evaluated.
	            if (ServerResponse[10] == 0x74 | ServerResponse[10] == 0x61)
	            {
	                {
	                    // The first half is copied from reply offsets 13-396, right after a
	                    // 13-byte header.
	                    int i = 0;
	                    do
	                    {
	                        TemplateData[i] = ServerResponse[checked(i + 13)];
	                        i = checked(i + 1);
	                    }
	                    while (i <= 383);
	                    int loopTo1 = i;
	                    i = loopTo1;
	                    // The second half starts at i + 27, so i = 384 reads offset 411. That
	                    // matches a second frame laid out like the 398-byte frames EnrollUserID
	                    // sends: after 13 header bytes, 384 data bytes and a terminator ending at
	                    // 397, the next frame's data starts at 398 + 13 = 411.
	                    for (; (i <= 767); i = checked(i + 1))
	                        TemplateData[i] = ServerResponse[checked(i + 13 + 13 + 1)];
	                    // Set to 2 whatever the reply holds; it is not read from the reply.
	                    TemplateNO = 2;
	                    networkStream.Close();
	                    tcpClient.Close();
	                }
	            }
	            else
	            {
	                // A status other than 0x74 or 0x61 gives false. The fresh TemplateData array
	                // stays all zeros.
	                return false;
	            }
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Common.CommonEnum.ApplicationLayer.SecurityAccessUtility, "GetUserTemplate", ex, "", EventLogEntryType.Error);
                return false;
            }


            // Reached only after a successful copy.
            return true;

        }



        /// <summary>
        /// Sends command 0x16 for one user and returns true only when offset 10 of the single reply
        /// is 0x61.
        /// </summary>
        public bool DeleteUserID(string SensorIP, int SensorPort, uint UserID)
        {
            byte FieldType = 0x40;
            byte ID = 0x16;
            // Uses the same decimal-as-hex ID encoding, again outside the try.
            uint DestMachineID = Conversions.ToUInteger("&H" + UserID.ToString());
            int ParamTx = Conversions.ToInteger(BitConverter.GetBytes(DestMachineID)[0] + (int)BitConverter.GetBytes(DestMachineID)[1] + BitConverter.GetBytes(DestMachineID)[2] + BitConverter.GetBytes(DestMachineID)[3]);
            int RetParamTX = 0;
            int CS_Tx = checked((byte)unchecked(checked((byte)unchecked(checked((byte)unchecked(BitConverter.GetBytes(RetParamTX)[0] + BitConverter.GetBytes(RetParamTX)[1])) + BitConverter.GetBytes(RetParamTX)[2])) + BitConverter.GetBytes(RetParamTX)[3]));
            byte Reserved_tx = 0x00;
            // For UserID 25 the sum is 0x40 + 0x16 + 37 = 64 + 22 + 37 = 123.
            byte Checksum_Tx = Convert.ToByte(checked(Interaction.IIf(Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx > 255, (Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx) % 256, Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx)));
            byte ETX = 0x0A;
            byte[] Test = new byte[13];
            Array.Copy(BitConverter.GetBytes((short)FieldType), 0, Test, 0, 1);
            Array.Copy(BitConverter.GetBytes((short)ID), 0, Test, 1, 1);
            Array.Copy(BitConverter.GetBytes(DestMachineID), 0, Test, 2, 4);
            Array.Copy(BitConverter.GetBytes(RetParamTX), 0, Test, 6, 4);
            Array.Copy(BitConverter.GetBytes((short)Reserved_tx), 0, Test, 10, 1);
            Array.Copy(BitConverter.GetBytes((short)Checksum_Tx), 0, Test, 11, 1);
            Array.Copy(BitConverter.GetBytes((short)ETX), 0, Test, 12, 1);


            try
            {
	            TcpClient tcpClient = new TcpClient(SensorIP, SensorPort);
	            NetworkStream networkStream = tcpClient.GetStream();
	            networkStream.ReadTimeout = 10000;  // 10 seconds
	            // Pauses 100 ms before writing and again before reading the reply.
	            Thread.Sleep(100);
	            networkStream.Write(Test, 0, Test.Length);
	            byte[] ServerResponse = new byte[checked(tcpClient.ReceiveBufferSize + 1)];
	            Thread.Sleep(100);
	            networkStream.Read(ServerResponse, 0, tcpClient.ReceiveBufferSize);
	            networkStream.Close();
	            tcpClient.Close();
	            // 0x61 returns true. 0x69 and every other value end up returning false, the others
	            // through the return after the try.
	            if (ServerResponse[10] == 0x61)
	            {
	                return true;
	            }
	            else if (ServerResponse[10] == 0x69)
	            {
	                return false;
	            }
	        }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Common.CommonEnum.ApplicationLayer.SecurityAccessUtility, "DeleteUserID", ex, "", EventLogEntryType.Error);
                return false;
            }
            // Reached when the status is neither 0x61 nor 0x69.
            return false;

        }

        /// <summary>
        /// Uploads a 768-byte template in two 398-byte frames. The second frame goes out only after
        /// the reply to the first has 0x61 at offset 10, and true is returned without checking the
        /// reply to the second.
        /// </summary>
        public bool EnrollUserID(string SensorIP, int SensorPort, uint UserID, Int32 TemplateNO, byte[] TemplateData)
        {
            byte FieldType = 0x40;
            byte ID = 0x07;
            uint DestMachineID = Conversions.ToUInteger("&H" + UserID.ToString());
            int ParamTx = Conversions.ToInteger(BitConverter.GetBytes(DestMachineID)[0] + (int)BitConverter.GetBytes(DestMachineID)[1] + BitConverter.GetBytes(DestMachineID)[2] + BitConverter.GetBytes(DestMachineID)[3]);
            // 384 is the number of template bytes in each frame, which is half of 768.
            int RetParamTX = 384;
            // 384 is 0x180, whose bytes 0x80, 0x01 add up to 129. That partial sum stays under
            // 255, so the checked byte casts do not throw.
            int CS_Tx = checked((byte)unchecked(checked((byte)unchecked(checked((byte)unchecked(BitConverter.GetBytes(RetParamTX)[0] + BitConverter.GetBytes(RetParamTX)[1])) + BitConverter.GetBytes(RetParamTX)[2])) + BitConverter.GetBytes(RetParamTX)[3]));
            byte Reserved_tx = 0x00;
            // For UserID 25 the sum is 0x40 + 0x07 + 37 + 129 = 71 + 37 + 129 = 237, sent
            // unchanged. The second frame adds 0x71 to this, as noted below.
            byte Checksum_Tx = Convert.ToByte(checked(Interaction.IIf(Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx > 255, (Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx) % 256, Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx)));
            byte ETX = 0x0A;
            // 398 bytes: the 13-byte command header, 384 template bytes at 13-396, and 0x0A at
            // 397.
            byte[] Test = new byte[398];
            Array.Copy(BitConverter.GetBytes((short)FieldType), 0, Test, 0, 1);
            Array.Copy(BitConverter.GetBytes((short)ID), 0, Test, 1, 1);
            Array.Copy(BitConverter.GetBytes(DestMachineID), 0, Test, 2, 4);
            Array.Copy(BitConverter.GetBytes(RetParamTX), 0, Test, 6, 4);
            Array.Copy(BitConverter.GetBytes((short)Reserved_tx), 0, Test, 10, 1);
            Array.Copy(BitConverter.GetBytes((short)Checksum_Tx), 0, Test, 11, 1);
            Array.Copy(BitConverter.GetBytes((short)ETX), 0, Test, 12, 1);
            // Runs before the try, so a null TemplateData or one shorter than 384 bytes throws to
            // the caller unlogged.
            Array.Copy(TemplateData, 0, Test, 13, 384);
            Test[397] = 0x0A;
            try
            {
	            TcpClient tcpClient = new TcpClient(SensorIP, SensorPort);
	            NetworkStream networkStream = tcpClient.GetStream();
	            networkStream.ReadTimeout = 10000;  // 10 seconds
	            Thread.Sleep(100);
	            networkStream.Write(Test, 0, Test.Length);
	            byte[] ServerResponse = new byte[checked(tcpClient.ReceiveBufferSize + 1)];
	            networkStream.Read(ServerResponse, 0, tcpClient.ReceiveBufferSize);
	            Thread.Sleep(100);
	            // Only 0x61 leads to the second frame. 0x69 and every other status give false with
	            // nothing more sent.
	            if (ServerResponse[10] ==0x61)
	            {
	                FieldType = 0x40;
	                ID = 0x07;
	                // These lines rebuild the same header values as the first frame, and the
	                // reserved byte changes below.
	                DestMachineID = Conversions.ToUInteger("&H" + UserID.ToString());
	                ParamTx = Conversions.ToInteger(BitConverter.GetBytes(DestMachineID)[0] + (int)BitConverter.GetBytes(DestMachineID)[1] + BitConverter.GetBytes(DestMachineID)[2] + BitConverter.GetBytes(DestMachineID)[3]);
	                RetParamTX = 384;
	                CS_Tx = checked((byte)unchecked(checked((byte)unchecked(checked((byte)unchecked(BitConverter.GetBytes(RetParamTX)[0] + BitConverter.GetBytes(RetParamTX)[1])) + BitConverter.GetBytes(RetParamTX)[2])) + BitConverter.GetBytes(RetParamTX)[3]));
	                // The only header difference in the second frame is reserved = 0x71. With
	                // UserID 25 the checksum sum is 237 + 0x71 = 350, above 255, so 350 % 256 = 94
	                // is sent.
	                Reserved_tx = 0x71;
	                Checksum_Tx = Convert.ToByte(checked(Interaction.IIf(Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx > 255, (Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx) % 256, Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx)));
	                ETX = 0x0A;
	                Test = new byte[398];
	                Array.Copy(BitConverter.GetBytes((short)FieldType), 0, Test, 0, 1);
	                Array.Copy(BitConverter.GetBytes((short)ID), 0, Test, 1, 1);
	                Array.Copy(BitConverter.GetBytes(DestMachineID), 0, Test, 2, 4);
	                Array.Copy(BitConverter.GetBytes(RetParamTX), 0, Test, 6, 4);
	                Array.Copy(BitConverter.GetBytes((short)Reserved_tx), 0, Test, 10, 1);
	                Array.Copy(BitConverter.GetBytes((short)Checksum_Tx), 0, Test, 11, 1);
	                Array.Copy(BitConverter.GetBytes((short)ETX), 0, Test, 12, 1);
	                // Sends TemplateData bytes 384-767. An array shorter than 768 bytes throws
	                // here inside the try, after the first half has already gone out.
	                Array.Copy(TemplateData, 384, Test, 13, 384);
	                Test[397] = 0x0A;
	                Thread.Sleep(100);
	                networkStream.Write(Test, 0, Test.Length);
	                ServerResponse = new byte[checked(tcpClient.ReceiveBufferSize + 1)];
	                Thread.Sleep(100);
	                // This reply is read but its status is not checked; the method returns true
	                // once the read completes.
	                networkStream.Read(ServerResponse, 0, tcpClient.ReceiveBufferSize);
	                networkStream.Close();
	                tcpClient.Close();
	                return true;
	            }
	            else if (ServerResponse[10] == 0x69)
	            {
	                return false;
	            }
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Common.CommonEnum.ApplicationLayer.SecurityAccessUtility, "EnrollUserID", ex, "", EventLogEntryType.Error);
                return false;
            }
            // Reached when the first reply's status is neither 0x61 nor 0x69.
            return false;


        }

        /// <summary>
        /// Sends command 0x65 with parameter 3 for one user. UnSetAdminLevel sends the same command
        /// with parameter 0, so the parameter value selects between the two.
        /// </summary>
        public bool SetAdminLevel(string SensorIP, int SensorPort, uint UserID)
        {
            byte FieldType = 0x40;
            byte ID = 0x65;
            // Decimal-as-hex ID encoding, done outside the try like the frame-building lines that
            // follow.
            uint DestMachineID = Conversions.ToUInteger("&H" + UserID.ToString());
            int ParamTx = Conversions.ToInteger((int)BitConverter.GetBytes(DestMachineID)[0] + BitConverter.GetBytes(DestMachineID)[1] + BitConverter.GetBytes(DestMachineID)[2] + BitConverter.GetBytes(DestMachineID)[3]);
            int RetParamTX = 3;
            // The parameter 3 has bytes 3, 0, 0, 0, so CS_Tx is 3.
            int CS_Tx = checked((byte)unchecked(checked((byte)unchecked(checked((byte)unchecked(BitConverter.GetBytes(RetParamTX)[0] + BitConverter.GetBytes(RetParamTX)[1])) + BitConverter.GetBytes(RetParamTX)[2])) + BitConverter.GetBytes(RetParamTX)[3]));
            byte Reserved_tx = 0x00;
            // For UserID 25 the sum is 0x40 + 0x65 + 37 + 3 = 64 + 101 + 37 + 3 = 205. For UserID
            // 99 it is 165 + 0x99 + 3 = 165 + 153 + 3 = 321, over 255, so 321 % 256 = 65 is sent.
            byte Checksum_Tx = Convert.ToByte(checked(Interaction.IIf(Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx > 255, (Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx) % 256, Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx)));
            byte ETX = 0x0A;
            byte[] Test = new byte[13];
            Array.Copy(BitConverter.GetBytes((short)FieldType), 0, Test, 0, 1);
            Array.Copy(BitConverter.GetBytes((short)ID), 0, Test, 1, 1);
            Array.Copy(BitConverter.GetBytes(DestMachineID), 0, Test, 2, 4);
            Array.Copy(BitConverter.GetBytes(RetParamTX), 0, Test, 6, 4);
            Array.Copy(BitConverter.GetBytes((short)Reserved_tx), 0, Test, 10, 1);
            Array.Copy(BitConverter.GetBytes((short)Checksum_Tx), 0, Test, 11, 1);
            Array.Copy(BitConverter.GetBytes((short)ETX), 0, Test, 12, 1);


            try
            {
                TcpClient tcpClient = new TcpClient(SensorIP, SensorPort);
                NetworkStream networkStream = tcpClient.GetStream();
                networkStream.ReadTimeout = 10000;  // 10 seconds
                Thread.Sleep(100);
                networkStream.Write(Test, 0, Test.Length);
                byte[] ServerResponse = new byte[checked(tcpClient.ReceiveBufferSize + 1)];
                networkStream.Read(ServerResponse, 0, tcpClient.ReceiveBufferSize);
                networkStream.Close();
                tcpClient.Close();
                // Only 0x61 is success. 0x69 and every other value give false.
                if (ServerResponse[10] == 0x61)
                {
                    return true;
                }
                else if (ServerResponse[10] == 0x69)
                {
                    return false;
                }
            }
            catch ( Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Common.CommonEnum.ApplicationLayer.SecurityAccessUtility, "SetAdminLevel", ex, "", EventLogEntryType.Error);
                return false;
            }

            return false;


        }


        /// <summary>
        /// Same command 0x65 as SetAdminLevel, but with parameter 0. Its checksum for UserID 25 is
        /// therefore 64 + 101 + 37 = 202.
        /// </summary>
        public bool UnSetAdminLevel(string SensorIP, int SensorPort, uint UserID)
        {
            byte FieldType = 0x40;
            byte ID = 0x65;
            uint DestMachineID = Conversions.ToUInteger("&H" + UserID.ToString());
            int ParamTx = Conversions.ToInteger((int)BitConverter.GetBytes(DestMachineID)[0] + BitConverter.GetBytes(DestMachineID)[1] + BitConverter.GetBytes(DestMachineID)[2] + BitConverter.GetBytes(DestMachineID)[3]);
            // Zero parameter bytes make CS_Tx 0; this value is the one difference in the frame
            // from SetAdminLevel.
            int RetParamTX = 0;
            int CS_Tx = checked((byte)unchecked(checked((byte)unchecked(checked((byte)unchecked(BitConverter.GetBytes(RetParamTX)[0] + BitConverter.GetBytes(RetParamTX)[1])) + BitConverter.GetBytes(RetParamTX)[2])) + BitConverter.GetBytes(RetParamTX)[3]));
            byte Reserved_tx = 0x00;
            byte Checksum_Tx = Convert.ToByte(checked(Interaction.IIf(Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx > 255, (Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx) % 256, Convert.ToByte(FieldType + ID) + ParamTx + CS_Tx + Reserved_tx)));
            byte ETX = 0x0A;
            byte[] Test = new byte[13];
            Array.Copy(BitConverter.GetBytes((short)FieldType), 0, Test, 0, 1);
            Array.Copy(BitConverter.GetBytes((short)ID), 0, Test, 1, 1);
            Array.Copy(BitConverter.GetBytes(DestMachineID), 0, Test, 2, 4);
            Array.Copy(BitConverter.GetBytes(RetParamTX), 0, Test, 6, 4);
            Array.Copy(BitConverter.GetBytes((short)Reserved_tx), 0, Test, 10, 1);
            Array.Copy(BitConverter.GetBytes((short)Checksum_Tx), 0, Test, 11, 1);
            Array.Copy(BitConverter.GetBytes((short)ETX), 0, Test, 12, 1);


            try
            {
                TcpClient tcpClient = new TcpClient(SensorIP, SensorPort);
                NetworkStream networkStream = tcpClient.GetStream();
                networkStream.ReadTimeout = 10000;  // 10 seconds
                Thread.Sleep(100);
                networkStream.Write(Test, 0, Test.Length);
                byte[] ServerResponse = new byte[checked(tcpClient.ReceiveBufferSize + 1)];
                networkStream.Read(ServerResponse, 0, tcpClient.ReceiveBufferSize);
                networkStream.Close();
                tcpClient.Close();
                // The same status handling as SetAdminLevel: 0x61 is true, anything else ends up
                // false.
                if (ServerResponse[10] == 0x61)
                {
                    return true;
                }
                else if (ServerResponse[10] == 0x69)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Common.CommonEnum.ApplicationLayer.SecurityAccessUtility, "UnSetAdminLevel", ex, "", EventLogEntryType.Error);
                return false;
            }

            return false;


        }


        /// <summary>
        /// Passes the handle and device ID to Z84.FP_ResetStation and treats a zero return as
        /// success; the handle is typically the one ConnectToFP7000AndShortMode wrote into H. There
        /// is no try here, so any exception reaches the caller unlogged.
        /// </summary>
        public bool DisConnectFromFP7000SensorAndResetDevice_Lan(byte FP7000DeviceID, Int32 Handle)
        {
            int ErrorCode = -1;
            // A nonzero return gives false without logging.
            ErrorCode = Z84.FP_ResetStation(Handle, FP7000DeviceID);
            if (ErrorCode != 0)
            {
                return false;
            }

            return true;


        }

    }
}
