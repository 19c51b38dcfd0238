/*
 * Talks to a device over TCP with a fixed request/reply frame: it counts the device's stored logs,
 * downloads the logs within a time range, and formats the device. Each method sleeps StartTimeOut,
 * fills the shared Packet buffer through the Set* builders, and calls Make_Packet. It then writes
 * the frame, sleeps TimeOutBetweenSendAndRecive, reads one reply into a fresh Packet, and checks
 * that reply with IsValid and GetError. The fields Client, Packet and networkStream are shared by
 * every method, so calls on one SDK instance must not overlap. The overloads that take an IP and
 * port open and close their own connection; the TcpClient overloads use the caller's connection
 * and leave it open.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;

namespace PriraTo
{

    public partial class SDK
    {
        /// <summary>
        /// Sends command 45 with no data and returns the count the device reports in LogsCount. It
        /// returns true only when the reply is valid and its error field is 3. Failures return
        /// false, with ResultCode left at GP_ERR_Unknown and any thrown exception passed back in
        /// exception.
        /// </summary>
        public bool GetAllLogsCount(int DevID, String IP, UInt16 port, ref int LogsCount, ref GP_Return ResultCode, out Exception exception)
        {
            try
            {
                // Every public call in this file waits StartTimeOut before touching the network,
                // so each call has at least this fixed delay.
                System.Threading.Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                // On the normal paths exception is a fresh empty Exception, not null; callers
                // should test the return value rather than the exception.
                exception = new Exception();

                Client = new TcpClient(IP, port);
                // Packet must be allocated before the Set* calls, because they write into it, and
                // Make_Packet must run after all of them to finish the frame.
                Packet = new byte[1024];
                SetCommand(45);
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetNotData();
                SetExtraData(0);
                Make_Packet();

                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;
                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    // The whole 1024-byte buffer is written, not just the built frame, so trailing
                    // zero bytes go out with it.
                    networkStream.Write(Packet, 0, Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    // The reply buffer is sized to the socket's receive buffer, and only a single
                    // Read is made, so the reply is parsed from whatever that one read delivered.
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                    // IsValid and GetError are called after Packet has been replaced by the reply,
                    // so they examine the reply rather than the request.
                    if (IsValid() && GetError() == 3)
                    {
                        // The count is a 4-byte integer at offset 10 of the reply, read in machine
                        // byte order; for example, bytes 10 to 13 equal to 0x2C 0x01 0x00 0x00
                        // give 300 on a little-endian host.
                        LogsCount = BitConverter.ToInt32(Packet, 10);
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

            }
            catch (Exception e)
            {
                // Any failure, including a refused connection, a timeout or a parse exception,
                // ends here with the exception handed back and ResultCode not changed.
                exception = e;
                return false;
            }
            finally
            {
                // Closing is wrapped in its own try so that failures during cleanup are ignored,
                // including a failure on a field that this call never assigned.
                try
                {
                    networkStream.Close();
                    Client.Close();
                }
                catch (Exception) { }
            }

        }


        /// <summary>
        /// Downloads every log record whose time lies between From and to, using command 12 with an
        /// 8-byte range. It then keeps asking for further frames until a reply is invalid or
        /// carries an error other than 3. The records are returned sorted by time, and the method
        /// returns true whenever the stream was usable, even if the last reply code was not
        /// success.
        /// </summary>
        public bool RecoverLogs(int DevID, String IP, UInt16 port, DateTime From, DateTime to, ref List<Record> Records, ref GP_Return ResultCode, out Exception exception)
        {
            try
            {
                System.Threading.Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();

                // Records is replaced by a new list, so any list the caller passed in is not
                // filled or modified.
                Records = new List<Record>();
                // Rebuilding the DateTime drops milliseconds and resets Kind to Unspecified before
                // the value is converted to the device time format.
                Int32 From11 = (Int32)ConvertTypeDateTimeToOBVIDORTime(new DateTime(From.Year, From.Month, From.Day, From.Hour, From.Minute, From.Second));
                Int32 to11 = (Int32)ConvertTypeDateTimeToOBVIDORTime(new DateTime(to.Year, to.Month, to.Day, to.Hour, to.Minute, to.Second));
                Client = new TcpClient(IP, port);
                Packet = new byte[128];
                SetCommand(12);
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetExtraData(0);
                // The data holds the start time in bytes 0 to 3 and the end time in bytes 4 to 7,
                // each in machine byte order.
                Byte[] TemPacket = new byte[8];
                Array.Copy(BitConverter.GetBytes(From11), 0, TemPacket, 0, 4);
                Array.Copy(BitConverter.GetBytes(to11), 0, TemPacket, 4, 4);
                SetData(TemPacket);
                Make_Packet();


                networkStream = Client.GetStream();
                // This download uses fixed 20-second timeouts instead of the ReadTimeout and
                // WriteTimeout fields, so one slow frame can block for up to 20 s.
                networkStream.ReadTimeout = 20000;
                networkStream.WriteTimeout = 20000;

                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    // Only the built frame is sent: the data length plus 17 bytes. With the 8-byte
                    // range that comes to 25 bytes of the 128-byte buffer.
                    networkStream.Write(Packet, 0, GetDataLength() + 17);
                    Packet = new byte[Client.ReceiveBufferSize];
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    // A first reply with error 6 records GP_PacketFinish and skips the loop. After
                    // the loop, ResultCode is assigned again from that same reply.
                    if (IsValid() && GetError() == 6)
                    {
                        ResultCode = GP_Return.GP_PacketFinish;
                    }

                    // Each pass handles one reply with error 3 and sends exactly one follow-up
                    // request, whose reply is judged in the next pass. The loop ends on the first
                    // reply that is invalid or carries any other error.
                    while (IsValid() && GetError() == 3)
                    {
                        Int32 Length = GetDataLength();
                        // A frame with error 3 and no data adds no records but still triggers a
                        // follow-up request, so the download goes on.
                        if (GetDataLength() == 0)
                        {
                            Packet = new byte[128];
                            SetCommand(12);
                            SetConditionBits(2);
                            // Follow-up requests repeat command 12 with error flag 8 and no data,
                            // and each writes only the 17 bytes of frame.
                            SetErrFlag(8);
                            SetFrameNumber(0);
                            SetDestinationID(DevID);
                            SetNotData();
                            SetExtraData(0);
                            Make_Packet();
                            networkStream.Write(Packet, 0, GetDataLength() + 17);
                            Packet = new byte[Client.ReceiveBufferSize];
                            System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                            networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                            continue;
                        }

                        else
                        {
                            // If the reply's extra-data value is zero while its data length is
                            // not, this division throws and the catch returns false, discarding
                            // the records gathered so far.
                            Int32 len_record = GetDataLength() / GetExtraData();


                            // GetExtraData gives the number of records in the frame. Records are
                            // 12 bytes each, starting at offset 15: time in bytes 0 to 3, user in
                            // bytes 4 to 7, then event, pre-card, access level and relay, one byte
                            // each.
                            Int32 point_for_read_dat = 15;
                            for (Int32 i = 0; i < GetExtraData(); i++)
                            {
                                Record record = new Record();
                               

                                // Example: for the third record, i is 2, so the record starts at
                                // 15 + 24 = 39. The user is read from bytes 43 to 46, the event
                                // from 47, the pre-card from 48, the access level from 49 and the
                                // relay from 50.
                                record.UserID = BitConverter.ToUInt32(Packet, point_for_read_dat + 4 + i * 12);
                                record.EventID = Packet[point_for_read_dat + i * 12 + 8];
                                record.PreCard = Packet[point_for_read_dat + i * 12 + 9];
                                record.AccessLevel = Convert.ToByte(Packet[point_for_read_dat + i * 12 + 10]);
                                record.RelayActivity = Packet[point_for_read_dat + i * 12 + 11];
                                // The record's own first four bytes hold its time, which is
                                // converted from device time to local time.
                                record.dateTime = ConvertOBVIDOR2DateTimeToLocalTime(BitConverter.ToUInt32(Packet, point_for_read_dat + i * 12));
                                Records.Add(record);
                            }
                            // After the frame is parsed, the same follow-up request as in the
                            // empty case asks for the next frame; its reply replaces Packet, which
                            // the while condition then checks.
                            Packet = new byte[128];
                            SetCommand(12);
                            SetConditionBits(2);
                            SetErrFlag(8);
                            SetFrameNumber(0);
                            SetDestinationID(DevID);
                            SetNotData();
                            SetExtraData(0);
                            Make_Packet();
                            networkStream.Write(Packet, 0, GetDataLength() + 17);
                            Packet = new byte[Client.ReceiveBufferSize];
                            System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                            networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                            continue;
                        }
                    }

                    // The final reply's error field is cast straight to GP_Return, so any value
                    // the device sends becomes the result code.
                    ResultCode = (GP_Return)GetError();
                    // The sort puts records in ascending time order across all frames; List.Sort
                    // is not stable, so records with equal times have no guaranteed order.
                    Records.Sort((@record, record2) => @record.dateTime.CompareTo(record2.dateTime));
                    return true;
                }
                // Reached only when the stream cannot both read and write; no request has been
                // sent at this point.
                ResultCode = GP_Return.GP_ERR_Unknown;
                return false;

            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
            finally
            {
                try
                {
                    networkStream.Close();
                    Client.Close();
                }
                catch (Exception) { }
            }
        }


        /// <summary>
        /// Works like RecoverLogs except in how byte 10 of each record is decoded. The low four
        /// bits become AccessLevel, and the high four bits are added above the 32-bit user number.
        /// </summary>
        public bool RecoverLogs_10(int DevID, String IP, UInt16 port, DateTime From, DateTime to, ref List<Record> Records, ref GP_Return ResultCode, out Exception exception)
        {
            try
            {
                System.Threading.Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();

                Records = new List<Record>();
                Int32 From11 = (Int32)ConvertTypeDateTimeToOBVIDORTime(new DateTime(From.Year, From.Month, From.Day, From.Hour, From.Minute, From.Second));
                Int32 to11 = (Int32)ConvertTypeDateTimeToOBVIDORTime(new DateTime(to.Year, to.Month, to.Day, to.Hour, to.Minute, to.Second));
                Client = new TcpClient(IP, port);
                Packet = new byte[128];
                SetCommand(12);
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetExtraData(0);
                Byte[] TemPacket = new byte[8];
                Array.Copy(BitConverter.GetBytes(From11), 0, TemPacket, 0, 4);
                Array.Copy(BitConverter.GetBytes(to11), 0, TemPacket, 4, 4);
                SetData(TemPacket);
                Make_Packet();


                networkStream = Client.GetStream();
                networkStream.ReadTimeout = 20000;
                networkStream.WriteTimeout = 20000;

                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    networkStream.Write(Packet, 0, GetDataLength() + 17);
                    Packet = new byte[Client.ReceiveBufferSize];
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 6)
                    {
                        ResultCode = GP_Return.GP_PacketFinish;
                    }

                    while (IsValid() && GetError() == 3)
                    {
                        Int32 Length = GetDataLength();
                        if (GetDataLength() == 0)
                        {
                            Packet = new byte[128];
                            SetCommand(12);
                            SetConditionBits(2);
                            SetErrFlag(8);
                            SetFrameNumber(0);
                            SetDestinationID(DevID);
                            SetNotData();
                            SetExtraData(0);
                            Make_Packet();
                            networkStream.Write(Packet, 0, GetDataLength() + 17);
                            Packet = new byte[Client.ReceiveBufferSize];
                            System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                            networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                            continue;
                        }

                        else
                        {
                            Int32 len_record = GetDataLength() / GetExtraData();


                            Int32 point_for_read_dat = 15;
                            for (Int32 i = 0; i < GetExtraData(); i++)
                            {
                                Record record = new Record();


                                // The high nibble of byte 10 is shifted left by 28, which puts it
                                // at bits 32 to 35. For example, a user word of 0x00001234 with
                                // byte 10 equal to 0x3A gives UserID 0x300001234.
                                record.UserID = BitConverter.ToUInt32(Packet, point_for_read_dat + 4 + i * 12) | ((long)(Packet[point_for_read_dat + i * 12 + 10] & 0xF0) << 28);
                                record.EventID = Packet[point_for_read_dat + i * 12 + 8];
                                record.PreCard = Packet[point_for_read_dat + i * 12 + 9];
                                // Only the low nibble is kept, so byte 0x3A gives AccessLevel 10.
                                record.AccessLevel = Convert.ToByte(Packet[point_for_read_dat + i * 12 + 10]&(byte)0x0F);
                                record.RelayActivity = Packet[point_for_read_dat + i * 12 + 11];
                                record.dateTime = ConvertOBVIDOR2DateTimeToLocalTime(BitConverter.ToUInt32(Packet, point_for_read_dat + i * 12));
                                Records.Add(record);
                            }
                            Packet = new byte[128];
                            SetCommand(12);
                            SetConditionBits(2);
                            SetErrFlag(8);
                            SetFrameNumber(0);
                            SetDestinationID(DevID);
                            SetNotData();
                            SetExtraData(0);
                            Make_Packet();
                            networkStream.Write(Packet, 0, GetDataLength() + 17);
                            Packet = new byte[Client.ReceiveBufferSize];
                            System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                            networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                            continue;
                        }
                    }

                    ResultCode = (GP_Return)GetError();
                    Records.Sort((@record, record2) => @record.dateTime.CompareTo(record2.dateTime));
                    return true;
                }
                ResultCode = GP_Return.GP_ERR_Unknown;
                return false;

            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
            finally
            {
                try
                {
                    networkStream.Close();
                    Client.Close();
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Same download and decoding as RecoverLogs_10, but over the connection the caller
        /// supplies. The Client parameter hides the field of the same name, while the networkStream
        /// field is still overwritten with this client's stream.
        /// </summary>
        public bool RecoverLogs_10(int DevID, TcpClient Client, DateTime From, DateTime to, ref List<Record> Records, ref GP_Return ResultCode, out Exception exception)
        {
            try
            {
                System.Threading.Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();

                Records = new List<Record>();
                Int32 From11 = (Int32)ConvertTypeDateTimeToOBVIDORTime(new DateTime(From.Year, From.Month, From.Day, From.Hour, From.Minute, From.Second));
                Int32 to11 = (Int32)ConvertTypeDateTimeToOBVIDORTime(new DateTime(to.Year, to.Month, to.Day, to.Hour, to.Minute, to.Second));

                Packet = new byte[128];
                SetCommand(12);
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetExtraData(0);
                Byte[] TemPacket = new byte[8];
                Array.Copy(BitConverter.GetBytes(From11), 0, TemPacket, 0, 4);
                Array.Copy(BitConverter.GetBytes(to11), 0, TemPacket, 4, 4);
                SetData(TemPacket);
                Make_Packet();


                // The stream comes from the caller's client, so the caller must pass a connected
                // client, and the protocol state on that connection is shared with any other use
                // the caller makes of it.
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = 20000;
                networkStream.WriteTimeout = 20000;

                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    networkStream.Write(Packet, 0, GetDataLength() + 17);
                    Packet = new byte[Client.ReceiveBufferSize];
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 6)
                    {
                        ResultCode = GP_Return.GP_PacketFinish;
                    }

                    while (IsValid() && GetError() == 3)
                    {
                        Int32 Length = GetDataLength();
                        if (GetDataLength() == 0)
                        {
                            Packet = new byte[128];
                            SetCommand(12);
                            SetConditionBits(2);
                            SetErrFlag(8);
                            SetFrameNumber(0);
                            SetDestinationID(DevID);
                            SetNotData();
                            SetExtraData(0);
                            Make_Packet();
                            networkStream.Write(Packet, 0, GetDataLength() + 17);
                            Packet = new byte[Client.ReceiveBufferSize];
                            System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                            networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                            continue;
                        }

                        else
                        {
                            // As in the other download methods, a zero extra-data value with data
                            // present throws here, and the catch returns false.
                            Int32 len_record = GetDataLength() / GetExtraData();


                            Int32 point_for_read_dat = 15;
                            for (Int32 i = 0; i < GetExtraData(); i++)
                            {
                                Record record = new Record();


                                record.UserID = BitConverter.ToUInt32(Packet, point_for_read_dat + 4 + i * 12) | ((long)(Packet[point_for_read_dat + i * 12 + 10] & 0xF0) << 28);
                                record.EventID = Packet[point_for_read_dat + i * 12 + 8];
                                record.PreCard = Packet[point_for_read_dat + i * 12 + 9];
                                record.AccessLevel = Convert.ToByte(Packet[point_for_read_dat + i * 12 + 10] & (byte)0x0F);
                                record.RelayActivity = Packet[point_for_read_dat + i * 12 + 11];
                                record.dateTime = ConvertOBVIDOR2DateTimeToLocalTime(BitConverter.ToUInt32(Packet, point_for_read_dat + i * 12));
                                Records.Add(record);
                            }
                            Packet = new byte[128];
                            SetCommand(12);
                            SetConditionBits(2);
                            SetErrFlag(8);
                            SetFrameNumber(0);
                            SetDestinationID(DevID);
                            SetNotData();
                            SetExtraData(0);
                            Make_Packet();
                            networkStream.Write(Packet, 0, GetDataLength() + 17);
                            Packet = new byte[Client.ReceiveBufferSize];
                            System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                            networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                            continue;
                        }
                    }

                    // The records already collected are kept in Records on this path; on the
                    // exception path Records has still been replaced by the list built so far.
                    ResultCode = (GP_Return)GetError();
                    Records.Sort((@record, record2) => @record.dateTime.CompareTo(record2.dateTime));
                    return true;
                }
                ResultCode = GP_Return.GP_ERR_Unknown;
                return false;

            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
            finally
            {
                // Nothing is closed here; the caller stays responsible for closing the client and
                // its stream.
                try
                {
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Sends command 36 with no data and reports success when the reply is valid with error 3.
        /// Any other reply's error field is passed back as ResultCode with a false result.
        /// </summary>
        public bool Format(int DevID, String IP, UInt16 port, ref GP_Return ResultCode, out Exception exception)
        {
            try
            {
                System.Threading.Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();

                Client = new TcpClient(IP, port);
                Packet = new byte[128];
                SetCommand(36);
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetNotData();
                SetExtraData(0);
                Make_Packet();

                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;
                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    // As in GetAllLogsCount, the full buffer (128 bytes here) is written rather
                    // than the 17-byte frame.
                    networkStream.Write(Packet, 0, Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];

                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 3)
                    {
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    // A reply that is invalid still has its error field cast into ResultCode,
                    // whatever bytes were read.
                    ResultCode = (GP_Return)GetError();
                    return false;
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

            }
            catch (Exception e)
            {
                // An exception whose message contains this text is reported as success, with
                // exception set to null and the method returning true. The match is on message
                // text, so a message in another language or wording falls through to the failure
                // path.
                if (e.Message.Contains("Unable to read data from the transport connection: A connection attempt"))
                {
                    exception = null;
                    ResultCode = GP_Return.GP_SUCCESS;
                    return true;
                }

                exception = e;
                return false;
            }
            finally
            {
                try
                {
                    networkStream.Close();
                    Client.Close();
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Same request and result handling as the other Format overload, but on the caller's
        /// connection, which is left open afterwards.
        /// </summary>
        public bool Format(int DevID, TcpClient Client, ref GP_Return ResultCode, out Exception exception)
        {
            try
            {
                System.Threading.Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();

                Packet = new byte[128];
                SetCommand(36);
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetNotData();
                SetExtraData(0);
                Make_Packet();

                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;
                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    networkStream.Write(Packet, 0, Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];

                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 3)
                    {
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    ResultCode = (GP_Return)GetError();
                    return false;
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

            }
            catch (Exception e)
            {
                // The same message-text match turns this exception into a success with a null
                // exception.
                if (e.Message.Contains("Unable to read data from the transport connection: A connection attempt"))
                {
                    exception = null;
                    ResultCode = GP_Return.GP_SUCCESS;
                    return true;
                }

                exception = e;
                return false;
            }
            finally
            {
                // Empty cleanup: the caller-supplied client and its stream stay open after this
                // call.
                try
                {
                }
                catch (Exception) { }
            }
        }



    }
}
