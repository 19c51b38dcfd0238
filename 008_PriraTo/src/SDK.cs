/*
 * Exchanges fixed request and reply packets with a device over TCP. Each public method builds a
 * request in the shared Packet field through the Set... helpers and Make_Packet. It writes the
 * request to networkStream, sleeps for TimeOutBetweenSendAndRecive, reads one reply into a new
 * Packet, and accepts it only when IsValid() holds and GetError() returns 0x03. Most operations
 * come in two overloads: the IP/port one creates the connection in the Client field and closes it
 * in finally, while the TcpClient one uses the caller's connection and leaves it open. Because
 * Packet and networkStream are instance fields, calls on one SDK instance must not overlap.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Threading;

namespace PriraTo
{
        public partial class SDK
        {


            /// <summary>
            /// Build a new TcpClient and connect it to the provided IP Address and port. 
            /// </summary>
            /// <param name="DevID">Device Id</param>
            /// <param name="IP">IPAddress of Device</param>
            /// <param name="port">Port Number of Device</param>
            /// <param name="DeviceType">Device type</param>
            /// <param name="DeviceName">Device name</param>
            /// <param name="ResultCode">Result are success</param>
            /// <param name="exception">Result are fail</param>
            /// <returns>true if success process</returns>
            public bool TestConnection(int DevID, string IP, ushort port, ref byte DeviceType, ref byte DeviceName, ref GP_Return ResultCode, out Exception exception)
            {

                // Connecting in the TcpClient constructor, writing, and a Read that exceeds
                // ReadTimeout all happen inside this try. A failure therefore comes back as a
                // false return with the exception in the out parameter, instead of being thrown to
                // the caller.
                try
                {
                    // Each call waits StartTimeOut before it opens or uses the connection, so this
                    // delay is added to the call's duration even when the device answers at once.
                    Thread.Sleep(StartTimeOut);

                    // Only the success branch overwrites ResultCode, so every other exit,
                    // including an exception thrown after this line, leaves GP_ERR_Unknown.
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    // The out parameter must be assigned on every path. On success the caller
                    // receives this empty Exception rather than null, so callers should test the
                    // return value, not exception == null.
                    exception = new Exception();

                    // Replaces the Client field with a new connection. The constructor resolves IP
                    // and connects synchronously; an unreachable device makes it throw a
                    // SocketException, which lands in the catch.
                    Client = new TcpClient(IP, port);

                    // Packet is reset to 128 zero bytes before the request is built, so no bytes
                    // from the previous reply remain in the array that is written.
                    Packet = new byte[128];

                    // The setters run before Make_Packet, which is the last step before the stream
                    // is opened. The same sequence builds the request in every method here; only
                    // the command code and the data or extra-data values change.
                    SetCommand(13);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(0);
                    Make_Packet();

                    // networkStream is an instance field, not a local; the finally block reaches
                    // the stream through it.
                    networkStream = Client.GetStream();
                    // With these timeouts, a device that never answers makes Read throw an
                    // IOException after ReadTimeout milliseconds instead of blocking forever, and
                    // the catch turns that into a false return.
                    networkStream.ReadTimeout = ReadTimeout;
                    networkStream.WriteTimeout = WriteTimeout;

                    // Both properties are read, because the non-short-circuit & is used. If either
                    // is false, the request is never sent and the method fails without an
                    // exception.
                    if ((networkStream.CanWrite) & (networkStream.CanRead))
                    {

                        // Only the first 17 bytes of Packet are sent. SetDate sends
                        // GetDataLength() plus the same 17, while most other methods send the
                        // whole Packet array.
                        networkStream.Write(Packet, 0, 17);

                        // Gives the device time to answer before the single Read below.
                        Thread.Sleep(TimeOutBetweenSendAndRecive);

                        // The reply goes into a new array sized to the socket's receive buffer,
                        // replacing the request. Bytes past what the device sends stay zero, and
                        // IsValid and the getters are called only after this assignment.
                        Packet = new byte[Client.ReceiveBufferSize];
                        // A single Read fills Packet from offset 0 with whatever has arrived, up
                        // to ReceiveBufferSize bytes. The byte count it returns is not kept.
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        // Success needs both conditions. Because && short-circuits, GetError is
                        // not called when IsValid rejects the reply.
                        if (IsValid() && GetError() == 0x03)
                        {

                            // The extra-data value is split in two. The cast keeps its low byte as
                            // DeviceType, and the shift keeps the next byte as DeviceName. For
                            // example, 0x0502 gives DeviceType 0x02 and DeviceName 0x05; any
                            // higher bytes are dropped.
                            DeviceType = (byte)(GetExtraData());
                            DeviceName = (byte)(GetExtraData() >> 8);

                            // Only this branch reports success, and DeviceType and DeviceName
                            // change only here. On any failure, the ref values the caller passed
                            // in stay as they were.
                            ResultCode = GP_Return.GP_SUCCESS;

                            return true;
                        }
                        else
                        {
                            // A reply that fails IsValid or carries another error value is a
                            // failure without an exception, so exception stays the empty Exception
                            // set above.
                            ResultCode = GP_Return.GP_ERR_Unknown;
                            return false;
                        }
                    }
                    else
                    {
                        // Reached when the stream cannot both read and write; nothing was sent.
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        return false;
                    }
                }
                catch (Exception err)
                {
                    // Any exception is handed back, whether it came from connecting, building the
                    // request, writing or reading. ResultCode keeps GP_ERR_Unknown, unless the
                    // first Sleep threw before ResultCode was assigned, in which case the caller's
                    // value is untouched.
                    exception = err;
                    return false;
                }
                finally
                {
                    // The inner try swallows errors from closing, because an exception leaving
                    // finally would replace the value already being returned. For example, if the
                    // constructor failed on the first call, the fields are still null, and closing
                    // them throws here.
                    try
                    {
                        // Closes the stream and then the connection this overload created. This
                        // runs on every exit, success included.
                        networkStream.Close();
                        Client.Close();
                    }
                    catch (Exception) { }
                }
            }
            /// <summary>
            /// Build a new TcpClient and connect it to the provided IP Address and port. 
            /// </summary>
            /// <param name="DevID">Device Id</param>
            /// <param name="Client">TcpClient of Device</param>
            /// <param name="DeviceType">Device type</param>
            /// <param name="DeviceName">Device name</param>
            /// <param name="ResultCode">Result are success</param>
            /// <param name="exception">Result are fail</param>
            /// <returns>true if success process</returns>
            public bool TestConnection(int DevID, TcpClient Client, ref byte DeviceType, ref byte DeviceName, ref GP_Return ResultCode, out Exception exception)
            {

                // Same exchange as the IP overload, except that Client here is the parameter,
                // which hides the Client field. The caller connects it beforehand and keeps
                // ownership of it.
                try
                {
                    // The StartTimeOut pause applies even though no connection is opened.
                    Thread.Sleep(StartTimeOut);

                    ResultCode = GP_Return.GP_ERR_Unknown;
                    exception = new Exception();

                    // There is no connect step: Packet is reset and the request is built directly
                    // on the caller's connection.
                    Packet = new byte[128];

                    SetCommand(13);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(0);
                    Make_Packet();

                    // GetStream throws InvalidOperationException when the caller's client is not
                    // connected, and that exception reaches the catch. The stream is still stored
                    // in the shared networkStream field.
                    networkStream = Client.GetStream();
                    networkStream.ReadTimeout = ReadTimeout;
                    networkStream.WriteTimeout = WriteTimeout;

                    if ((networkStream.CanWrite) & (networkStream.CanRead))
                    {

                        // Sends the same 17 bytes as the IP overload.
                        networkStream.Write(Packet, 0, 17);

                        Thread.Sleep(TimeOutBetweenSendAndRecive);

                        Packet = new byte[Client.ReceiveBufferSize];
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        if (IsValid() && GetError() == 0x03)
                        {

                            // Same split as the IP overload: extra data 0x0A01 yields DeviceType
                            // 0x01 and DeviceName 0x0A.
                            DeviceType = (byte)(GetExtraData());
                            DeviceName = (byte)(GetExtraData() >> 8);

                            ResultCode = GP_Return.GP_SUCCESS;

                            return true;
                        }
                        else
                        {
                            // Validation failure returns false, with exception left as the empty
                            // Exception.
                            ResultCode = GP_Return.GP_ERR_Unknown;
                            return false;
                        }
                    }
                    else
                    {
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        return false;
                    }
                }
                catch (Exception err)
                {
                    exception = err;
                    return false;
                }
                finally
                {
                    // Nothing is closed here. The stream and the connection belong to the caller's
                    // TcpClient and stay open for further calls.
                    try
                    {
                    }
                    catch (Exception) { }
                }
            }


            /// <summary>
            /// Get the current time from the device. 
            /// </summary>
            /// <param name="DevID">(ushort)Device Id</param>
            /// <param name="IP">IPAddress of Device</param>
            /// <param name="port">Port Number of Device</param>
            /// <param name="time">Time format</param>
            /// <param name="ResultCode">Result are success</param>
            /// <param name="exception">Result are fail</param>
            /// <returns>true if success process</returns>
            public bool GetTime(int DevID, string IP, ushort port, ref DateTime time, ref GP_Return ResultCode, out Exception exception)
            {

                // Follows the same request and reply sequence as TestConnection, but decodes a
                // time of day from the reply.
                try
                {
                    Thread.Sleep(StartTimeOut);

                    ResultCode = GP_Return.GP_ERR_Unknown;
                    exception = new Exception();

                    Client = new TcpClient(IP, port);

                    Packet = new byte[128];

                    // Command 3, with no data and extra data 0, forms the time request.
                    SetCommand(3);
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

                    if ((networkStream.CanWrite) & (networkStream.CanRead))
                    {
                        // Unlike TestConnection, the whole Packet array is written, not just 17
                        // bytes.
                        networkStream.Write(Packet, 0, Packet.Length);

                        Thread.Sleep(TimeOutBetweenSendAndRecive);

                        Packet = new byte[Client.ReceiveBufferSize];
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        if (IsValid() && GetError() == 0x03)
                        {
                            byte[] x = new byte[16];
                            byte[] t = new byte[4];

                            // Reads the time of day from three reply bytes: hour at offset 12,
                            // minute at 11, second at 10. For example, bytes 10 to 12 holding 30,
                            // 15, 9 give 09:15:30. The date part is fixed at 1 January 2000, so
                            // only TimeOfDay carries information. An hour above 23, or a minute or
                            // second above 59, makes the DateTime constructor throw
                            // ArgumentOutOfRangeException, and the call returns false through the
                            // catch.
                            time = new DateTime(2000, 1, 1, Packet[12], Packet[11], Packet[10]);
                           
                            // time is changed only on this branch; a rejected value throws before
                            // the assignment, leaving the caller's value unchanged.
                            ResultCode = GP_Return.GP_SUCCESS;
                            return true;
                        }
                        else
                        {
                            ResultCode = GP_Return.GP_ERR_Unknown;
                            return false;
                        }
                    }
                    else
                    {
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        return false;
                    }
                }
                catch (Exception err)
                {
                    // This also covers an out-of-range time rejected by the DateTime constructor.
                    exception = err;
                    return false;
                }
                finally
                {
                    try
                    {
                        // Closes the stream and the connection this overload opened.
                        networkStream.Close();
                        Client.Close();
                    }
                    catch (Exception) { }
                }
            }
            /// <summary>
            /// Get the current time from the device. 
            /// </summary>
            /// <param name="DevID">(ushort)Device Id</param>
            /// <param name="Client">TcpClient of Device</param>
            /// <param name="time">Time format</param>
            /// <param name="ResultCode">Result are success</param>
            /// <param name="exception">Result are fail</param>
            /// <returns>true if success process</returns>
            public bool GetTime(int DevID, TcpClient Client, ref DateTime time, ref GP_Return ResultCode, out Exception exception)
            {
                // Same request and decoding as the IP overload, over the connection the caller
                // supplies.
                try
                {
                    // Waits StartTimeOut first, as the IP overload does.
                    Thread.Sleep(StartTimeOut);

                    ResultCode = GP_Return.GP_ERR_Unknown;
                    exception = new Exception();

                    Packet = new byte[128];

                    // The same command 3 request as the IP overload.
                    SetCommand(3);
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

                    if ((networkStream.CanWrite) & (networkStream.CanRead))
                    {
                        // Writes the whole Packet array.
                        networkStream.Write(Packet, 0, Packet.Length);

                        Thread.Sleep(TimeOutBetweenSendAndRecive);

                        Packet = new byte[Client.ReceiveBufferSize];
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        if (IsValid() && GetError() == 0x03)
                        {
                            byte[] x = new byte[16];
                            byte[] t = new byte[4];

                            // Same layout: with 23, 0, 0 at offsets 12, 11, 10, the result is
                            // 23:00:00 on 1 January 2000.
                            time = new DateTime(2000, 1, 1, Packet[12], Packet[11], Packet[10]);

                            ResultCode = GP_Return.GP_SUCCESS;
                            return true;
                        }
                        else
                        {
                            // Validation failure: time stays untouched and false is returned.
                            ResultCode = GP_Return.GP_ERR_Unknown;
                            return false;
                        }
                    }
                    else
                    {
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        return false;
                    }
                }
                catch (Exception err)
                {
                    exception = err;
                    return false;
                }
                finally
                {
                    // The caller's connection is left open.
                    try
                    {
                    }
                    catch (Exception) { }
                }
            }



            /// <summary>
            /// Set the time on the device. 
            /// </summary>
            /// <param name="DevID">(ushort)Device Id</param>
            /// <param name="IP">IPAddress of Device</param>
            /// <param name="port">Port Number of Device</param>
            /// <param name="time">Time format</param>
            /// <param name="ResultCode">Result are success</param>
            /// <param name="exception">Result are fail</param>
            /// <returns>true if success process</returns>
            public bool SetTime(int DevID, string IP, ushort port, DateTime time, ref GP_Return ResultCode, out Exception exception)
            {

                try
                {
                    // The usual StartTimeOut pause before connecting.
                    Thread.Sleep(StartTimeOut);

                    ResultCode = GP_Return.GP_ERR_Unknown;
                    exception = new Exception();

                    Client = new TcpClient(IP, port);

                    Packet = new byte[128];

                    // Command 1 carries the new time. SetNotData is still called, and the time
                    // goes out through SetExtraData below.
                    SetCommand(1);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();

                    // Six bytes are allocated, but only the first three are filled; the rest stay
                    // zero.
                    byte[] data = new byte[6];
                    // The 24-hour "HHmmss" format gives two digits per field, so fixed substrings
                    // pick each part. For 09:15:30, S is "091530", giving data[0] = 30 (seconds),
                    // data[1] = 15 (minutes) and data[2] = 9 (hours). This is the same second,
                    // minute, hour order that GetTime reads from reply offsets 10 to 12. The date
                    // part of time is not sent.
                    String S = time.ToString("HHmmss");
                    data[0] = Convert.ToByte(S.Substring(4, 2));
                    data[1] = Convert.ToByte(S.Substring(2, 2));
                    data[2] = Convert.ToByte(S.Substring(0, 2));
                    // Uses the byte-array overload of SetExtraData, not the int overload used by
                    // the request-only methods.
                    SetExtraData(data);

                    Make_Packet();

                    networkStream = Client.GetStream();
                    networkStream.ReadTimeout = ReadTimeout;
                    networkStream.WriteTimeout = WriteTimeout;

                    if ((networkStream.CanWrite) & (networkStream.CanRead))
                    {
                        // Writes the whole Packet array.
                        networkStream.Write(Packet, 0, Packet.Length);

                        Thread.Sleep(TimeOutBetweenSendAndRecive);

                        Packet = new byte[Client.ReceiveBufferSize];
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        // Success needs only the validation and error check; nothing else in the
                        // reply is read.
                        if (IsValid() && GetError() == 0x03)
                        {
                            ResultCode = GP_Return.GP_SUCCESS;
                            return true;
                        }
                        else
                        {
                            ResultCode = GP_Return.GP_ERR_Unknown;
                            return false;
                        }
                    }
                    else
                    {
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        return false;
                    }
                }
                catch (Exception err)
                {
                    // An exception during formatting, connecting or the exchange reaches the
                    // caller here.
                    exception = err;
                    return false;
                }
                finally
                {
                    try
                    {
                        // Closes the stream and the connection this overload opened.
                        networkStream.Close();
                        Client.Close();
                    }
                    catch (Exception) { }
                }
            }
            /// <summary>
            /// Set the time on the device. 
            /// </summary>
            /// <param name="DevID">(ushort)Device Id</param>
            /// <param name="Client">TcpClient of Device</param>
            /// <param name="time">Time format</param>
            /// <param name="ResultCode">Result are success</param>
            /// <param name="exception">Result are fail</param>
            /// <returns>true if success process</returns>
            public bool SetTime(int DevID, TcpClient Client, DateTime time, ref GP_Return ResultCode, out Exception exception)
            {
                // Same as the IP overload, but over the caller's connection.
                try
                {
                    Thread.Sleep(StartTimeOut);

                    ResultCode = GP_Return.GP_ERR_Unknown;
                    exception = new Exception();

                    Packet = new byte[128];

                    // Same command 1 request.
                    SetCommand(1);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();

                    // Same three-byte layout of seconds, minutes, hours: 23:59:07 formats as
                    // "235907" and becomes 7, 59, 23.
                    byte[] data = new byte[6];
                    String S = time.ToString("HHmmss");
                    data[0] = Convert.ToByte(S.Substring(4, 2));
                    data[1] = Convert.ToByte(S.Substring(2, 2));
                    data[2] = Convert.ToByte(S.Substring(0, 2));
                    SetExtraData(data);

                    Make_Packet();

                    networkStream = Client.GetStream();
                    networkStream.ReadTimeout = ReadTimeout;
                    networkStream.WriteTimeout = WriteTimeout;

                    if ((networkStream.CanWrite) & (networkStream.CanRead))
                    {
                        // Writes the whole Packet array.
                        networkStream.Write(Packet, 0, Packet.Length);

                        Thread.Sleep(TimeOutBetweenSendAndRecive);

                        Packet = new byte[Client.ReceiveBufferSize];
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        // Same acceptance test as the IP overload.
                        if (IsValid() && GetError() == 0x03)
                        {
                            ResultCode = GP_Return.GP_SUCCESS;
                            return true;
                        }
                        else
                        {
                            ResultCode = GP_Return.GP_ERR_Unknown;
                            return false;
                        }
                    }
                    else
                    {
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        return false;
                    }
                }
                catch (Exception err)
                {
                    exception = err;
                    return false;
                }
                finally
                {
                    // Leaves the caller's connection open.
                    try
                    {
                    }
                    catch (Exception) { }
                }
            }



            /// <summary>
            /// Get Date from device. 
            /// </summary>
            /// <param name="DevID">(ushort)Device Id</param>
            /// <param name="IP">IPAddress of Device</param>
            /// <param name="port">Port Number of Device</param>
            /// <param name="Date">Date format</param>
            /// <param name="ResultCode">Result are success</param>
            /// <param name="exception">Result are fail</param>
            /// <returns>true if success process</returns>
            public bool GetDate(int DevID, string IP, ushort port, ref DateTime Date, ref GP_Return ResultCode, out Exception exception)
            {
                try
                {
                    // The usual StartTimeOut pause before connecting.
                    Thread.Sleep(StartTimeOut);

                    ResultCode = GP_Return.GP_ERR_Unknown;
                    exception = new Exception();

                    Client = new TcpClient(IP, port);

                    Packet = new byte[128];

                    // Command 4 requests the date; no data is sent, and the extra data is 0.
                    SetCommand(4);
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

                    if ((networkStream.CanWrite) & (networkStream.CanRead))
                    {
                        // Writes the whole Packet array.
                        networkStream.Write(Packet, 0, Packet.Length);

                        Thread.Sleep(TimeOutBetweenSendAndRecive);

                        Packet = new byte[Client.ReceiveBufferSize];
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        if (IsValid() && GetError() == 0x03)
                        {
                            byte[] x = new byte[16];
                            byte[] t = new byte[4];

                            // Reads the year as a signed 16-bit value from offsets 12 and 13.
                            // BitConverter uses the host's byte order, so on a little-endian host
                            // offset 12 is the low byte: 0xE8, 0x07 gives 2024. This is the same
                            // low-then-high order in which SetDate packs the year.
                            int y = BitConverter.ToInt16(Packet, 12);
                           

                            // Month from offset 11.
                            int z = Packet[11];
                         
                            // Day of month from offset 10.
                            int k = Packet[10];
                       
                            // Years above 2045 are replaced with 2045, and months above 12 with
                            // 12, before the DateTime is built.
                            if (y > 2045)
                                y = 2045;
                            if (z > 12)
                                z = 12;
                            if (k > 31)
                                k = 30;

                            // Values the clamps do not cover still throw in the DateTime
                            // constructor and end in the catch. Examples are year 0, a negative
                            // year from a 16-bit value above 32767, month 0, day 0, or a day past
                            // the end of the month such as 31 in April. The time part is always
                            // midnight.
                            Date = new DateTime(y, z, k, 0, 0, 0);
                            
                            // Date is changed only on this branch.
                            ResultCode = GP_Return.GP_SUCCESS;
                            return true;
                        }
                        else
                        {
                            ResultCode = GP_Return.GP_ERR_Unknown;
                            return false;
                        }
                    }
                    else
                    {
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        return false;
                    }
                }
                catch (Exception err)
                {
                    exception = err;
                    return false;
                }
                finally
                {
                    try
                    {
                        // Closes the stream and the connection this overload opened.
                        networkStream.Close();
                        Client.Close();
                    }
                    catch (Exception) { }
                }
            }
            /// <summary>
            /// Get Date from device. 
            /// </summary>
            /// <param name="DevID">(ushort)Device Id</param>
            /// <param name="Client">TcpClient of Device</param>
            /// <param name="Date">Date format</param>
            /// <param name="ResultCode">Result are success</param>
            /// <param name="exception">Result are fail</param>
            /// <returns>true if success process</returns>
            public bool GetDate(int DevID, TcpClient Client, ref DateTime Date, ref GP_Return ResultCode, out Exception exception)
            {

                // Same date request and decoding as the IP overload, over the caller's connection.
                try
                {
                    Thread.Sleep(StartTimeOut);

                    ResultCode = GP_Return.GP_ERR_Unknown;
                    exception = new Exception();

                    Packet = new byte[128];

                    // The same command 4 request.
                    SetCommand(4);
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

                    if ((networkStream.CanWrite) & (networkStream.CanRead))
                    {
                        networkStream.Write(Packet, 0, Packet.Length);

                        Thread.Sleep(TimeOutBetweenSendAndRecive);

                        Packet = new byte[Client.ReceiveBufferSize];
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        if (IsValid() && GetError() == 0x03)
                        {
                            byte[] x = new byte[16];
                            byte[] t = new byte[4];

                            // Year from offsets 12 and 13 in host byte order; 0xE9, 0x07 on a
                            // little-endian host is 2025.
                            int y = BitConverter.ToInt16(Packet, 12);
                       

                            int z = Packet[11];
                     
                            int k = Packet[10];
                       
                            // Example: a reply with year 2050 and month 13 is turned into year
                            // 2045 and month 12 before construction.
                            if (y > 2045)
                                y = 2045;
                            if (z > 12)
                                z = 12;
                            if (k > 31)
                                k = 30;

                            // Builds midnight on the decoded date. An invalid combination throws,
                            // and the call returns false through the catch.
                            Date = new DateTime(y, z, k, 0, 0, 0);
                         
                            ResultCode = GP_Return.GP_SUCCESS;
                            return true;
                        }
                        else
                        {
                            ResultCode = GP_Return.GP_ERR_Unknown;
                            return false;
                        }
                    }
                    else
                    {
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        return false;
                    }
                }
                catch (Exception err)
                {
                    exception = err;
                    return false;
                }
                finally
                {
                    // The caller's connection remains open.
                    try
                    {
                    }
                    catch (Exception) { }
                }
            }


            /// <summary>
            /// Set Date on Device. 
            /// </summary>
            /// <param name="DevID">(ushort)Device Id</param>
            /// <param name="IP">IPAddress of Device</param>
            /// <param name="port">Port Number of Device</param>
            /// <param name="Date">Date format</param>
            /// <param name="ResultCode">Result are success</param>
            /// <param name="exception">Result are fail</param>
            /// <returns>true if success process</returns>
            public bool SetDate(int DevID, string IP, ushort port, DateTime Date, ref GP_Return ResultCode, out Exception exception)
            {

                try
                {
                    // The usual StartTimeOut pause before connecting.
                    Thread.Sleep(StartTimeOut);

                    ResultCode = GP_Return.GP_ERR_Unknown;
                    exception = new Exception();

                    Client = new TcpClient(IP, port);

                    Packet = new byte[128];

                    // Command 2 carries the date in the data bytes set below.
                    SetCommand(2);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();

                    // Packs four bytes: day, month, then the year low byte first. For 15 March
                    // 2024 this gives 15, 3, 232 (2024 % 256) and 7 (2024 / 256). DateTime years
                    // stop at 9999, so the high byte is at most 39 and Convert.ToByte cannot
                    // overflow.
                    byte[] data = new byte[4];
                    data[0] = Convert.ToByte(Date.Day);

                    data[1] = Convert.ToByte(Date.Month);

                    data[2] = Convert.ToByte(Date.Year % 256);

                    data[3] = Convert.ToByte(Date.Year / 256);

                    // The time of day in Date is not sent.
                    SetExtraData(data);

                    Make_Packet();

                    networkStream = Client.GetStream();
                    networkStream.ReadTimeout = ReadTimeout;
                    networkStream.WriteTimeout = WriteTimeout;

                    if ((networkStream.CanWrite) & (networkStream.CanRead))
                    {
                        // Writes the fixed 17 bytes plus GetDataLength(), not the whole array.
                        networkStream.Write(Packet, 0, GetDataLength() + 17);

                        Thread.Sleep(TimeOutBetweenSendAndRecive);

                        Packet = new byte[Client.ReceiveBufferSize];
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        // Same acceptance test as the other methods.
                        if (IsValid() && GetError() == 0x03)
                        {
                            ResultCode = GP_Return.GP_SUCCESS;
                            return true;
                        }
                        else
                        {
                            ResultCode = GP_Return.GP_ERR_Unknown;
                            return false;
                        }
                    }
                    else
                    {
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        return false;
                    }
                }
                catch (Exception err)
                {
                    exception = err;
                    return false;
                }
                finally
                {
                    try
                    {
                        // Closes the stream and the connection this overload opened.
                        networkStream.Close();
                        Client.Close();
                    }
                    catch (Exception) { }
                }
            }
            /// <summary>
            /// Set Date on Device. 
            /// </summary>
            /// <param name="DevID">(ushort)Device Id</param>
            /// <param name="Client">TcpClient of Device</param>
            /// <param name="Date">Date format</param>
            /// <param name="ResultCode">Result are success</param>
            /// <param name="exception">Result are fail</param>
            /// <returns>true if success process</returns>
            public bool SetDate(int DevID, TcpClient Client, DateTime Date, ref GP_Return ResultCode, out Exception exception)
            {
                // Same as the IP overload, over the caller's connection.
                try
                {
                    Thread.Sleep(StartTimeOut);

                    ResultCode = GP_Return.GP_ERR_Unknown;
                    exception = new Exception();

                    Packet = new byte[128];

                    SetCommand(2);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();

                    // Same four-byte layout: 1 January 2000 becomes 1, 1, 208, 7, since 2000 = 7 ×
                    // 256 + 208.
                    byte[] data = new byte[4];
                    data[0] = Convert.ToByte(Date.Day);

                    data[1] = Convert.ToByte(Date.Month);

                    data[2] = Convert.ToByte(Date.Year % 256);

                    data[3] = Convert.ToByte(Date.Year / 256);

                    SetExtraData(data);

                    Make_Packet();

                    networkStream = Client.GetStream();
                    networkStream.ReadTimeout = ReadTimeout;
                    networkStream.WriteTimeout = WriteTimeout;

                    if ((networkStream.CanWrite) & (networkStream.CanRead))
                    {
                        // Same length rule as the IP overload: 17 plus GetDataLength().
                        networkStream.Write(Packet, 0, GetDataLength() + 17);

                        Thread.Sleep(TimeOutBetweenSendAndRecive);

                        Packet = new byte[Client.ReceiveBufferSize];
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        // Same acceptance test.
                        if (IsValid() && GetError() == 0x03)
                        {
                            ResultCode = GP_Return.GP_SUCCESS;
                            return true;
                        }
                        else
                        {
                            ResultCode = GP_Return.GP_ERR_Unknown;
                            return false;
                        }
                    }
                    else
                    {
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        return false;
                    }
                }
                catch (Exception err)
                {
                    exception = err;
                    return false;
                }
                finally
                {
                    // The caller's connection remains open.
                    try
                    {
                    }
                    catch (Exception) { }
                }
            }


            /// <summary>
            /// Disables Device. 
            /// </summary>
            /// <param name="DevID">(ushort)Device Id</param>
            /// <param name="IP">IPAddress of Device</param>
            /// <param name="port">Port Number of Device</param>
            /// <param name="timeout">indicates the time during which the device is disabled.Not Supported</param>
            /// <param name="ResultCode">Result are success</param>
            /// <param name="exception">Result are fail</param>
            /// <returns>true if success process</returns>
            public bool DisablePeripheral(int DevID, string IP, ushort port, int timeout, ref GP_Return ResultCode, out Exception exception)
            {

                // Unlike the time and date methods, there is no StartTimeOut pause before
                // connecting; the pause comes in finally, after the connection is closed.
                try
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    exception = new Exception();

                    Client = new TcpClient(IP, port);

                    Packet = new byte[128];

                    // Command 28; the caller's timeout becomes the extra-data value.
                    SetCommand(28);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    // timeout goes into the request unchanged; no range check is made here.
                    SetExtraData(timeout);
                    Make_Packet();

                    networkStream = Client.GetStream();
                    networkStream.ReadTimeout = ReadTimeout;
                    networkStream.WriteTimeout = WriteTimeout;

                    if ((networkStream.CanWrite) & (networkStream.CanRead))
                    {
                        // Writes the whole Packet array.
                        networkStream.Write(Packet, 0, Packet.Length);

                        Thread.Sleep(TimeOutBetweenSendAndRecive);

                        Packet = new byte[Client.ReceiveBufferSize];
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        // Same acceptance test as the other methods.
                        if (IsValid() && GetError() == 0x03)
                        {
                            ResultCode = GP_Return.GP_SUCCESS;
                            return true;
                        }
                        else
                        {
                            ResultCode = GP_Return.GP_ERR_Unknown;
                            return false;
                        }
                    }
                    else
                    {
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        return false;
                    }
                }
                catch (Exception err)
                {
                    exception = err;
                    return false;
                }
                finally
                {
                    try
                    {
                        // Closes the stream and the connection before the pause, so the socket is
                        // already released while the method waits.
                        networkStream.Close();
                        Client.Close();

                        // Every exit, success or failure, waits StartTimeOut before returning. If
                        // Sleep throws here, the inner catch swallows it.
                        Thread.Sleep(StartTimeOut);
                    }
                    catch (Exception) { }
                }
            }
            /// <summary>
            /// Disables Device. 
            /// </summary>
            /// <param name="DevID">(ushort)Device Id</param>
            /// <param name="Client">TcpClient of Device</param>
            /// <param name="timeout">indicates the time during which the device is disabled.Not Supported</param>
            /// <param name="ResultCode">Result are success</param>
            /// <param name="exception">Result are fail</param>
            /// <returns>true if success process</returns>
            public bool DisablePeripheral(int DevID, TcpClient Client, int timeout, ref GP_Return ResultCode, out Exception exception)
            {

                // Same as the IP overload, on the caller's connection; there is no pause at the
                // start.
                try
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    exception = new Exception();

                    Packet = new byte[128];

                    SetCommand(28);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    // Passes timeout unchanged, as the IP overload does.
                    SetExtraData(timeout);
                    Make_Packet();

                    networkStream = Client.GetStream();
                    networkStream.ReadTimeout = ReadTimeout;
                    networkStream.WriteTimeout = WriteTimeout;

                    if ((networkStream.CanWrite) & (networkStream.CanRead))
                    {
                        // Writes the whole Packet array.
                        networkStream.Write(Packet, 0, Packet.Length);

                        Thread.Sleep(TimeOutBetweenSendAndRecive);

                        Packet = new byte[Client.ReceiveBufferSize];
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        if (IsValid() && GetError() == 0x03)
                        {
                            ResultCode = GP_Return.GP_SUCCESS;
                            return true;
                        }
                        else
                        {
                            ResultCode = GP_Return.GP_ERR_Unknown;
                            return false;
                        }
                    }
                    else
                    {
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        return false;
                    }
                }
                catch (Exception err)
                {
                    exception = err;
                    return false;
                }
                finally
                {
                    try
                    {
                        // Still waits StartTimeOut on every exit, but leaves the caller's
                        // connection open.
                        Thread.Sleep(StartTimeOut);
                    }
                    catch (Exception) { }
                }
            }


            /// <summary>
            /// Enables Device. 
            /// </summary>
            /// <param name="DevID">(ushort)Device Id</param>
            /// <param name="IP">IPAddress of Device</param>
            /// <param name="port">Port Number of Device</param>
            /// <param name="ResultCode">Result are success</param>
            /// <param name="exception">Result are fail</param>
            /// <returns>true if success process</returns>
            public bool EnablePeripheral(int DevID, string IP, ushort port, ref GP_Return ResultCode, out Exception exception)
            {

                // Mirrors DisablePeripheral: no pause before connecting, and a pause after
                // closing.
                try
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    exception = new Exception();

                    Client = new TcpClient(IP, port);

                    Packet = new byte[128];

                    // Command 7 with extra data 0; this method takes no timeout argument.
                    SetCommand(7);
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

                    if ((networkStream.CanWrite) & (networkStream.CanRead))
                    {
                        // Writes the whole Packet array.
                        networkStream.Write(Packet, 0, Packet.Length);

                        Thread.Sleep(TimeOutBetweenSendAndRecive);

                        Packet = new byte[Client.ReceiveBufferSize];
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        // Same acceptance test.
                        if (IsValid() && GetError() == 0x03)
                        {
                            ResultCode = GP_Return.GP_SUCCESS;
                            return true;
                        }
                        else
                        {
                            ResultCode = GP_Return.GP_ERR_Unknown;
                            return false;
                        }
                    }
                    else
                    {
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        return false;
                    }
                }
                catch (Exception err)
                {
                    exception = err;
                    return false;
                }
                finally
                {
                    try
                    {
                        // Closes the stream and the connection before the closing pause.
                        networkStream.Close();
                        Client.Close();

                        // Delays every return by StartTimeOut, as DisablePeripheral does.
                        Thread.Sleep(StartTimeOut);
                    }
                    catch (Exception) { }
                }
            }
            /// <summary>
            /// Enables Device. 
            /// </summary>
            /// <param name="DevID">(ushort)Device Id</param>
            /// <param name="Client">TcpClient of Device</param>
            /// <param name="ResultCode">Result are success</param>
            /// <param name="exception">Result are fail</param>
            /// <returns>true if success process</returns>
            public bool EnablePeripheral(int DevID, TcpClient Client, ref GP_Return ResultCode, out Exception exception)
            {

                // Same as the IP overload, on the caller's connection; there is no pause at the
                // start.
                try
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    exception = new Exception();

                    Packet = new byte[128];

                    // The same command 7 request.
                    SetCommand(7);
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

                    if ((networkStream.CanWrite) & (networkStream.CanRead))
                    {
                        networkStream.Write(Packet, 0, Packet.Length);

                        Thread.Sleep(TimeOutBetweenSendAndRecive);

                        Packet = new byte[Client.ReceiveBufferSize];
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        // Same acceptance test.
                        if (IsValid() && GetError() == 0x03)
                        {
                            ResultCode = GP_Return.GP_SUCCESS;
                            return true;
                        }
                        else
                        {
                            ResultCode = GP_Return.GP_ERR_Unknown;
                            return false;
                        }
                    }
                    else
                    {
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        return false;
                    }
                }
                catch (Exception err)
                {
                    exception = err;
                    return false;
                }
                finally
                {
                    try
                    {
                        // Waits StartTimeOut on every exit and leaves the caller's connection
                        // open.
                        Thread.Sleep(StartTimeOut);
                    }
                    catch (Exception) { }
                }
            }



            /// <summary>
            /// Show a message on device. 
            /// </summary>
            /// <param name="DevID">(ushort)Device Id</param>
            /// <param name="IP">IPAddress of Device</param>
            /// <param name="port">Port Number of Device</param>
            /// <param name="message">Message to be displayed</param>
            /// <param name="KindMsg">Kid of massage</param>
            /// <param name="shMsgAct">ShowMessageAction</param>
            /// <param name="ResultCode">Result are success</param>
            /// <param name="exception">Result are fail</param>
            /// <returns>true if success process</returns>
            public bool ShowMessage(int DevID, string IP, ushort port, string message, KindMessage KindMsg, ShowMessageAction shMsgAct, ref GP_Return ResultCode, out Exception exception)
            {
                try
                {
                    // The usual StartTimeOut pause before connecting.
                    Thread.Sleep(StartTimeOut);

                    ResultCode = GP_Return.GP_ERR_Unknown;
                    exception = new Exception();

                    Client = new TcpClient(IP, port);

                    Packet = new byte[128];

                    // Command 24: the message text becomes the data, and the message kind the
                    // extra-data value.
                    SetCommand(24);

                    // The condition bits depend on the display action: 2 for SMA_Temporarily, 66
                    // for SMA_Fixed, and 34 for any other value. 66 and 34 are 2 with one more bit
                    // set (64 or 32), so the three requests differ only in that bit.
                    if (shMsgAct == ShowMessageAction.SMA_Temporarily)
                        SetConditionBits(2);
                    else if (shMsgAct == ShowMessageAction.SMA_Fixed)
                        SetConditionBits(66);
                    else
                        SetConditionBits(34);

                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);

                    // Encodes the message with Encoding.Default, which is the system code page on
                    // .NET Framework and UTF-8 on .NET Core and later. The bytes sent for
                    // non-ASCII text therefore depend on the runtime.
                    SetData(Encoding.Default.GetBytes(message));
                    // The enum's underlying integer is sent as the extra data.
                    SetExtraData((int)KindMsg);
                    Make_Packet();

                    networkStream = Client.GetStream();
                    networkStream.ReadTimeout = ReadTimeout;
                    networkStream.WriteTimeout = WriteTimeout;

                    if ((networkStream.CanWrite) & (networkStream.CanRead))
                    {
                        // Writes the whole Packet array.
                        networkStream.Write(Packet, 0, Packet.Length);

                        Thread.Sleep(TimeOutBetweenSendAndRecive);

                        Packet = new byte[Client.ReceiveBufferSize];
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        // Same acceptance test; nothing else in the reply is read.
                        if (IsValid() && GetError() == 0x03)
                        {
                            ResultCode = GP_Return.GP_SUCCESS;
                            return true;
                        }
                        else
                        {
                            ResultCode = GP_Return.GP_ERR_Unknown;
                            return false;
                        }
                    }
                    else
                    {
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        return false;
                    }
                }
                catch (Exception err)
                {
                    exception = err;
                    return false;
                }
                finally
                {
                    try
                    {
                        // Closes the stream and the connection this overload opened.
                        networkStream.Close();
                        Client.Close();
                    }
                    catch (Exception) { }
                }
            }
            /// <summary>
            /// Get Number of register user on device. 
            /// </summary>
            /// <param name="DevID">(ushort)Device Id</param>
            /// <param name="IP">IPAddress of Device</param>
            /// <param name="port">Port Number of Device</param>
            /// <param name="NumOfUser">number of register user</param>
            /// <param name="ResultCode">Result are success</param>
            /// <param name="exception">Result are fail</param>
            /// <returns>true if success process</returns>
            public bool GetNumUsers(int DevID, string IP, ushort port, ref int NumOfUser, ref GP_Return ResultCode, out Exception exception)
            {

                try
                {
                    // The usual StartTimeOut pause before connecting.
                    Thread.Sleep(StartTimeOut);

                    ResultCode = GP_Return.GP_ERR_Unknown;
                    exception = new Exception();

                    Client = new TcpClient(IP, port);

                    Packet = new byte[128];

                    // Command 14, with no data and extra data 0, asks for the user count.
                    SetCommand(14);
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

                    // The same read/write capability check as the other methods.
                    if (networkStream.CanWrite & networkStream.CanRead)
                    {
                        // Writes the whole Packet array.
                        networkStream.Write(Packet, 0, Packet.Length);

                        Thread.Sleep(TimeOutBetweenSendAndRecive);

                        Packet = new byte[Client.ReceiveBufferSize];
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        if (IsValid() && GetError() == 0x03)
                        {
                            // The count is the whole extra-data value of the reply, not one byte
                            // of it as in TestConnection. NumOfUser changes only on this branch.
                            NumOfUser = GetExtraData();
                            ResultCode = GP_Return.GP_SUCCESS;
                            return true;
                        }
                        else
                        {
                            ResultCode = GP_Return.GP_ERR_Unknown;
                            return false;
                        }
                    }
                    else
                    {
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        return false;
                    }
                }
                catch (Exception err)
                {
                    exception = err;
                    return false;
                }
                finally
                {
                    try
                    {
                        // Closes the stream and the connection this overload opened.
                        networkStream.Close();
                        Client.Close();
                    }
                    catch (Exception) { }
                }
            }
            /// <summary>
            /// Get Number of register user on device. 
            /// </summary>
            /// <param name="DevID">(ushort)Device Id</param>
            /// <param name="Client">TcpClient of Device</param>
            /// <param name="NumOfUser">number of register user</param>
            /// <param name="ResultCode">Result are success</param>
            /// <param name="exception">Result are fail</param>
            /// <returns>true if success process</returns>
            public bool GetNumUsers(int DevID, TcpClient Client, ref int NumOfUser, ref GP_Return ResultCode, out Exception exception)
            {

                // Same as the IP overload, on the caller's connection.
                try
                {
                    Thread.Sleep(StartTimeOut);

                    ResultCode = GP_Return.GP_ERR_Unknown;
                    exception = new Exception();

                    Packet = new byte[128];

                    // The same command 14 request.
                    SetCommand(14);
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

                    if (networkStream.CanWrite & networkStream.CanRead)
                    {
                        // Writes the whole Packet array.
                        networkStream.Write(Packet, 0, Packet.Length);

                        Thread.Sleep(TimeOutBetweenSendAndRecive);

                        Packet = new byte[Client.ReceiveBufferSize];
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        if (IsValid() && GetError() == 0x03)
                        {
                            // Takes the whole extra-data value as the count, as the IP overload
                            // does.
                            NumOfUser = GetExtraData();
                            ResultCode = GP_Return.GP_SUCCESS;
                            return true;
                        }
                        else
                        {
                            ResultCode = GP_Return.GP_ERR_Unknown;
                            return false;
                        }
                    }
                    else
                    {
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        return false;
                    }
                }
                catch (Exception err)
                {
                    exception = err;
                    return false;
                }
                finally
                {
                    // The caller's connection is left open.
                    try
                    {
                    }
                    catch (Exception) { }
                }
            }
        }
}
