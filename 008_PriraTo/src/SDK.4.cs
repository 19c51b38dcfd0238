/*
 * Talks to networked access-control devices over TCP. Each operation builds a request frame in the
 * shared Packet buffer, writes it, waits, and parses one reply that is read back into the same
 * buffer. Operations come in two forms: one opens its own TcpClient from an IP and port and closes
 * it in a finally block, and the other borrows a caller's TcpClient and leaves it open. The Packet
 * and networkStream fields are used by every method here, directly or through calls, and the
 * IP-based forms also keep their connection in Client, so calls on one SDK instance must not
 * overlap. The Set* helpers fill frame fields and Make_Packet runs after them, before the write; a
 * reply counts as success when IsValid holds and GetError reads the expected code (3 for the
 * single-reply operations).
 */
namespace PriraTo
{
    using System;
    using System.Net.Sockets;
    using System.Threading;

    public partial class SDK
    {
        // Methods
        public bool GetSettings(int DevID, string IP, ushort port, ref Settings settings, ref GP_Return ResultCode, out Exception exception)
        {
            // Reads the device's whole configuration in two steps. First, TestConnection reports
            // the device type, and that type picks the card technology. Then a request with
            // command 0x13 and no payload is sent on a fresh connection, and fixed offsets of the
            // reply are decoded into settings. ResultCode starts as GP_ERR_Unknown and becomes
            // GP_SUCCESS only when a valid reply carries error code 3; otherwise it takes the
            // device's error value.
            bool result;
            try
            {
                // Waits StartTimeOut before any work; the same pause comes again before the second
                // connection is opened.
                Thread.Sleep(this.StartTimeOut);

                ResultCode = GP_Return.GP_ERR_Unknown;
                // The out parameter must be assigned on every path, so it holds a placeholder
                // here; TestConnection and the catch block replace it.
                exception = new Exception();
                settings = new Settings();
                byte scannerType = 100;
                byte deviceType = 100;
                if (!this.TestConnection(DevID, IP, port, ref deviceType, ref scannerType, ref ResultCode, out exception))
                {
                    // The device's error value from GetError is cast directly onto GP_Return. The
                    // finally block below still runs on this early return.
                    ResultCode = (GP_Return)((int)this.GetError());
                    return false;
                }
                settings.ScanerType = (DeviceModel)deviceType;
                // Device type codes map to card technology: 2 or 4 gives EM, 3 or 5 gives Mifare,
                // 6 gives HID, and anything else gives unknown, including the starting value 100
                // if TestConnection never changed it.
                switch (deviceType)
                {
                    case 2:
                    case 4:
                        settings.CardType = CardType.EM;
                        break;

                    case 3:
                    case 5:
                        settings.CardType = CardType.Mifare;
                        break;

                    case 6:
                        settings.CardType = CardType.HID;
                        break;

                    default:
                        settings.CardType = CardType.unknown;
                        break;
                }

                Thread.Sleep(this.StartTimeOut);
                // A new TcpClient is opened only after TestConnection has finished, and it is kept
                // in the shared Client field so the finally block can close it.
                this.Client = new TcpClient(IP, port);
                // Requests are built in a 128-byte (0x80) buffer; the reply later replaces it with
                // a buffer sized to the socket's receive buffer.
                this.Packet = new byte[0x80];
                this.SetCommand(0x13);
                this.SetConditionBits(2);
                this.SetErrFlag(0);
                this.SetFrameNumber(0);
                this.SetDestinationID(DevID);
                // The request carries no payload (SetNotData), and only the first 0x11 (17) bytes
                // of the built frame are written below.
                this.SetNotData();
                this.SetExtraData(0);
                this.Make_Packet();
                this.networkStream = this.Client.GetStream();
                // These methods use the configurable ReadTimeout and WriteTimeout; the scan
                // methods use a fixed 20000 ms instead.
                this.networkStream.ReadTimeout = this.ReadTimeout;
                this.networkStream.WriteTimeout = this.WriteTimeout;
                if (this.networkStream.CanWrite & this.networkStream.CanRead)
                {
                    this.networkStream.Write(this.Packet, 0, 0x11);
                    // The reply is taken with a single Read call after waiting the configured gap
                    // plus 200 ms. Nothing reads again if less arrives, so every offset decoded
                    // below depends on the whole reply arriving in that one read.
                    Thread.Sleep(this.TimeOutBetweenSendAndRecive + 200);
                    // The reply buffer is sized by Client.ReceiveBufferSize. The decoding below
                    // touches offsets up to 0x55, so the buffer needs at least 86 bytes or the
                    // catch takes over.
                    this.Packet = new byte[this.Client.ReceiveBufferSize];
                    this.networkStream.Read(this.Packet, 0, Convert.ToInt32(this.Client.ReceiveBufferSize));
                    // Success needs a frame that IsValid accepts and an error field of 3; any
                    // other value becomes the ResultCode.
                    if (this.IsValid() && (this.GetError() == 3))
                    {
                        // Offsets 15 through 0x13 hold one flag byte each; Convert.ToBoolean turns
                        // any nonzero byte, not just 1, into true.
                        settings.FingerActivity = Convert.ToBoolean(this.Packet[15]);
                        settings.MifareActivity = Convert.ToBoolean(this.Packet[0x10]);
                        settings.KeyActivity = Convert.ToBoolean(this.Packet[0x11]);
                        settings.ENDHCP = Convert.ToBoolean(this.Packet[0x12]);
                        settings.ENIR = Convert.ToBoolean(this.Packet[0x13]);
                        settings.ServerIP = this.Packet[0x1a] + "." + this.Packet[0x19] + "." + this.Packet[0x18] + "." + this.Packet[0x17];
                        // Four-byte integers are read with BitConverter, so they follow the host's
                        // byte order. The port fills 0x1b through 0x1e, right after the server
                        // address.
                        settings.ServerPort = BitConverter.ToInt32(this.Packet, 0x1b);
                        settings.Gateway = this.Packet[0x22] + "." + this.Packet[0x21] + "." + this.Packet[0x20] + "." + this.Packet[0x1f];
                        settings.DeviceIP = this.Packet[0x26] + "." + this.Packet[0x25] + "." + this.Packet[0x24] + "." + this.Packet[0x23];
                        settings.DevicePort = BitConverter.ToInt32(this.Packet, 0x27);
                        settings.Mask = this.Packet[0x2e] + "." + this.Packet[0x2d] + "." + this.Packet[0x2c] + "." + this.Packet[0x2b];
                        settings.Password = BitConverter.ToInt32(this.Packet, 0x2f);
                        // Single bytes are cast straight to enums; a byte with no matching member
                        // still casts and yields an unnamed enum value rather than an error.
                        settings.BaudRate = (Baudrate)this.Packet[0x33];
                        settings.DelayRelay1 = BitConverter.ToInt32(this.Packet, 0x37);
                        settings.DelayRelay2 = BitConverter.ToInt32(this.Packet, 0x3b);
                        settings.Volume = (Volume)this.Packet[0x3f];
                        settings.IRSensitive = (IRSensitivity)this.Packet[0x40];
                        settings.Background = (BackGround)this.Packet[0x41];
                        settings.DeviceMode = (DeviceAuthMode)this.Packet[0x42];
                        settings.DevicePreCard = this.Packet[0x43];
                        settings.F1PreCard = this.Packet[0x44];
                        settings.F2PreCard = this.Packet[0x45];
                        settings.F3PreCard = this.Packet[70];
                        settings.F4PreCard = this.Packet[0x47];
                        settings.DayLightSaving = Convert.ToBoolean(this.Packet[0x48]);
                        settings.MatchingServer = this.Packet[0x49];
                        // Language is read as a raw enum cast, while SetSettings writes only 1 for
                        // English and 0 for anything else.
                        settings.Language = (Language)this.Packet[0x4a];
                        // The duplicate-finger byte is inverted: 0 in the reply means
                        // DuplicatedFinger is true. SetSettings writes it with the same inversion,
                        // so a read-modify-write cycle keeps the value.
                        settings.DuplicatedFinger = !Convert.ToBoolean(this.Packet[0x4b]);
                        settings.DelayExtGPIO = BitConverter.ToInt32(this.Packet, 0x4f);
                        settings.KeypadSensitivity = (KeypadSensitivity)this.Packet[0x53];
                        settings.MinDelayBetweenTraffict = (MinDelayBetweenTraffict)this.Packet[0x54];
                        settings.Version = this.Packet[0x55];
                        ResultCode = GP_Return.GP_SUCCESS;
                        result = true;
                    }
                    else
                    {
                        ResultCode = (GP_Return)((int)this.GetError());
                        result = false;
                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    result = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends here with false, for example a refused connection or an
                // offset read past a short reply buffer. ResultCode keeps whatever value it had
                // when the exception was thrown.
                exception = ex;
                result = false;
            }
            finally
            {
                // Closing sits in its own try with an empty catch, so a failure while closing is
                // discarded and cannot replace the returned result.
                try
                {
                    this.networkStream.Close();
                    this.Client.Close();
                }
                catch (Exception)
                {
                }
            }
           
            return result;
        }

        public bool SetSettings(int DevID, string IP, ushort port, Settings settings, ref GP_Return ResultCode, out Exception exception)
        {
            // Writes a whole configuration to the device. The four address strings are checked
            // before any connection is opened. Only if all of them pass is a frame built with
            // command 0x12, with the settings laid out at the offsets GetSettings reads. That
            // frame is then sent, and the device's reply decides the result.
            bool result;
            try
            {
                Thread.Sleep(this.StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                try
                {
                    string[] strArray = settings.DeviceIP.Split(new char[] { '.' });
                    if ((strArray.Length > 4) | (strArray.Length < 4))
                    {
                        exception = new Exception("Ip Address is Not Valid");
                        result = false;
                    }
                    else
                    {
                        // Convert.ToByte throws for a part that is not a number from 0 to 255,
                        // such as "300", "a" or the empty part in "10..0.1". The inner catch then
                        // records that exception and the method returns false.
                        foreach (string str in strArray)
                        {
                            if ((Convert.ToByte(str) > 0xff) || (Convert.ToByte(str) < 0))
                            {
                                exception = new Exception("Ip Address is Not Valid");
                                return false;
                            }
                        }
                        // The mask, gateway and server address are checked the same way, in that
                        // order, and the first failure stops the checks.
                        strArray = settings.Mask.Split(new char[] { '.' });
                        if ((strArray.Length > 4) | (strArray.Length < 4))
                        {
                            exception = new Exception("Mask Address is Not Valid");
                            result = false;
                        }
                        else
                        {
                            foreach (string str in strArray)
                            {
                                if ((Convert.ToByte(str) > 0xff) || (Convert.ToByte(str) < 0))
                                {
                                    exception = new Exception("mask Address is Not Valid");
                                    return false;
                                }
                            }
                            strArray = settings.Gateway.Split(new char[] { '.' });
                            if ((strArray.Length > 4) | (strArray.Length < 4))
                            {
                                exception = new Exception("gateway Address is Not  Valid");
                                result = false;
                            }
                            else
                            {
                                foreach (string str in strArray)
                                {
                                    if ((Convert.ToByte(str) > 0xff) || (Convert.ToByte(str) < 0))
                                    {
                                        exception = new Exception("gateway Address is Not valid");
                                        return false;
                                    }
                                }
                                strArray = settings.ServerIP.Split(new char[] { '.' });
                                if ((strArray.Length > 4) | (strArray.Length < 4))
                                {
                                    exception = new Exception("server Address is Not  Valid");
                                    result = false;
                                }
                                else
                                {
                                    foreach (string str in strArray)
                                    {
                                        if ((Convert.ToByte(str) > 0xff) || (Convert.ToByte(str) < 0))
                                        {
                                            exception = new Exception("server Address is Not Valid");
                                            return false;
                                        }
                                    }
                                    // Reached only when all four addresses passed. The connection
                                    // is kept in Client so the outer finally can close it.
                                    this.Client = new TcpClient(IP, port);
                                    this.Packet = new byte[0x80];
                                    this.SetCommand(0x12);
                                    this.SetConditionBits(2);
                                    this.SetErrFlag(0);
                                    this.SetFrameNumber(0);
                                    this.SetDestinationID(DevID);
                                    this.Packet[14] = 0x47;
                                    // Each boolean becomes 1 or 0 at the same offset GetSettings
                                    // reads it from.
                                    this.Packet[15] = Convert.ToByte(settings.FingerActivity);
                                    this.Packet[0x10] = Convert.ToByte(settings.MifareActivity);
                                    this.Packet[0x11] = Convert.ToByte(settings.KeyActivity);
                                    this.Packet[0x12] = Convert.ToByte(settings.ENDHCP);
                                    this.Packet[0x13] = Convert.ToByte(settings.ENIR);
                                    this.Packet[0x1a] = Convert.ToByte(settings.ServerIP.Split(new char[] { '.' })[0]);
                                    this.Packet[0x19] = Convert.ToByte(settings.ServerIP.Split(new char[] { '.' })[1]);
                                    this.Packet[0x18] = Convert.ToByte(settings.ServerIP.Split(new char[] { '.' })[2]);
                                    this.Packet[0x17] = Convert.ToByte(settings.ServerIP.Split(new char[] { '.' })[3]);
                                    // BitConverter.GetBytes yields four bytes in host order, which
                                    // are copied over 0x1b to 0x1e to mirror BitConverter.ToInt32
                                    // on the reading side.
                                    Array.Copy(BitConverter.GetBytes(settings.ServerPort), 0, this.Packet, 0x1b, 4);
                                    this.Packet[0x1f] = Convert.ToByte(settings.Gateway.Split(new char[] { '.' })[3]);
                                    this.Packet[0x20] = Convert.ToByte(settings.Gateway.Split(new char[] { '.' })[2]);
                                    this.Packet[0x21] = Convert.ToByte(settings.Gateway.Split(new char[] { '.' })[1]);
                                    this.Packet[0x22] = Convert.ToByte(settings.Gateway.Split(new char[] { '.' })[0]);
                                    this.Packet[0x23] = Convert.ToByte(settings.DeviceIP.Split(new char[] { '.' })[3]);
                                    this.Packet[0x24] = Convert.ToByte(settings.DeviceIP.Split(new char[] { '.' })[2]);
                                    this.Packet[0x25] = Convert.ToByte(settings.DeviceIP.Split(new char[] { '.' })[1]);
                                    this.Packet[0x26] = Convert.ToByte(settings.DeviceIP.Split(new char[] { '.' })[0]);
                                    Array.Copy(BitConverter.GetBytes(settings.DevicePort), 0, this.Packet, 0x27, 4);
                                    this.Packet[0x2e] = Convert.ToByte(settings.Mask.Split(new char[] { '.' })[0]);
                                    this.Packet[0x2d] = Convert.ToByte(settings.Mask.Split(new char[] { '.' })[1]);
                                    this.Packet[0x2c] = Convert.ToByte(settings.Mask.Split(new char[] { '.' })[2]);
                                    this.Packet[0x2b] = Convert.ToByte(settings.Mask.Split(new char[] { '.' })[3]);
                                    Array.Copy(BitConverter.GetBytes(settings.Password), 0, this.Packet, 0x2f, 4);
                                    this.Packet[0x33] = (byte)settings.BaudRate;
                                    Array.Copy(BitConverter.GetBytes(settings.DelayRelay1), 0, this.Packet, 0x37, 4);
                                    Array.Copy(BitConverter.GetBytes(settings.DelayRelay2), 0, this.Packet, 0x3b, 4);
                                    this.Packet[0x3f] = (byte)settings.Volume;
                                    this.Packet[0x40] = (byte)settings.IRSensitive;
                                    this.Packet[0x41] = (byte)settings.Background;
                                    this.Packet[0x42] = (byte)settings.DeviceMode;
                                    this.Packet[0x43] = settings.DevicePreCard;
                                    this.Packet[0x44] = settings.F1PreCard;
                                    this.Packet[0x45] = settings.F2PreCard;
                                    this.Packet[70] = settings.F3PreCard;
                                    this.Packet[0x47] = settings.F4PreCard;
                                    this.Packet[0x48] = settings.DayLightSaving ? ((byte)1) : ((byte)0);
                                    this.Packet[0x49] = settings.MatchingServer;
                                    // Only English is distinguished here: it is sent as 1 and
                                    // every other Language value as 0.
                                    this.Packet[0x4a] = (settings.Language == Language.English) ? ((byte)1) : ((byte)0);
                                    // Inverted as in GetSettings: DuplicatedFinger true is sent as
                                    // 0 and false as 1.
                                    this.Packet[0x4b] = settings.DuplicatedFinger ? ((byte)0) : ((byte)1);
                                    Array.Copy(BitConverter.GetBytes(settings.DelayExtGPIO), 0, this.Packet, 0x4f, 4);
                                    this.Packet[0x53] = (byte)settings.KeypadSensitivity;
                                    this.Packet[0x54] = (byte)settings.MinDelayBetweenTraffict;
                                    this.Packet[0x55] = settings.Version;
                                    this.SetExtraData(0);
                                    this.Make_Packet();
                                    this.networkStream = this.Client.GetStream();
                                    this.networkStream.ReadTimeout = this.ReadTimeout;
                                    this.networkStream.WriteTimeout = this.WriteTimeout;
                                    if (this.networkStream.CanWrite & this.networkStream.CanRead)
                                    {
                                        // Unlike GetSettings, the write length is GetDataLength
                                        // plus 0x11, so the settings payload goes out together
                                        // with the first 17 bytes.
                                        this.networkStream.Write(this.Packet, 0, this.GetDataLength() + 0x11);
                                        Thread.Sleep(this.TimeOutBetweenSendAndRecive + 200);
                                        this.Packet = new byte[this.Client.ReceiveBufferSize];
                                        this.networkStream.Read(this.Packet, 0, Convert.ToInt32(this.Client.ReceiveBufferSize));
                                        // Same single read and success test as GetSettings: error
                                        // code 3 returns true, and any other error value becomes
                                        // ResultCode.
                                        if (this.IsValid() && (this.GetError() == 3))
                                        {
                                            ResultCode = GP_Return.GP_SUCCESS;
                                            return true;
                                        }
                                        ResultCode = (GP_Return)((int)this.GetError());
                                        return false;
                                    }
                                    // Reached when the stream cannot both read and write.
                                    ResultCode = GP_Return.GP_ERR_Unknown;
                                    result = false;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Takes conversion failures from the address checks and any socket error.
                    // result is set to false and returned once the outer finally block has run.
                    exception = ex;
                    result = false;
                }
              
            }
            catch (Exception ex)
            {
                // The inner catch takes every Exception, so only the lines before the inner try
                // can throw into here.
                exception = ex;
                result = false;
            }
            finally
            {
                try
                {
                    this.networkStream.Close();
                    this.Client.Close();
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        public bool SetSettings(int DevID, TcpClient Client, Settings settings, ref GP_Return ResultCode, out Exception exception)
        {
            // Same frame and success rules as the IP-based SetSettings, but over a caller-supplied
            // TcpClient. The address strings are not checked first. A part that is not a byte
            // makes Convert.ToByte throw, and an address with fewer than four parts makes the [3]
            // index throw; both cases end in the catch with false. There is no finally, so the
            // caller's connection stays open.
            bool flag;
            try
            {
                Thread.Sleep(this.StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                this.Packet = new byte[0x80];
                this.SetCommand(0x12);
                this.SetConditionBits(2);
                this.SetErrFlag(0);
                this.SetFrameNumber(0);
                this.SetDestinationID(DevID);
                this.Packet[14] = 0x47;
                this.Packet[15] = Convert.ToByte(settings.FingerActivity);
                this.Packet[0x10] = Convert.ToByte(settings.MifareActivity);
                this.Packet[0x11] = Convert.ToByte(settings.KeyActivity);
                this.Packet[0x12] = Convert.ToByte(settings.ENDHCP);
                this.Packet[0x13] = Convert.ToByte(settings.ENIR);
                this.Packet[0x1a] = Convert.ToByte(settings.ServerIP.Split(new char[] { '.' })[0]);
                this.Packet[0x19] = Convert.ToByte(settings.ServerIP.Split(new char[] { '.' })[1]);
                this.Packet[0x18] = Convert.ToByte(settings.ServerIP.Split(new char[] { '.' })[2]);
                this.Packet[0x17] = Convert.ToByte(settings.ServerIP.Split(new char[] { '.' })[3]);
                Array.Copy(BitConverter.GetBytes(settings.ServerPort), 0, this.Packet, 0x1b, 4);
                this.Packet[0x1f] = Convert.ToByte(settings.Gateway.Split(new char[] { '.' })[3]);
                this.Packet[0x20] = Convert.ToByte(settings.Gateway.Split(new char[] { '.' })[2]);
                this.Packet[0x21] = Convert.ToByte(settings.Gateway.Split(new char[] { '.' })[1]);
                this.Packet[0x22] = Convert.ToByte(settings.Gateway.Split(new char[] { '.' })[0]);
                this.Packet[0x23] = Convert.ToByte(settings.DeviceIP.Split(new char[] { '.' })[3]);
                this.Packet[0x24] = Convert.ToByte(settings.DeviceIP.Split(new char[] { '.' })[2]);
                this.Packet[0x25] = Convert.ToByte(settings.DeviceIP.Split(new char[] { '.' })[1]);
                this.Packet[0x26] = Convert.ToByte(settings.DeviceIP.Split(new char[] { '.' })[0]);
                Array.Copy(BitConverter.GetBytes(settings.DevicePort), 0, this.Packet, 0x27, 4);
                this.Packet[0x2e] = Convert.ToByte(settings.Mask.Split(new char[] { '.' })[0]);
                this.Packet[0x2d] = Convert.ToByte(settings.Mask.Split(new char[] { '.' })[1]);
                this.Packet[0x2c] = Convert.ToByte(settings.Mask.Split(new char[] { '.' })[2]);
                this.Packet[0x2b] = Convert.ToByte(settings.Mask.Split(new char[] { '.' })[3]);
                Array.Copy(BitConverter.GetBytes(settings.Password), 0, this.Packet, 0x2f, 4);
                this.Packet[0x33] = (byte)settings.BaudRate;
                Array.Copy(BitConverter.GetBytes(settings.DelayRelay1), 0, this.Packet, 0x37, 4);
                Array.Copy(BitConverter.GetBytes(settings.DelayRelay2), 0, this.Packet, 0x3b, 4);
                this.Packet[0x3f] = (byte)settings.Volume;
                this.Packet[0x40] = (byte)settings.IRSensitive;
                this.Packet[0x41] = (byte)settings.Background;
                this.Packet[0x42] = (byte)settings.DeviceMode;
                this.Packet[0x43] = settings.DevicePreCard;
                this.Packet[0x44] = settings.F1PreCard;
                this.Packet[0x45] = settings.F2PreCard;
                this.Packet[70] = settings.F3PreCard;
                this.Packet[0x47] = settings.F4PreCard;
                this.Packet[0x48] = settings.DayLightSaving ? ((byte)1) : ((byte)0);
                this.Packet[0x49] = settings.MatchingServer;
                this.Packet[0x4a] = (settings.Language == Language.English) ? ((byte)1) : ((byte)0);
                this.Packet[0x4b] = settings.DuplicatedFinger ? ((byte)0) : ((byte)1);
                Array.Copy(BitConverter.GetBytes(settings.DelayExtGPIO), 0, this.Packet, 0x4f, 4);
                this.Packet[0x53] = (byte)settings.KeypadSensitivity;
                this.Packet[0x54] = (byte)settings.MinDelayBetweenTraffict;
                this.Packet[0x55] = settings.Version;
                this.SetExtraData(0);
                this.Make_Packet();
                // The stream comes from the caller's Client; it is kept in the shared field but
                // not closed by this method.
                this.networkStream = Client.GetStream();
                this.networkStream.ReadTimeout = this.ReadTimeout;
                this.networkStream.WriteTimeout = this.WriteTimeout;
                if (this.networkStream.CanWrite & this.networkStream.CanRead)
                {
                    this.networkStream.Write(this.Packet, 0, this.GetDataLength() + 0x11);
                    Thread.Sleep(this.TimeOutBetweenSendAndRecive + 200);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    this.networkStream.Read(this.Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                    if (this.IsValid() && (this.GetError() == 3))
                    {
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    ResultCode = (GP_Return)((int)this.GetError());
                    return false;
                }
                ResultCode = GP_Return.GP_ERR_Unknown;
                flag = false;
            }
            catch (Exception exception1)
            {
                exception = exception1;
                flag = false;
            }
            return flag;
        }

        public bool ScanCard(int DevID, string IP, ushort port, ref uint CardNo, ref GP_Return ResultCode, out Exception exception)
        {
            // Asks the device (command 0x26, extra data 0) to read one card and returns its 32-bit
            // number. The full 128-byte request buffer is written. Both timeouts are fixed at
            // 20000 ms instead of the configured ReadTimeout and WriteTimeout.
            bool result;
            try
            {
                Thread.Sleep(this.StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                this.Client = new TcpClient(IP, port);
                this.Packet = new byte[0x80];
                this.SetCommand(0x26);
                this.SetConditionBits(2);
                this.SetErrFlag(0);
                this.SetFrameNumber(0);
                this.SetDestinationID(DevID);
                this.SetNotData();
                this.SetExtraData(0);
                this.Make_Packet();
                this.networkStream = this.Client.GetStream();
                this.networkStream.ReadTimeout = 20000;
                this.networkStream.WriteTimeout = 20000;
                if (this.networkStream.CanWrite & this.networkStream.CanRead)
                {
                    this.networkStream.Write(this.Packet, 0, this.Packet.Length);
                    this.Packet = new byte[this.Client.ReceiveBufferSize];
                    // The wait before reading is TimeOutBetweenSendAndRecive alone, without the
                    // extra 200 ms the settings methods add. If nothing has arrived by then, Read
                    // blocks up to the 20000 ms read timeout.
                    Thread.Sleep(this.TimeOutBetweenSendAndRecive);
                    this.networkStream.Read(this.Packet, 0, Convert.ToInt32(this.Client.ReceiveBufferSize));
                    if (this.IsValid() && (this.GetError() == 3))
                    {
                        // The card number is the four bytes at reply offset 10 in host byte order;
                        // on a little-endian host, bytes 01 00 00 00 there give 1.
                        CardNo = BitConverter.ToUInt32(this.Packet, 10);
                        ResultCode = GP_Return.GP_SUCCESS;
                        result = true;
                    }
                    else
                    {
                        // An invalid reply or any error other than 3 is reported as
                        // GP_ERR_Unknown, not as the device's own error value.
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        result = false;
                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    result = false;
                }
            }
            catch (Exception exception1)
            {
                exception = exception1;
                result = false;
            }
            finally
            {
                try
                {
                    this.networkStream.Close();
                    this.Client.Close();
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        public bool ScanCard(int DevID, TcpClient Client, ref uint CardNo, ref GP_Return ResultCode, out Exception exception)
        {
            // Same request and parsing as the IP-based ScanCard, but on a caller-owned TcpClient,
            // which is left open because there is no finally.
            bool flag;
            try
            {
                Thread.Sleep(this.StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                this.Packet = new byte[0x80];
                this.SetCommand(0x26);
                this.SetConditionBits(2);
                this.SetErrFlag(0);
                this.SetFrameNumber(0);
                this.SetDestinationID(DevID);
                this.SetNotData();
                this.SetExtraData(0);
                this.Make_Packet();
                this.networkStream = Client.GetStream();
                this.networkStream.ReadTimeout = 20000;
                this.networkStream.WriteTimeout = 20000;
                if (this.networkStream.CanWrite & this.networkStream.CanRead)
                {
                    this.networkStream.Write(this.Packet, 0, this.Packet.Length);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    Thread.Sleep(this.TimeOutBetweenSendAndRecive);
                    this.networkStream.Read(this.Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                    if (this.IsValid() && (this.GetError() == 3))
                    {
                        CardNo = BitConverter.ToUInt32(this.Packet, 10);
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }
                ResultCode = GP_Return.GP_ERR_Unknown;
                flag = false;
            }
            catch (Exception exception1)
            {
                exception = exception1;
                flag = false;
            }
            return flag;
        }

        public bool ScanTemplate(int DevID, string IP, ushort port, out byte[] FingerTemplate, ref ushort CheckSum, ref GP_Return ResultCode, out Exception exception)
        {
            // Sends the same command 0x26 as ScanCard but with extra data 1. It expects a single
            // reply carrying a 384-byte (0x180) fingerprint template followed by a two-byte
            // checksum.
            bool result;
            try
            {
                Thread.Sleep(this.StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                FingerTemplate = new byte[0x180];
                this.Client = new TcpClient(IP, port);
                this.Packet = new byte[0x80];
                this.SetCommand(0x26);
                this.SetConditionBits(2);
                this.SetErrFlag(0);
                this.SetFrameNumber(0);
                this.SetDestinationID(DevID);
                this.SetNotData();
                this.SetExtraData(1);
                this.Make_Packet();
                this.networkStream = this.Client.GetStream();
                this.networkStream.ReadTimeout = 20000;
                this.networkStream.WriteTimeout = 20000;
                if (this.networkStream.CanWrite & this.networkStream.CanRead)
                {
                    this.networkStream.Write(this.Packet, 0, this.Packet.Length);
                    this.Packet = new byte[this.Client.ReceiveBufferSize];
                    Thread.Sleep(this.TimeOutBetweenSendAndRecive);
                    this.networkStream.Read(this.Packet, 0, Convert.ToInt32(this.Client.ReceiveBufferSize));
                    if (this.IsValid() && (this.GetError() == 3))
                    {
                        // The template fills reply offsets 15 to 398 (15 + 384 - 1), and the
                        // checksum is the two bytes at 0x18f = 399 right after it. The reply
                        // buffer must therefore hold at least 401 bytes, or the copy throws into
                        // the catch.
                        Array.Copy(this.Packet, 15, FingerTemplate, 0, 0x180);
                        CheckSum = BitConverter.ToUInt16(this.Packet, 0x18f);
                        ResultCode = GP_Return.GP_SUCCESS;
                        result = true;
                    }
                    else
                    {
                        ResultCode = GP_Return.GP_ERR_Unknown;
                        result = false;
                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    result = false;
                }
            }
            catch (Exception exception1)
            {
                // FingerTemplate is set to null on exception, but on the false returns above it
                // keeps the zero-filled 384-byte array allocated at the start.
                FingerTemplate = null;
                exception = exception1;
                result = false;
            }
            finally
            {
                try
                {
                    this.networkStream.Close();
                    this.Client.Close();
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        public bool ScanTemplate(int DevID, TcpClient Client, out byte[] FingerTemplate, ref ushort CheckSum, ref GP_Return ResultCode, out Exception exception)
        {
            // TcpClient form of ScanTemplate: the request and parsing are the same, and with no
            // finally the caller's connection is not closed.
            bool flag;
            try
            {
                Thread.Sleep(this.StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                FingerTemplate = new byte[0x180];
                this.Packet = new byte[0x80];
                this.SetCommand(0x26);
                this.SetConditionBits(2);
                this.SetErrFlag(0);
                this.SetFrameNumber(0);
                this.SetDestinationID(DevID);
                this.SetNotData();
                this.SetExtraData(1);
                this.Make_Packet();
                this.networkStream = Client.GetStream();
                this.networkStream.ReadTimeout = 20000;
                this.networkStream.WriteTimeout = 20000;
                if (this.networkStream.CanWrite & this.networkStream.CanRead)
                {
                    this.networkStream.Write(this.Packet, 0, this.Packet.Length);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    Thread.Sleep(this.TimeOutBetweenSendAndRecive);
                    this.networkStream.Read(this.Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                    if (this.IsValid() && (this.GetError() == 3))
                    {
                        Array.Copy(this.Packet, 15, FingerTemplate, 0, 0x180);
                        CheckSum = BitConverter.ToUInt16(this.Packet, 0x18f);
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }
                ResultCode = GP_Return.GP_ERR_Unknown;
                flag = false;
            }
            catch (Exception exception1)
            {
                FingerTemplate = null;
                exception = exception1;
                flag = false;
            }
            return flag;
        }

        public bool ScanTemplateV1(int DevID, string IP, ushort port, out byte[] FingerTemplate, ref ushort CheckSum, ref GP_Return ResultCode, out Exception exception)
        {
            // Collects the template over several replies instead of one, reusing one stream for
            // every pass. Each pass sends a request, reads one reply, and appends GetDataLength
            // bytes from reply offset 15 to a 500-byte staging buffer. Error code 8 means more
            // data follows and code 6 marks the final chunk. After the final chunk, the first 384
            // staged bytes become the template and the next two the checksum.
            bool flag;
            try
            {
                Thread.Sleep(this.StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                FingerTemplate = new byte[0x180];
                // Staging buffer for the chunks; its 500 bytes exceed the 386 bytes needed for
                // template plus checksum.
                byte[] buffer = new byte[500];
                this.Client = new TcpClient(IP, port);
                this.Packet = new byte[0x80];
                this.SetCommand(0x26);
                this.SetErrFlag(0);
                this.networkStream = this.Client.GetStream();
                this.networkStream.ReadTimeout = 20000;
                this.networkStream.WriteTimeout = 20000;
                if (this.networkStream.CanWrite & this.networkStream.CanRead)
                {
                    // Write position in the staging buffer; only code-8 chunks advance it.
                    int destinationIndex = 0;
                    do
                    {
                        // Frame fields are set again on every pass because Packet is replaced by
                        // the reply buffer near the end of the previous pass.
                        this.SetConditionBits(2);
                        this.SetFrameNumber(0);
                        this.SetDestinationID(DevID);
                        this.SetNotData();
                        this.SetExtraData(1);
                        this.Make_Packet();
                        // Pauses 50 ms before each request, then writes exactly 128 bytes even
                        // after Packet has grown to the receive buffer size.
                        Thread.Sleep(50);
                        this.networkStream.Write(this.Packet, 0, 0x80);
                        this.Packet = new byte[this.Client.ReceiveBufferSize];
                        Thread.Sleep(this.TimeOutBetweenSendAndRecive);
                        this.networkStream.Read(this.Packet, 0, Convert.ToInt32(this.Client.ReceiveBufferSize));
                        if (this.IsValid() && (this.GetError() == 8))
                        {
                            int dataLength = this.GetDataLength();
                            // A chunk is rejected as GP_ERR_PacketError if its length is negative,
                            // would overrun the staging buffer, or would read past the reply. For
                            // example, with 400 bytes already staged, a 120-byte chunk exceeds the
                            // 100 bytes left and ends the loop.
                            if ((dataLength < 0) || (dataLength > (buffer.Length - destinationIndex)) || (dataLength > (this.Packet.Length - 15)))
                            {
                                ResultCode = GP_Return.GP_ERR_PacketError;
                                break;
                            }
                            Array.Copy(this.Packet, 15, buffer, destinationIndex, dataLength);
                            destinationIndex += dataLength;
                        }
                        else
                        {
                            if (this.IsValid() && (this.GetError() == 6))
                            {
                                int dataLength = this.GetDataLength();
                                if ((dataLength < 0) || (dataLength > (buffer.Length - destinationIndex)) || (dataLength > (this.Packet.Length - 15)))
                                {
                                    ResultCode = GP_Return.GP_ERR_PacketError;
                                    break;
                                }
                                Array.Copy(this.Packet, 15, buffer, destinationIndex, dataLength);
                                // Final chunk: if earlier chunks staged 300 bytes and this one
                                // holds 86, they fill 300 to 385. Bytes 0 to 383 become the
                                // template and 384 to 385 the checksum. destinationIndex is not
                                // advanced because nothing is appended after this chunk.
                                ResultCode = GP_Return.GP_SUCCESS;
                                Array.Copy(buffer, 0, FingerTemplate, 0, 0x180);
                                CheckSum = BitConverter.ToUInt16(buffer, 0x180);
                                break;
                            }
                            // A valid reply with any other code passes that code through as
                            // ResultCode, while a reply that fails IsValid becomes
                            // GP_ERR_PacketError.
                            if (this.IsValid())
                            {
                                ResultCode = (GP_Return)((int)this.GetError());
                                break;
                            }
                            ResultCode = GP_Return.GP_ERR_PacketError;
                            break;
                        }
                        // Only a code-8 chunk reaches this line; the error flag is set to 8 before
                        // the loop condition reads GetError again.
                        this.SetErrFlag(8);
                    }
                    while (this.GetError() != 6);
                    return true;
                }
                ResultCode = GP_Return.GP_ERR_Unknown;
                flag = false;
            }
            catch (Exception exception1)
            {
                FingerTemplate = null;
                exception = exception1;
                flag = false;
            }
            finally
            {
                try
                {
                    this.networkStream.Close();
                    this.Client.Close();
                }
                catch (Exception)
                {
                }
            }
            return flag;
        }

        public bool ScanTemplateAndConfirm(int DevID, string IP, ushort port, ref Finger finger, ref GP_Return ResultCode, out Exception exception)
        {
            // Enrolls a finger by scanning it twice. The first template and checksum go to
            // finger.template and checkSum. The peripheral is then disabled and re-enabled, with
            // 500 ms pauses around each step, and a second scan fills templateConfirm and
            // checkSumConfirm. Each ScanTemplate call here opens and closes its own connection.
            // This method does not compare the two templates; it returns true when both scans
            // succeed.
            bool flag;
            try
            {
                Thread.Sleep(this.StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                byte[] buffer = new byte[0x180];
                ushort num = 0;
                // finger is replaced by a new Finger with two zeroed 384-byte arrays, so after a
                // failed scan the caller sees zeroed arrays rather than its old data.
                finger = new Finger();
                finger.template = new byte[0x180];
                finger.templateConfirm = new byte[0x180];
                // If the first scan fails, ResultCode and exception keep whatever ScanTemplate set
                // and the method returns false.
                if (this.ScanTemplate(DevID, IP, port, out buffer, ref num, ref ResultCode, out exception))
                {
                    finger.checkSum = num;
                    Array.Copy(buffer, 0, finger.template, 0, 0x180);
                    Thread.Sleep(500);
                    // The return values of DisablePeripheral and EnablePeripheral are not checked,
                    // and the second ScanTemplate overwrites the ResultCode and exception they
                    // set.
                    this.DisablePeripheral(DevID, IP, port, 0x3e8, ref ResultCode, out exception);
                    Thread.Sleep(500);
                    this.EnablePeripheral(DevID, IP, port, ref ResultCode, out exception);
                    buffer = new byte[0x180];
                    if (!this.ScanTemplate(DevID, IP, port, out buffer, ref num, ref ResultCode, out exception))
                    {
                        return false;
                    }
                    finger.checkSumConfirm = num;
                    // checkSumConfirm holds the second scan's checksum, and the second template is
                    // copied into its own array instead of sharing the buffer returned by
                    // ScanTemplate.
                    Array.Copy(buffer, 0, finger.templateConfirm, 0, 0x180);
                    return true;
                }
                flag = false;
            }
            catch (Exception exception1)
            {
                exception = exception1;
                flag = false;
            }
            return flag;
        }

        public bool ScanTemplateAndConfirm(int DevID, TcpClient Client, ref Finger finger, ref GP_Return ResultCode, out Exception exception)
        {
            // Same two-scan sequence on a caller-owned TcpClient. Every step is handed that one
            // client, and this method does not close it.
            bool flag;
            try
            {
                Thread.Sleep(this.StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                byte[] buffer = new byte[0x180];
                ushort num = 0;
                finger = new Finger();
                finger.template = new byte[0x180];
                finger.templateConfirm = new byte[0x180];
                if (this.ScanTemplate(DevID, Client, out buffer, ref num, ref ResultCode, out exception))
                {
                    finger.checkSum = num;
                    Array.Copy(buffer, 0, finger.template, 0, 0x180);
                    Thread.Sleep(500);
                    // As in the IP form, the peripheral call results are ignored and the second
                    // ScanTemplate decides ResultCode and the return value.
                    this.DisablePeripheral(DevID, Client, 0x3e8, ref ResultCode, out exception);
                    Thread.Sleep(500);
                    this.EnablePeripheral(DevID, Client, ref ResultCode, out exception);
                    buffer = new byte[0x180];
                    if (!this.ScanTemplate(DevID, Client, out buffer, ref num, ref ResultCode, out exception))
                    {
                        return false;
                    }
                    finger.checkSumConfirm = num;
                    Array.Copy(buffer, 0, finger.templateConfirm, 0, 0x180);
                    return true;
                }
                flag = false;
            }
            catch (Exception exception1)
            {
                exception = exception1;
                flag = false;
            }
            return flag;
        }
    }
}
