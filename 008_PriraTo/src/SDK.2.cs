/*
 * Reads user records and fingerprint templates from access devices over TCP, and finds devices on
 * the local network by UDP broadcast. Each TCP method fills the request fields through the Set
 * helpers, calls Make_Packet and writes the frame. It then sleeps, reads the reply into Packet and
 * decodes it with IsValid, GetError, GetExtraData and GetDataLength, so the setters must run
 * before Make_Packet and the getters only after the read. Packet, Client and networkStream are
 * instance fields that every call replaces, so calls on one SDK instance must not overlap. The
 * overloads that take an address open and close their own connection, while those that take a
 * TcpClient use the caller's connection and leave it open.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;


namespace PriraTo
{
    public partial class SDK
    {
        #region  API GetAllUsers10
        /// <summary>
        /// Downloads the whole user list with command 0x0F in the extended layout, where byte 17 of
        /// each record also carries bits 32 to 35 of the person number. Returns true when the first
        /// reply has flag 3, meaning records follow and more frames are polled, or flag 6, meaning
        /// the list is empty. Any other first reply, or a stream that can't both read and write,
        /// returns false with GP_ERR_Unknown. A thrown exception returns false and is passed out in
        /// exception.
        /// </summary>
        public bool GetAllUsers_10(int DevID, string IP, UInt16 port, ref List<PersonInfo> persons, ref GP_Return ResultCode, out Exception exception)
        {
            try
            {
                // Every request in this class first waits StartTimeOut milliseconds.
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                // Callers always receive a non-null exception; only the catch block replaces this
                // placeholder with the real error.
                exception = new Exception();
                // The list the caller passed in is discarded. If an error is thrown partway,
                // persons still holds the records decoded before it.
                persons = new List<PersonInfo>();

                int Count;

                Byte[] ReadBuffer = new Byte[128];

                // Opens a new connection for this call, stored in the shared Client field and
                // closed in finally.
                Client = new TcpClient(IP, port);
                Packet = new Byte[1024];

                // First request: command 0x0F for DevID, with no data, frame 0, error flag 0 and
                // extra data 0.
                SetCommand(0x0F);
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetNotData();
                SetExtraData(0);

                Make_Packet();

                networkStream = Client.GetStream();
                // Both timeouts are 200000 ms, so a single blocking read or write can wait up to
                // 200 seconds.
                networkStream.ReadTimeout = 200000;
                networkStream.WriteTimeout = 200000;


                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    // A frame is its data length plus 17 bytes of framing; in replies, record data
                    // starts at byte 15.
                    networkStream.Write(Packet, 0, GetDataLength() + 17);

                    Thread.Sleep(TimeOutBetweenSendAndRecive);

                    // The reply buffer is sized to the socket's receive buffer, and one Read is
                    // treated as the whole reply.
                    Packet = new Byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    // Flag 3 in the first reply means this frame holds records and more may
                    // follow; ExtraData gives the number of 24-byte records in it.
                    if (IsValid() && GetError() == 3)
                    {
                        int j;
                        int pos = 15;


                        j = GetDataLength() / GetExtraData();


                        for (int i = 0; i < GetExtraData(); i++)
                        {
                            PersonInfo _PersonInfo = new PersonInfo();


                            // Bits 32 to 35 of the person number come from the high nibble of byte
                            // 17, whose low nibble is the admin level. The cast to long comes
                            // before the shift, so the bits land above the 32-bit word. Example:
                            // low word 0x00000010 with byte 17 = 0x35 gives (0x30 << 28) | 0x10 =
                            // 0x300000010 and admin level 5.
                            _PersonInfo.PersonNumber = BitConverter.ToUInt32(Packet, pos) | (long)(Packet[pos + 17] & 0xF0) << 28;
                            _PersonInfo.Password = BitConverter.ToInt32(Packet, pos + 4);
                            _PersonInfo.CardID = BitConverter.ToUInt32(Packet, pos + 12);
                            _PersonInfo.AuthMode = (UserAuthMode)Packet[pos + 16];
                            _PersonInfo.AdminLevel = (PersonSecurityLevel)(byte)(Packet[pos + 17] & 0x0F);
                            _PersonInfo.FingersCount = Packet[pos + 18];
                            _PersonInfo.AccessRelay = (AccessRelay)Packet[pos + 19];
                            _PersonInfo.Group = Packet[pos + 20];
                            _PersonInfo.Reserved = Packet[pos + 21];

                            persons.Add(_PersonInfo);
                            // Records sit 24 bytes apart; bytes 8 to 11 and 22 to 23 of each
                            // record are not decoded.
                            pos += 24;
                        }
                        // Polls for further frames with error flag 8 until a frame with flag 6
                        // arrives; flag 0xC8 or 2 stops the loop early. Records in the closing
                        // flag-6 frame are still added, because the loop condition is tested after
                        // decoding.
                        do
                        {
                            // The records of each frame restart at byte 15.
                            pos = 15;

                            SetConditionBits(2);
                            SetFrameNumber(0);
                            SetDestinationID(DevID);
                            SetNotData();
                            SetExtraData(0);
                            SetErrFlag(8);

                            Make_Packet();

                            networkStream.Write(Packet, 0, GetDataLength() + 17);
                            Thread.Sleep(20);
                            networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                            Thread.Sleep(20);
                            // These two flags leave the loop before any records in that frame are
                            // decoded.
                            if (GetError() == 0xC8)
                                break;
                            if (GetError() == 2)
                                break;

                            for (int i = 0; i < GetExtraData(); i++)
                            {
                                PersonInfo _PersonInfo = new PersonInfo();


                                _PersonInfo.PersonNumber = BitConverter.ToUInt32(Packet, pos) | (long)(Packet[pos + 17] & 0xF0) << 28;
                                _PersonInfo.Password = BitConverter.ToInt32(Packet, pos + 4);
                                _PersonInfo.CardID = BitConverter.ToUInt32(Packet, pos + 12);
                                _PersonInfo.AuthMode = (UserAuthMode)Packet[pos + 16];
                                _PersonInfo.AdminLevel = (PersonSecurityLevel)(byte)(Packet[pos + 17] & 0x0F);
                                _PersonInfo.FingersCount = Packet[pos + 18];
                                _PersonInfo.AccessRelay = (AccessRelay)Packet[pos + 19];
                                _PersonInfo.Group = Packet[pos + 20];
                                _PersonInfo.Reserved = Packet[pos + 21];

                                persons.Add(_PersonInfo);
                                pos += 24;
                            }
                        }
                        while (GetError() != 6);
                        // The result is the last frame's flag cast to GP_Return: 6 after a normal
                        // end, or the 0xC8 or 2 that broke the loop. The method returns true in
                        // all three cases.
                        ResultCode = (GP_Return)GetError();


                        return true;
                    }
                    else if (GetError() == 6)
                    {
                        // A first reply with flag 6 leaves persons empty and counts as success.
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    // Any other first reply ends here, including one that fails IsValid.
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;



                }

                // Reached only when the stream reports that it can't both write and read.
                ResultCode = GP_Return.GP_ERR_Unknown;
                return false;
            }
            catch (Exception ex)
            {
                // ResultCode keeps the GP_ERR_Unknown set at the start of the try, since no later
                // assignment comes before a throw.
                exception = ex;
                return false;
            }
            finally
            {
                // Closes this call's stream and connection; the inner try swallows any error from
                // closing, for example when the connection was never opened.
                try
                {
                    networkStream.Close();
                    Client.Close();
                }
                catch (Exception ex2) { }
            }
        }
        /// <summary>
        /// Runs the same exchange and decoding as the address overload, but over a connection the
        /// caller already opened. Inside this method the Client parameter hides the Client field,
        /// so the field is not changed, while networkStream is still replaced. The finally block
        /// closes nothing, so the caller keeps ownership of the connection.
        /// </summary>
        public bool GetAllUsers_10(int DevID, TcpClient Client, ref List<PersonInfo> persons, ref GP_Return ResultCode, out Exception exception)
        {
            try
            {
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                persons = new List<PersonInfo>();

                int Count;

                Byte[] ReadBuffer = new Byte[128];

                // Holds the outgoing request and is replaced by a buffer of receive-buffer size
                // after the write.
                Packet = new Byte[1024];

                SetCommand(0x0F);
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetNotData();
                SetExtraData(0);

                Make_Packet();

                networkStream = Client.GetStream();
                networkStream.ReadTimeout = 200000;
                networkStream.WriteTimeout = 200000;


                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    networkStream.Write(Packet, 0, GetDataLength() + 17);

                    Thread.Sleep(TimeOutBetweenSendAndRecive);

                    Packet = new Byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    // Same meaning as in the address overload: flag 3 starts the paged download,
                    // and flag 6 means an empty list.
                    if (IsValid() && GetError() == 3)
                    {
                        int j;
                        int pos = 15;


                        j = GetDataLength() / GetExtraData();


                        for (int i = 0; i < GetExtraData(); i++)
                        {
                            PersonInfo _PersonInfo = new PersonInfo();


                            // Same extended layout: the high nibble of byte 17 supplies bits 32 to
                            // 35 of the person number, and the low nibble supplies the admin
                            // level.
                            _PersonInfo.PersonNumber = BitConverter.ToUInt32(Packet, pos) | (long)(Packet[pos + 17] & 0xF0) << 28;
                            _PersonInfo.Password = BitConverter.ToInt32(Packet, pos + 4);
                            _PersonInfo.CardID = BitConverter.ToUInt32(Packet, pos + 12);
                            _PersonInfo.AuthMode = (UserAuthMode)Packet[pos + 16];
                            _PersonInfo.AdminLevel = (PersonSecurityLevel)(byte)(Packet[pos + 17] & 0x0F);
                            _PersonInfo.FingersCount = Packet[pos + 18];
                            _PersonInfo.AccessRelay = (AccessRelay)Packet[pos + 19];
                            _PersonInfo.Group = Packet[pos + 20];
                            _PersonInfo.Reserved = Packet[pos + 21];

                            persons.Add(_PersonInfo);
                            pos += 24;
                        }
                        // Asks again with flag 8 until a flag-6 frame arrives, and stops early on
                        // 0xC8 or 2.
                        do
                        {
                            pos = 15;

                            SetConditionBits(2);
                            SetFrameNumber(0);
                            SetDestinationID(DevID);
                            SetNotData();
                            SetExtraData(0);
                            SetErrFlag(8);

                            Make_Packet();

                            networkStream.Write(Packet, 0, GetDataLength() + 17);
                            Thread.Sleep(20);
                            networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                            Thread.Sleep(20);
                            if (GetError() == 0xC8)
                                break;
                            if (GetError() == 2)
                                break;

                            for (int i = 0; i < GetExtraData(); i++)
                            {
                                PersonInfo _PersonInfo = new PersonInfo();


                                _PersonInfo.PersonNumber = BitConverter.ToUInt32(Packet, pos) | (long)(Packet[pos + 17] & 0xF0) << 28;
                                _PersonInfo.Password = BitConverter.ToInt32(Packet, pos + 4);
                                _PersonInfo.CardID = BitConverter.ToUInt32(Packet, pos + 12);
                                _PersonInfo.AuthMode = (UserAuthMode)Packet[pos + 16];
                                _PersonInfo.AdminLevel = (PersonSecurityLevel)(byte)(Packet[pos + 17] & 0x0F);
                                _PersonInfo.FingersCount = Packet[pos + 18];
                                _PersonInfo.AccessRelay = (AccessRelay)Packet[pos + 19];
                                _PersonInfo.Group = Packet[pos + 20];
                                _PersonInfo.Reserved = Packet[pos + 21];

                                persons.Add(_PersonInfo);
                                pos += 24;
                            }
                        }
                        while (GetError() != 6);
                        // The last frame's flag becomes the result, and true is returned whether
                        // the loop ended on 6, 0xC8 or 2.
                        ResultCode = (GP_Return)GetError();


                        return true;
                    }
                    else if (GetError() == 6)
                    {
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;



                }

                ResultCode = GP_Return.GP_ERR_Unknown;
                return false;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
            finally
            {
                // Nothing is closed here, so the caller's connection stays usable for further
                // requests.
                try
                {
                }
                catch (Exception ex2) { }
            }
        }
        #endregion
        #region  API GetUserInfo10
        /// <summary>
        /// Fetches one user's record with command 0x1e and, when the device offers them, that
        /// user's fingerprint templates. personinfo is both input and output: its PersonNumber
        /// selects the user, and it is replaced by the decoded record. Returns true with GP_SUCCESS
        /// once a reply has been read, whatever its flag. It returns false only when the stream
        /// can't read and write or an exception is thrown.
        /// </summary>
        public bool GetUserInfo_10(int DevID, string IP, UInt16 port, ref PersonInfo personinfo, ref GP_Return ResultCode, out Exception exception)
        {
            try
            {
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();


                Client = new TcpClient(IP, port);

                networkStream = Client.GetStream();
                networkStream.ReadTimeout = 200000;
                networkStream.WriteTimeout = 200000;


                int i, j;

                Byte[] ReadBuffer = new Byte[512];

                SetCommand(0x1e);
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetNotData();
                // Only the low 32 bits of the person number go into extra data; the bits 32 to 35
                // that the reply carries in byte 17 are masked off.
                SetExtraData(Convert.ToInt32(personinfo.PersonNumber & 0xFFFFFFFFL));


                Make_Packet();



                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    networkStream.Write(Packet, 0, GetDataLength() + 17);
                    // A fixed 200 ms pause is used here instead of TimeOutBetweenSendAndRecive.
                    Thread.Sleep(200);

                    Packet = new Byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    int pos = 15;

                    // Flag 6: the reply holds the record alone, and there are no templates to
                    // fetch.
                    if (IsValid() && GetError() == 6)
                    {

                        personinfo = new PersonInfo();

                        personinfo.PersonNumber = BitConverter.ToUInt32(Packet, pos) | (long)(Packet[pos + 17] & 0xF0) << 28;
                        personinfo.Password = BitConverter.ToInt32(Packet, pos + 4);
                        personinfo.CardID = BitConverter.ToUInt32(Packet, pos + 12);
                        personinfo.AuthMode = (UserAuthMode)Packet[pos + 16];

                        personinfo.AdminLevel = (PersonSecurityLevel)(byte)(Packet[pos + 17] & 0x0F);
                        personinfo.FingersCount = Packet[pos + 18];
                        personinfo.AccessRelay = (AccessRelay)Packet[pos + 19];
                        personinfo.Group = Packet[pos + 20];
                        personinfo.Reserved = Packet[pos + 21];
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    else if (IsValid() && GetError() == 3)
                    {
                        // Flag 3: the record is followed by templates, and ExtraData then counts
                        // the template frames, two per finger.
                        personinfo = new PersonInfo();

                        personinfo.PersonNumber = BitConverter.ToUInt32(Packet, pos) | (long)(Packet[pos + 17] & 0xF0) << 28;
                        personinfo.Password = BitConverter.ToInt32(Packet, pos + 4);
                        personinfo.CardID = BitConverter.ToUInt32(Packet, pos + 12);
                        personinfo.AuthMode = (UserAuthMode)Packet[pos + 16];

                        personinfo.AdminLevel = (PersonSecurityLevel)(byte)(Packet[pos + 17] & 0x0F);
                        personinfo.FingersCount = Packet[pos + 18];
                        personinfo.AccessRelay = (AccessRelay)Packet[pos + 19];
                        personinfo.Group = Packet[pos + 20];
                        personinfo.Reserved = Packet[pos + 21];

                        j = GetExtraData();

                        personinfo.Fingers = new List<Finger>();
                        // Each pass uses two frame indexes: index i holds the template and i + 1
                        // holds its confirm copy. Example: ExtraData 4 requests indexes 0, 1, 2
                        // and 3 and adds two Finger objects.
                        for (i = 0; i < j; i += 2)
                        {

                            Finger finger = new Finger();


                            Byte[] fingerbytes = new Byte[512];

                            SetConditionBits(2);
                            SetFrameNumber(0);
                            SetDestinationID(DevID);
                            SetNotData();
                            // Error flag 3 with the frame index in extra data requests one
                            // template frame.
                            SetExtraData(i);
                            SetErrFlag(3);


                            Make_Packet();
                            Thread.Sleep(10);
                            networkStream.Write(Packet, 0, GetDataLength() + 17);
                            Thread.Sleep(50);

                            Packet = new Byte[Client.ReceiveBufferSize];
                            networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                            // Only a valid flag-3 reply fills the template; otherwise the Finger
                            // keeps a null template and is still added.
                            if (IsValid() && GetError() == 3)
                            {
                                finger.template = new byte[384];
                                // The template is 384 bytes from byte 15, and its 4-byte checksum
                                // follows at 15 + 384 = 399.
                                Array.Copy(Packet, 15, finger.template, 0, 384);
                                finger.checkSum = BitConverter.ToInt32(Packet, 399);
                            }


                            SetConditionBits(2);
                            SetFrameNumber(0);
                            SetDestinationID(DevID);
                            SetNotData();
                            // Second request of the pair: the confirm template at the next index.
                            SetExtraData(i + 1);
                            SetErrFlag(3);


                            Make_Packet();
                            Thread.Sleep(10);
                            networkStream.Write(Packet, 0, GetDataLength() + 17);
                            Thread.Sleep(50);

                            Packet = new Byte[Client.ReceiveBufferSize];
                            networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                            if (IsValid() && GetError() == 3)
                            {
                                finger.templateConfirm = new byte[384];
                                Array.Copy(Packet, 15, finger.templateConfirm, 0, 384);
                                finger.checkSumConfirm = BitConverter.ToInt32(Packet, 399);
                            }
                            // Added even when one or both replies failed, so Fingers ends up with
                            // ExtraData / 2 entries, rounded up.
                            personinfo.Fingers.Add(finger);

                        }


                    }
                    // Reached after the template loop, and also when the first reply was neither 6
                    // nor 3, in which case personinfo is left as passed in.
                    ResultCode = GP_Return.GP_SUCCESS;
                    return true;



                }
                // Only a stream that can't both write and read gives GP_ERR_Unknown.
                ResultCode = GP_Return.GP_ERR_Unknown;
                return false;
            }
            catch (Exception ex)
            {
                // ResultCode stays GP_ERR_Unknown, and personinfo may already hold the decoded
                // record without all of its fingers.
                exception = ex;
                return false;
            }
            finally
            {
                // Closes the connection this overload opened; errors while closing are ignored.
                try
                {
                    networkStream.Close();
                    Client.Close();
                }
                catch (Exception ex2) { }
            }

        }
        /// <summary>
        /// Performs the same request, template loop and decoding as the address overload, over a
        /// connection owned by the caller. Inside this method the Client parameter hides the field,
        /// and the connection is left open on return.
        /// </summary>
        public bool GetUserInfo_10(int DevID, TcpClient Client, ref PersonInfo personinfo, ref GP_Return ResultCode, out Exception exception)
        {
            try
            {
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
            


                networkStream = Client.GetStream();
                networkStream.ReadTimeout = 200000;
                networkStream.WriteTimeout = 200000;


                int i, j;

                Byte[] ReadBuffer = new Byte[512];

                SetCommand(0x1e);
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetNotData();
                // Again only the low 32 bits of the person number are sent.
                SetExtraData(Convert.ToInt32(personinfo.PersonNumber & 0xFFFFFFFFL));


                Make_Packet();



                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    networkStream.Write(Packet, 0, GetDataLength() + 17);
                    Thread.Sleep(200);

                    Packet = new Byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    int pos = 15;

                    // Flag 6: the record only.
                    if (IsValid() && GetError() == 6)
                    {

                        personinfo = new PersonInfo();

                        personinfo.PersonNumber = BitConverter.ToUInt32(Packet, pos) | (long)(Packet[pos + 17] & 0xF0) << 28;
                        personinfo.Password = BitConverter.ToInt32(Packet, pos + 4);
                        personinfo.CardID = BitConverter.ToUInt32(Packet, pos + 12);
                        personinfo.AuthMode = (UserAuthMode)Packet[pos + 16];

                        personinfo.AdminLevel = (PersonSecurityLevel)(byte)(Packet[pos + 17] & 0x0F);
                        personinfo.FingersCount = Packet[pos + 18];
                        personinfo.AccessRelay = (AccessRelay)Packet[pos + 19];
                        personinfo.Group = Packet[pos + 20];
                        personinfo.Reserved = Packet[pos + 21];
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    else if (IsValid() && GetError() == 3)
                    {
                        // Flag 3: the record plus ExtraData template frames.
                        personinfo = new PersonInfo();

                        personinfo.PersonNumber = BitConverter.ToUInt32(Packet, pos) | (long)(Packet[pos + 17] & 0xF0) << 28;
                        personinfo.Password = BitConverter.ToInt32(Packet, pos + 4);
                        personinfo.CardID = BitConverter.ToUInt32(Packet, pos + 12);
                        personinfo.AuthMode = (UserAuthMode)Packet[pos + 16];

                        personinfo.AdminLevel = (PersonSecurityLevel)(byte)(Packet[pos + 17] & 0x0F);
                        personinfo.FingersCount = Packet[pos + 18];
                        personinfo.AccessRelay = (AccessRelay)Packet[pos + 19];
                        personinfo.Group = Packet[pos + 20];
                        personinfo.Reserved = Packet[pos + 21];

                        j = GetExtraData();

                        personinfo.Fingers = new List<Finger>();
                        // Frames i and i + 1 become the template and confirm copy of one Finger.
                        for (i = 0; i < j; i += 2)
                        {

                            Finger finger = new Finger();


                            Byte[] fingerbytes = new Byte[512];

                            SetConditionBits(2);
                            SetFrameNumber(0);
                            SetDestinationID(DevID);
                            SetNotData();
                            SetExtraData(i);
                            SetErrFlag(3);


                            Make_Packet();
                            Thread.Sleep(10);
                            networkStream.Write(Packet, 0, GetDataLength() + 17);
                            Thread.Sleep(50);

                            Packet = new Byte[Client.ReceiveBufferSize];
                            networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                            if (IsValid() && GetError() == 3)
                            {
                                finger.template = new byte[384];
                                // 384 template bytes from byte 15, with the checksum at byte 399.
                                Array.Copy(Packet, 15, finger.template, 0, 384);
                                finger.checkSum = BitConverter.ToInt32(Packet, 399);
                            }


                            SetConditionBits(2);
                            SetFrameNumber(0);
                            SetDestinationID(DevID);
                            SetNotData();
                            SetExtraData(i + 1);
                            SetErrFlag(3);


                            Make_Packet();
                            Thread.Sleep(10);
                            networkStream.Write(Packet, 0, GetDataLength() + 17);
                            Thread.Sleep(50);

                            Packet = new Byte[Client.ReceiveBufferSize];
                            networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                            if (IsValid() && GetError() == 3)
                            {
                                finger.templateConfirm = new byte[384];
                                Array.Copy(Packet, 15, finger.templateConfirm, 0, 384);
                                finger.checkSumConfirm = BitConverter.ToInt32(Packet, 399);
                            }
                            // The Finger is added whether or not its replies carried flag 3.
                            personinfo.Fingers.Add(finger);

                        }


                    }
                    // Any read reply leads here with success, including one whose flag was neither
                    // 6 nor 3.
                    ResultCode = GP_Return.GP_SUCCESS;
                    return true;



                }
                ResultCode = GP_Return.GP_ERR_Unknown;
                return false;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
            finally
            {
                // The caller's connection is deliberately left open.
                try
                {
                   
                }
                catch (Exception ex2) { }
            }

        }
        #endregion

        #region  API GetUserInfo
        /// <summary>
        /// Fetches one user in the older layout into PersonInfoV1, where the person number is a
        /// plain 32-bit value and byte 17 is the whole admin level. Templates are announced by a
        /// flag-8 reply. Each template block may be split over several frames, which are
        /// reassembled here and then paired into fingers. Unlike the _10 variant, an unexpected
        /// reply fails the call with its flag in ResultCode.
        /// </summary>
        public bool GetUserInfo(int DevID, string IP, UInt16 port, ref PersonInfoV1 personinfo, ref GP_Return ResultCode, out Exception exception)
        {
            try
            {
                // Collects each reassembled template block in the order received; pairs are formed
                // after all blocks arrive.
                List<Byte[]> Fingers = new List<byte[]>();

                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();


                Client = new TcpClient(IP, port);

                networkStream = Client.GetStream();
                networkStream.ReadTimeout = 200000;
                networkStream.WriteTimeout = 200000;


                int SumPacketLength;

                Byte[] ReadBuffer = new Byte[128];

                SetCommand(0x1e);
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetNotData();
                SetExtraData(Convert.ToInt32(personinfo.PersonNumber));


                Make_Packet();



                if (networkStream.CanWrite && networkStream.CanRead)
                {

                    int pos = 15;


                    networkStream.Write(Packet, 0, GetDataLength() + 17);
                    Thread.Sleep(200);

                    Packet = new Byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));



                    // Flag 6: the record alone.
                    if (IsValid() && GetError() == 6)
                    {

                        personinfo = new PersonInfoV1();

                        personinfo.PersonNumber = BitConverter.ToUInt32(Packet, pos);
                        personinfo.Password = BitConverter.ToInt32(Packet, pos + 4);
                        personinfo.CardID = BitConverter.ToUInt32(Packet, pos + 12);
                        personinfo.AuthMode = (UserAuthMode)Packet[pos + 16];

                        personinfo.AdminLevel = (PersonSecurityLevel)Packet[pos + 17];
                        personinfo.FingersCount = (byte)Packet[pos + 18];
                        personinfo.AccessRelay = (AccessRelay)Packet[pos + 19];
                        personinfo.Group = Packet[pos + 20];
                        personinfo.Reserved = Packet[pos + 21];

                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    else if (IsValid() && GetError() == 8)
                    {

                        // Flag 8: the record is followed by template blocks, and ExtraData gives
                        // how many.
                        personinfo = new PersonInfoV1();

                        personinfo.PersonNumber = BitConverter.ToUInt32(Packet, pos);
                        personinfo.Password = BitConverter.ToInt32(Packet, pos + 4);
                        personinfo.CardID = BitConverter.ToUInt32(Packet, pos + 12);
                        personinfo.AuthMode = (UserAuthMode)Packet[pos + 16];

                        personinfo.AdminLevel = (PersonSecurityLevel)Packet[pos + 17];
                        personinfo.FingersCount = (byte)Packet[pos + 18];
                        personinfo.AccessRelay = (AccessRelay)Packet[pos + 19];
                        personinfo.Group = Packet[pos + 20];
                        personinfo.Reserved = Packet[pos + 21];

                        SumPacketLength = GetExtraData();
                        // Example: ExtraData 4 sets FingersCount to 2, replacing the value read
                        // from byte 18.
                        personinfo.FingersCount = (byte)(SumPacketLength / 2);

                        // Requests each block index until its flag-6 frame arrives. Chunks from
                        // flag-8 frames are appended at indx into a 400-byte buffer.
                        for (int i = 0; i < SumPacketLength; i++)
                        {
                            int indx = 0;
                            byte[] buffer = new byte[400];
                            do
                            {
                                // Uses a fresh 17-byte buffer, since a request without data is
                                // exactly the 17 framing bytes.
                                Packet = new byte[17];
                                SetCommand(0x1e);
                                SetConditionBits(2);
                                SetFrameNumber(0);
                                SetDestinationID(DevID);
                                SetNotData();
                                SetExtraData(i);
                                SetErrFlag(8);
                                Make_Packet();
                                Thread.Sleep(10);
                                networkStream.Write(Packet, 0, GetDataLength() + 17);
                                Thread.Sleep(50);

                                Packet = new Byte[Client.ReceiveBufferSize];
                                networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                                // Flag 8: a middle chunk of GetDataLength bytes; the next pass
                                // requests the same index again.
                                if (IsValid() && GetError() == 8)
                                {
                                    Array.Copy(Packet, 15, buffer, indx, GetDataLength());
                                    indx += GetDataLength();
                                }
                                else if (IsValid() && GetError() == 6)
                                {
                                    // Flag 6: the final chunk completes the block, which is stored
                                    // before leaving the inner loop.
                                    Array.Copy(Packet, 15, buffer, indx, GetDataLength());
                                    Fingers.Add(buffer);
                                    break;
                                }
                                else
                                {
                                    // Any other reply aborts the whole call. ResultCode is the
                                    // reply's flag, or GP_ERR_PacketError if the frame fails
                                    // IsValid, and no fingers are attached.
                                    if (IsValid())
                                        ResultCode = (GP_Return)GetError();
                                    else
                                        ResultCode = GP_Return.GP_ERR_PacketError;
                                    return false;
                                }
                            } while ((IsValid() && GetError() != 6));
                        }
                        personinfo.Fingers = new List<Finger>();
                        // Blocks pair up: the even index is the template and the next is its
                        // confirm copy. Each is 384 bytes followed by a 2-byte checksum at offset
                        // 384.
                        for (int i = 0; i < Fingers.Count; i += 2)
                        {
                            Finger finger = new Finger();
                            finger.template = new byte[384];
                            Array.Copy(Fingers[i], 0, finger.template, 0, 384);
                            finger.checkSum = BitConverter.ToUInt16(Fingers[i], 384);
                            finger.templateConfirm = new byte[384];
                            Array.Copy(Fingers[i + 1], 0, finger.templateConfirm, 0, 384);
                            finger.checkSumConfirm = BitConverter.ToUInt16(Fingers[i + 1], 384);
                            personinfo.Fingers.Add(finger);
                        }
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    // A first reply other than 6 or 8 fails, with GP_ERR_Unknown for a valid frame
                    // and GP_ERR_PacketError for an invalid one.
                    if (IsValid())
                        ResultCode = GP_Return.GP_ERR_Unknown;
                    else
                        ResultCode = GP_Return.GP_ERR_PacketError;
                    return false;


                }
                ResultCode = GP_Return.GP_ERR_Unknown;
                return false;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
            finally
            {
                try
                {
                    // Closes this call's own stream and connection; close errors are ignored.
                    networkStream.Close();
                    Client.Close();
                }
                catch (Exception ex2) { }
            }

        }
        #endregion
        #region  API GetAllUsers
        /// <summary>
        /// Downloads the whole user list with command 0x0F in the older 24-byte layout, where the
        /// person number is only bytes 0 to 3 and byte 17 is the full admin level. Paging, flags
        /// and results work as in GetAllUsers_10.
        /// </summary>
        public bool GetAllUsers(int DevID, string IP, UInt16 port, ref List<PersonInfo> persons, ref GP_Return ResultCode, out Exception exception)
        {
            try
            {
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                persons = new List<PersonInfo>();

                int Count;

                Byte[] ReadBuffer = new Byte[128];

                Client = new TcpClient(IP, port);
                Packet = new Byte[1024];

                SetCommand(0x0F);
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetNotData();
                SetExtraData(0);

                Make_Packet();

                networkStream = Client.GetStream();
                networkStream.ReadTimeout = 200000;
                networkStream.WriteTimeout = 200000;


                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    // Writes the whole Packet buffer, unlike the other methods, which write data
                    // length plus 17.
                    networkStream.Write(Packet, 0, Packet.Length);

                    Thread.Sleep(TimeOutBetweenSendAndRecive);

                    Packet = new Byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    if (IsValid() && GetError() == 3)
                    {
                        int j;
                        int pos = 15;

                       
                        j = GetDataLength() / GetExtraData();


                        for (int i = 0; i < GetExtraData(); i++)
                        {
                            PersonInfo _PersonInfo = new PersonInfo();


                            // The person number has no high bits taken from byte 17 in this
                            // layout.
                            _PersonInfo.PersonNumber = BitConverter.ToUInt32(Packet, pos);
                            _PersonInfo.Password = BitConverter.ToInt32(Packet, pos + 4);
                            _PersonInfo.CardID = BitConverter.ToUInt32(Packet, pos + 12);
                            _PersonInfo.AuthMode = (UserAuthMode)Packet[pos + 16];
                            _PersonInfo.AdminLevel = (PersonSecurityLevel)Packet[pos + 17];
                            _PersonInfo.FingersCount = Packet[pos + 18];
                            _PersonInfo.AccessRelay = (AccessRelay)Packet[pos + 19];
                            _PersonInfo.Group = Packet[pos+20];
                            _PersonInfo.Reserved = Packet[pos + 21];

                            persons.Add(_PersonInfo);
                            pos += 24;
                        }

                        // Same flag-8 polling as GetAllUsers_10, with a 30 ms pause after each
                        // write.
                        do
                        {
                            pos = 15;

                            SetConditionBits(2);
                            SetFrameNumber(0);
                            SetDestinationID(DevID);
                            SetNotData();
                            SetExtraData(0);
                            SetErrFlag(8);

                            Make_Packet();

                            networkStream.Write(Packet, 0, GetDataLength() + 17);
                            Thread.Sleep(30);
                            networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                            Thread.Sleep(20);
                            if (GetError() == 0xC8)
                                break;
                            if (GetError() == 2)
                                break;

                            for (int i = 0; i < GetExtraData(); i++)
                            {
                                PersonInfo _PersonInfo = new PersonInfo();


                                _PersonInfo.PersonNumber = BitConverter.ToUInt32(Packet, pos);
                                _PersonInfo.Password = BitConverter.ToInt32(Packet, pos + 4);
                                _PersonInfo.CardID = BitConverter.ToUInt32(Packet, pos + 12);
                                _PersonInfo.AuthMode = (UserAuthMode)Packet[pos + 16];
                                _PersonInfo.AdminLevel = (PersonSecurityLevel)Packet[pos + 17];
                                _PersonInfo.FingersCount = Packet[pos + 18];
                                _PersonInfo.AccessRelay = (AccessRelay)Packet[pos + 19];
                                _PersonInfo.Group = Packet[pos + 20];
                                _PersonInfo.Reserved = Packet[pos + 21];

                                persons.Add(_PersonInfo);
                                pos += 24;
                            }
                        }
                        while (GetError() != 6);
                        // As in GetAllUsers_10, true is returned and ResultCode is the flag of the
                        // frame that ended the loop.
                        ResultCode = (GP_Return)GetError();


                        return true;
                    }
                    else if (GetError() == 6)
                    {
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;



                }

                ResultCode = GP_Return.GP_ERR_Unknown;
                return false;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
            finally
            {
                try
                {
                    // Closes this call's stream and connection, ignoring any close error.
                    networkStream.Close();
                    Client.Close();
                }
                catch (Exception ex2) { }
            }
        }
        #endregion
        #region  API Search
        /// <summary>
        /// Finds devices by broadcasting a fixed ASCII probe to UDP port 50222 and recording the
        /// sender address and port of every reply. Returns true with GP_SUCCESS once listening
        /// ends, even if no device answered. It returns false with the exception only when setup or
        /// sending throws, and Result is replaced only on success.
        /// </summary>
        public bool SearchUDP(Byte SearchTimeout, ref List<SearchDeviceResult> Result, ref GP_Return ResultCode, out Exception exception)
        {
            UdpClient client = null;
            try
            {
                // Resets the shared UDPresult field; replies are gathered in rRes instead.
                UDPresult = new List<FoundedUDPDevice>();
                exception = new Exception();
                ResultCode = GP_Return.GP_ERR_Unknown;
                List<SearchDeviceResult> rRes = new List<SearchDeviceResult>();

                TimeSpan tsTimeout = TimeSpan.FromSeconds(10);

                client = new UdpClient();

                Byte[] companyCode = Encoding.ASCII.GetBytes("Discover Target GTC");

                // Receive overwrites this endpoint with the address and port of each sender.
                IPEndPoint server = new IPEndPoint(IPAddress.Any, 0);
                // Broadcast must be enabled on the socket before sending to the broadcast address.
                client.EnableBroadcast = true;
                client.Send(companyCode, companyCode.Length, new IPEndPoint(IPAddress.Broadcast, 50222));

                int i = 0;
                // Collects at most 255 replies, because the post-increment test passes for i = 0
                // through 254.
                while (i++ < 255)
                {

                    // Each wait for a reply is limited to 5000 ms, and the first wait that times
                    // out ends the search.
                    client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 5000);
                    try
                    {
                        client.Receive(ref server);
                    }
                    catch (Exception ex)
                    {
                        // Any receive error, a timeout included, closes the socket and keeps the
                        // replies gathered so far.
                        client.Client.Close();
                        break;
                    }
                    Console.WriteLine("Got " + server.Address + " bytes from ");
                    // Only the sender endpoint is kept, and the reply's content is discarded.
                    rRes.Add(new SearchDeviceResult { IP = server.Address.ToString(), Port = server.Port });
                }

                client.Close();
                Result = rRes;
                ResultCode = GP_Return.GP_SUCCESS;
                return true;

            }
            catch (Exception ex)
            {
                // client is null-checked because the failure can happen before the UdpClient is
                // created.
                client?.Close();
                exception = ex;
                return false;
            }
        }
        #endregion
    }


}
