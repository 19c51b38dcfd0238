/*
 * Reads a set of finger module settings from a device over TCP, one value per request/reply
 * exchange, and fills a FingerModuleSetting object with them. Both overloads run the same ten
 * exchanges in the same order. Each exchange builds a 128-byte request through the packet setters
 * and Make_Packet, writes it, waits, and reads the reply into the same Packet field; the reply is
 * accepted only when IsValid() holds and GetError() returns 97. The first overload opens and
 * closes a fresh TcpClient for every exchange, while the second reuses a connection owned by the
 * caller. Connection, stream and buffer live in instance members of SDK, so calls on one SDK
 * object must not overlap.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace PriraTo
{
    public partial class SDK
    {
        /// <summary>
        /// Connects to IP:port itself, once per exchange. It returns true with ResultCode
        /// GP_SUCCESS only after all ten replies pass the check. The first failed check returns
        /// false with ResultCode taken from that reply's GetError(). DevID goes into every request.
        /// A full run takes at least StartTimeOut, plus ten times TimeOutBetweenSendAndRecive, plus
        /// nine 50 ms pauses. With a 100 ms send/receive gap, that is StartTimeOut + 1450 ms before
        /// any network time.
        /// </summary>
        public bool GetFingerModuleSettings(int DevID, string IP, UInt16 port, ref FingerModuleSetting fingerModuleSetting, ref GP_Return ResultCode, out Exception exception)
        {
            // Every network call, including the TcpClient constructor, sits inside this try.
            // Refused connections, timeouts and stream errors therefore all end in the catch below
            // instead of reaching the caller as thrown exceptions.
            try
            {
                // Waits StartTimeOut milliseconds before the first connection. A negative value
                // other than Timeout.Infinite makes Thread.Sleep throw
                // ArgumentOutOfRangeException, which the catch returns through exception.
                Thread.Sleep(StartTimeOut);

                // ResultCode starts as GP_ERR_Unknown and is overwritten on every return inside
                // the try. It becomes the failing reply's code, GP_ERR_Unknown again when the
                // stream cannot read or write, or GP_SUCCESS.
                ResultCode = GP_Return.GP_ERR_Unknown;
                // exception gets a placeholder here so the out parameter is assigned on every
                // path. A successful run therefore hands back a non-null, empty Exception; only
                // the catch stores null or the real error. Callers should test the return value
                // rather than exception == null.
                exception = new Exception();

                // A1 and A2 hold the shifted replies of the first and the last exchange. They stay
                // local and are combined only after all ten exchanges, when both are known, to
                // choose AminTemplateType.
                int A1 = 0;
                int A2 = 0;

                // The TcpClient constructor resolves and connects synchronously. An unreachable or
                // refusing endpoint throws a SocketException here, before any request is sent. The
                // new client replaces whatever the shared Client field held.
                Client = new TcpClient(IP, port);
                // The caller's settings object is replaced only after the first connection
                // succeeds, so a failed connect leaves the caller's variable untouched. After this
                // point, an early return hands back a new object holding only the fields read so
                // far.
                fingerModuleSetting = new FingerModuleSetting();

                // ReadTimeout and WriteTimeout are in milliseconds and apply to each Read and
                // Write on this stream. A Read that waits longer throws an IOException, which the
                // catch sorts by its message text.
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                // When the stream does not report both capabilities, the else branch closes the
                // connection and reports GP_ERR_Unknown, since there is no reply to take an error
                // code from.
                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    // All ten requests use the same four-byte extra data except for the third
                    // byte, which differs per setting; the first, second and fourth bytes are
                    // identical in every request.
                    byte[] bytExtraData = { 0x03, 0x00, 0x96, 0xFF };

                    // Packet is allocated at 128 bytes before the setters run, because the
                    // previous exchange left it sized to the receive buffer and holding that
                    // reply.
                    Packet = new byte[128];

                    // These seven setter calls, with the same arguments apart from the extra data,
                    // build all ten requests in both overloads; only DevID comes from the caller.
                    // They all run before Make_Packet.
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    // Write blocks until the bytes are handed to the socket or WriteTimeout
                    // expires. A timeout throws an IOException, handled in the catch.
                    networkStream.Write(Packet, 0, Packet.Length);
                    // The fixed pause gives the device time to answer before the single Read
                    // below. The Read itself still blocks up to ReadTimeout if nothing has
                    // arrived.
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    // The request buffer is dropped and Packet is resized to the socket's receive
                    // buffer size. The checks that follow therefore run after the reply has
                    // replaced the request in Packet.
                    Packet = new byte[Client.ReceiveBufferSize];
                    // One Read call takes whatever bytes are available at that moment, up to
                    // ReceiveBufferSize. Its returned count is not used; bytes past the received
                    // reply stay zero in the new array.
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    // A reply counts only if IsValid() is true and GetError() equals 97. Any other
                    // combination, including a valid reply with a different code, leads to the
                    // failure branch.
                    if (IsValid() && GetError() == 97)
                    {
                        // The reply value is shifted right by 8 bits, dropping its low byte: an
                        // extra-data value of 0x1234 gives A1 = 0x12. Every stored setting below
                        // is taken the same way.
                        A1 = GetExtraData() >> 8;
                        // Each exchange closes its connection after reading, so the next query
                        // opens a new TcpClient. The device sees ten separate connections per
                        // call.
                        Client.Close();
                        networkStream.Close();
                    }
                    else
                    {
                        Client.Close();
                        networkStream.Close();
                        // The failure code is GetError()'s raw number cast to GP_Return. The cast
                        // succeeds even for numbers with no named GP_Return member, so callers may
                        // receive an unnamed value.
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    Client.Close();
                    networkStream.Close();
                    // This branch closes the connection before returning, as the failure branch
                    // does. Every normal return from this overload leaves no connection open.
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                // A 50 ms pause separates closing one connection from opening the next. The
                // reconnect, stream setup and capability check then repeat exactly as before the
                // first exchange.
                Thread.Sleep(50);
                Client = new TcpClient(IP, port);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get FingerRotation
                {
                    // The later exchanges differ from the first only in this third byte and in
                    // where the shifted reply goes: from here on it is written straight into a
                    // field of fingerModuleSetting.
                    byte[] bytExtraData = { 0x03, 0x00, 0x78, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        // FingerRotation is assigned only after the reply passes the check. On a
                        // failed check it keeps the value it had after construction.
                        fingerModuleSetting.FingerRotation = GetExtraData() >> 8;
                        Client.Close();
                        networkStream.Close();
                    }
                    else
                    {
                        Client.Close();
                        networkStream.Close();
                        // A failure here returns false after the first exchange succeeded. A1 is
                        // discarded with the local, so the caller's object carries nothing from
                        // that first exchange.
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    Client.Close();
                    networkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                // The pattern repeats unchanged from here. A failure in any exchange stops the
                // run, so no later setting is requested and those fields keep their constructed
                // values.
                Thread.Sleep(50);
                Client = new TcpClient(IP, port);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get SecurityLevel
                {
                    byte[] bytExtraData = { 0x03, 0x00, 0x66, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        // SecurityLevel receives the shifted value just as FingerRotation did; the
                        // value is stored without any range check.
                        fingerModuleSetting.SecurityLevel = GetExtraData() >> 8;
                        Client.Close();
                        networkStream.Close();
                    }
                    else
                    {
                        Client.Close();
                        networkStream.Close();
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    Client.Close();
                    networkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                Thread.Sleep(50);
                Client = new TcpClient(IP, port);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get Sensitivity
                {
                    byte[] bytExtraData = { 0x03, 0x00, 0x80, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        fingerModuleSetting.Sensitivity = GetExtraData() >> 8;
                        Client.Close();
                        networkStream.Close();
                    }
                    else
                    {
                        Client.Close();
                        networkStream.Close();
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    Client.Close();
                    networkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                // Reaching this point means four exchanges, each on its own connection, have
                // already succeeded in this call.
                Thread.Sleep(50);
                Client = new TcpClient(IP, port);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get FastModeLevel
                {
                    byte[] bytExtraData = { 0x03, 0x00, 0x93, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        fingerModuleSetting.FastModeLevel = GetExtraData() >> 8;
                        Client.Close();
                        networkStream.Close();
                    }
                    else
                    {
                        Client.Close();
                        networkStream.Close();
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    Client.Close();
                    networkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                Thread.Sleep(50);
                Client = new TcpClient(IP, port);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get LightingCondition
                {
                    byte[] bytExtraData = { 0x03, 0x00, 0x90, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        fingerModuleSetting.LightingCondition = GetExtraData() >> 8;
                        Client.Close();
                        networkStream.Close();
                    }
                    else
                    {
                        Client.Close();
                        networkStream.Close();
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    Client.Close();
                    networkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                Thread.Sleep(50);
                Client = new TcpClient(IP, port);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get FreeScanDelay
                {
                    byte[] bytExtraData = { 0x03, 0x00, 0x91, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        fingerModuleSetting.FreeScanDelay = GetExtraData() >> 8;
                        Client.Close();
                        networkStream.Close();
                    }
                    else
                    {
                        Client.Close();
                        networkStream.Close();
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    Client.Close();
                    networkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                Thread.Sleep(50);
                Client = new TcpClient(IP, port);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get ImageQuality
                {
                    byte[] bytExtraData = { 0x03, 0x00, 0x81, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        fingerModuleSetting.ImageQuality = GetExtraData() >> 8;
                        Client.Close();
                        networkStream.Close();
                    }
                    else
                    {
                        Client.Close();
                        networkStream.Close();
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    Client.Close();
                    networkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                Thread.Sleep(50);
                Client = new TcpClient(IP, port);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get MatchingTimeout
                {
                    byte[] bytExtraData = { 0x03, 0x00, 0x88, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        // MatchingTimeout is the last value stored directly in the settings
                        // object; the final exchange only feeds A2.
                        fingerModuleSetting.MatchingTimeout = GetExtraData() >> 8;
                        Client.Close();
                        networkStream.Close();
                    }
                    else
                    {
                        Client.Close();
                        networkStream.Close();
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    Client.Close();
                    networkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                Thread.Sleep(50);
                Client = new TcpClient(IP, port);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get Template Type
                {
                    // The last exchange's reply goes into A2 rather than the settings object; it
                    // matters only together with A1 from the first exchange.
                    byte[] bytExtraData = { 0x03, 0x00, 0x77, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        // The mapping below runs only after this assignment and the one to A1.
                        // Both values there always come from checked replies, never from their
                        // initial zeros.
                        A2 = GetExtraData() >> 8;
                        Client.Close();
                        networkStream.Close();
                    }
                    else
                    {
                        Client.Close();
                        networkStream.Close();
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    Client.Close();
                    networkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                // At most one of the four pairs can match, because each pair differs in A1 or A2.
                // For example, A1 = 0x31 with A2 = 0x30 selects Finger_Iso. Any other pair, such
                // as 0x31 with 0x31, leaves AminTemplateType as constructed while the method still
                // reports success.
                if (A1 == 0x30 && A2 == 0x30) fingerModuleSetting.AminTemplateType = TemplateType.Finger_Suprema;
                if (A1 == 0x30 && A2 == 0x31) fingerModuleSetting.AminTemplateType = TemplateType.Finger_FP7000;
                if (A1 == 0x31 && A2 == 0x30) fingerModuleSetting.AminTemplateType = TemplateType.Finger_Iso;
                if (A1 == 0x32 && A2 == 0x30) fingerModuleSetting.AminTemplateType = TemplateType.Finger_Ansi;

                // Reached only after all ten replies passed the check; each connection was already
                // closed inside its own exchange.
                ResultCode = GP_Return.GP_SUCCESS;
                return true;
            }
            catch (Exception ex)
            {
                // The exception is sorted by its message text alone. When the message contains
                // this phrase, the method returns true with exception null and ResultCode
                // GP_SUCCESS. Settings read before the throw are kept; later fields stay as
                // constructed. A differently worded message takes the else branch.
                if (ex.Message.Contains("Unable to read data from the transport connection: A connection attempt"))
                {
                    exception = null;
                    ResultCode = GP_Return.GP_SUCCESS;
                    return true;
                }
                else
                {
                    // Any other exception is returned with false. ResultCode keeps its last
                    // assignment, normally the GP_ERR_Unknown set at the start.
                    exception = ex;
                    return false;
                }

            }
        }

        /// <summary>
        /// Runs the same ten exchanges over a TcpClient the caller has already connected, without
        /// opening or closing any connection. The parameter named Client hides the field of that
        /// name inside this method, so the field is left as it was. The caller owns the connection
        /// before and after the call, whatever the outcome.
        /// </summary>
        public bool GetFingerModuleSettings(int DevID, TcpClient Client, ref FingerModuleSetting fingerModuleSetting, ref GP_Return ResultCode, out Exception exception)
        {
            try
            {
                // As in the other overload, the start delay, the placeholder exception and the
                // GP_ERR_Unknown reset come first. Here the settings object is replaced before
                // touching the stream, so even a failed GetStream leaves the caller with a new,
                // empty FingerModuleSetting.
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                int A1 = 0;
                int A2 = 0;
                fingerModuleSetting = new FingerModuleSetting();

                // GetStream throws InvalidOperationException when the client is not connected;
                // that ends in the catch with a false result. The stream goes into the shared
                // networkStream field, which the other overload also uses.
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                // Timeouts set on the caller's stream stay in effect after this call returns.
                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    byte[] bytExtraData = { 0x03, 0x00, 0x96, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        // Because all ten replies arrive on one connection, any bytes of this
                        // reply not taken by the single Read stay in the stream and come back at
                        // the start of the next Read.
                        A1 = GetExtraData() >> 8;
                    }
                    else
                    {
                        // Failure returns leave the caller's connection open, so the caller
                        // decides whether to retry or close it.
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                // GetStream returns the stream of the same connection each time, so every block
                // works on the one connection the caller passed in. The timeouts are set again to
                // the same values, and the 50 ms pause spaces consecutive requests.
                Thread.Sleep(50);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get FingerRotation
                {
                    byte[] bytExtraData = { 0x03, 0x00, 0x78, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        fingerModuleSetting.FingerRotation = GetExtraData() >> 8;
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                Thread.Sleep(50);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get SecurityLevel
                {
                    byte[] bytExtraData = { 0x03, 0x00, 0x66, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        fingerModuleSetting.SecurityLevel = GetExtraData() >> 8;
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                Thread.Sleep(50);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get Sensitivity
                {
                    byte[] bytExtraData = { 0x03, 0x00, 0x80, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        fingerModuleSetting.Sensitivity = GetExtraData() >> 8;
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                Thread.Sleep(50);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get FastModeLevel
                {
                    byte[] bytExtraData = { 0x03, 0x00, 0x93, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        fingerModuleSetting.FastModeLevel = GetExtraData() >> 8;
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                Thread.Sleep(50);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get LightingCondition
                {
                    byte[] bytExtraData = { 0x03, 0x00, 0x90, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        fingerModuleSetting.LightingCondition = GetExtraData() >> 8;
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                // Requests are strictly sequential: each is written only after the previous reply
                // has been read and checked.
                Thread.Sleep(50);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get FreeScanDelay
                {
                    byte[] bytExtraData = { 0x03, 0x00, 0x91, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        fingerModuleSetting.FreeScanDelay = GetExtraData() >> 8;
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                Thread.Sleep(50);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get ImageQuality
                {
                    byte[] bytExtraData = { 0x03, 0x00, 0x81, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        fingerModuleSetting.ImageQuality = GetExtraData() >> 8;
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                Thread.Sleep(50);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get MatchingTimeout
                {
                    byte[] bytExtraData = { 0x03, 0x00, 0x88, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        fingerModuleSetting.MatchingTimeout = GetExtraData() >> 8;
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                Thread.Sleep(50);
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;

                if (networkStream.CanWrite && networkStream.CanRead) // get Template Type
                {
                    byte[] bytExtraData = { 0x03, 0x00, 0x77, 0xFF };

                    Packet = new byte[128];

                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(bytExtraData);

                    Make_Packet();

                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 97)
                    {
                        // As in the other overload, the last reply is held back for the
                        // template-type choice rather than stored.
                        A2 = GetExtraData() >> 8;
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }

                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }

                // Same four-way mapping as the connecting overload. An unmatched pair leaves
                // AminTemplateType as constructed while ResultCode still becomes GP_SUCCESS.
                if (A1 == 0x30 && A2 == 0x30) fingerModuleSetting.AminTemplateType = TemplateType.Finger_Suprema;
                if (A1 == 0x30 && A2 == 0x31) fingerModuleSetting.AminTemplateType = TemplateType.Finger_FP7000;
                if (A1 == 0x31 && A2 == 0x30) fingerModuleSetting.AminTemplateType = TemplateType.Finger_Iso;
                if (A1 == 0x32 && A2 == 0x30) fingerModuleSetting.AminTemplateType = TemplateType.Finger_Ansi;

                // The caller's connection is still open here and remains usable for further
                // requests.
                ResultCode = GP_Return.GP_SUCCESS;
                return true;
            }
            catch (Exception ex)
            {
                // On this path the caller gets true with exception null, even if fewer than ten
                // replies were read; fields for unreached exchanges keep their constructed values.
                if (ex.Message.Contains("Unable to read data from the transport connection: A connection attempt"))
                {
                    exception = null;
                    ResultCode = GP_Return.GP_SUCCESS;
                    return true;
                }
                else
                {
                    // Any other exception, such as the InvalidOperationException from GetStream on
                    // an unconnected client, is handed back with false; the connection is left for
                    // the caller to close.
                    exception = ex;
                    return false;
                }
            }
        }
    }
}
