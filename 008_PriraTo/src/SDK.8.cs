/*
 * Enrolls persons with fingerprint templates on a networked device, reads person records and
 * templates back, copies persons from one device to another, and parses access records from a
 * flash dump file. The device methods share the class's Packet buffer and Client connection. Each
 * request is built by the Set* helpers followed by Make_Packet, then written, and the reply is
 * read into a new Packet buffer before IsValid and GetError are checked. One request must
 * therefore be fully built, sent and answered before the next is assembled. Enrollment sends a
 * header frame with the person record, followed by one frame per template once the device
 * acknowledges. The device-to-device copy disables both devices, reads with GetUserInfo_10, writes
 * with EnrollUser_Ten and re-enables both in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.IO.Ports;

namespace PriraTo
{
    /// <summary>
    /// this Class for Connect With Machin that Call : SDK
    /// </summary>
    public partial class SDK
    {
        /// <summary>
        /// this method For Add User Whit V2 API
        /// </summary>       
        public bool EnrollUserV2(int DevID,string IP,ushort port,PersonInfo user,bool DuplicateCheckFinger,  ref GP_Return ResultCode,out Exception exception)
        {
            // Returns true with GP_SUCCESS when the device accepts the header frame outright. It
            // also returns true after every template frame is accepted, and ResultCode then holds
            // the last reply's code. Otherwise it returns false with the device's code,
            // FingerPrintCountInvalid or FingerNotFound. Exceptions other than the matched
            // connection message return false with the exception in the out parameter.
            try
            {
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                // At most five fingers are accepted, and each yields two templates, so up to ten
                // template frames can follow the header. A null Fingers list throws
                // NullReferenceException here, which the catch turns into false.
                if (user.Fingers.Count>5)
	            {
                    ResultCode = GP_Return.GP_ERR_FingerPrintCountInvalid;
                    return false;
	            }

                // Slots 2i and 2i+1 hold finger i's first and confirming capture; for example
                // three fingers give six slots, 0 to 5.
                FingerTemplate[] template = new FingerTemplate[user.Fingers.Count*2];
                for (int i = 0; i < user.Fingers.Count; i++)
                {
                    // The non-short-circuit | evaluates both null tests, and one missing capture
                    // aborts before any connection is opened.
                    if (user.Fingers[i].template ==null | user.Fingers[i].templateConfirm ==null)
                    {
                        ResultCode = GP_Return.GP_ERR_FingerNotFound;
                        return false;
                    }
                    FingerTemplate fingertemp = new FingerTemplate();
                    // The 384 template bytes go to 0..383 and the first two checksum bytes from
                    // BitConverter go to 384..385; the rest of the 512 bytes stays zero.
                    // Array.Copy throws if a source template holds fewer than 384 bytes.
                    fingertemp.Template = new byte[512];

                    Array.Copy(user.Fingers[i].template, 0, fingertemp.Template, 0, 384);
                    Array.Copy(BitConverter.GetBytes(user.Fingers[i].checkSum), 0, fingertemp.Template, 384, 2);
                    template[i * 2] = fingertemp;
                        FingerTemplate fingertemp1= new FingerTemplate();
                        fingertemp1 = new FingerTemplate();
                        fingertemp1.Template = new byte[512];
                        // The confirming capture is packed the same way into the odd slot.
                        Array.Copy(user.Fingers[i].templateConfirm, 0, fingertemp1.Template, 0, 384);
                        Array.Copy(BitConverter.GetBytes(user.Fingers[i].checkSumConfirm), 0, fingertemp1.Template, 384, 2);
                        template[i * 2 + 1] = fingertemp1;
                }
                // datalenght is the number of template frames to send, and the header also
                // announces it through SetExtraData; it stays 0 when the person has no fingers, so
                // no template frame follows.
                int datalenght=0;
                if (template.Length != 0)
                {
                    // Checks the slot at FingersCount*2-1. The result is FingersCount*2 only when
                    // both of that slot's first two bytes are nonzero, otherwise FingersCount. For
                    // example, FingersCount 2 with slot 3 starting 0x12 0x34 gives 4, while a zero
                    // in either byte gives 2. FingersCount is a different property from
                    // Fingers.Count, and an index outside the array throws into the catch.
                    if (template[(user.FingersCount * 2)-1].Template[0] != 0x0 && template[(user.FingersCount * 2)-1].Template[1] != 0x0)
                        datalenght = user.FingersCount * 2;
                    else datalenght = user.FingersCount;
                }
                

                // Opens a new connection for this call in the shared Client field, and resets
                // Packet to a zeroed 1024-byte buffer so bytes from an earlier reply are not
                // carried into this header.
                Client=new TcpClient(IP,port);
                Packet=new byte[1024];    

                // Command 0x1d with condition bits 2, error flag 0 and frame 0 marks the header
                // frame; the person fields are then written straight into Packet at fixed offsets.
                SetCommand(0x1d);
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0x0);
                // The person number is written to offsets 15 and 23 through Convert.ToUInt32,
                // which throws OverflowException for values below 0 or above 4294967295, ending in
                // the catch with false.
                SetDestinationID(DevID);
                //command[15][16][17][18] = number of Person
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(user.PersonNumber)), 0, Packet, 15, 4);

                //command[23] = PersonNumber
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(user.PersonNumber)), 0, Packet, 23, 4);

                //command[19][20][21][22] = PIN      
                Array.Copy(BitConverter.GetBytes(user.Password), 0, Packet, 19, 4);

                //command[27] = CardID
                Array.Copy(BitConverter.GetBytes(user.CardID), 0, Packet, 27, 4);
                
                //command[31] = AuthMode
                Packet[31] = (byte)user.AuthMode;
                
                //command[32] = AdminLevel
                Packet[32] = (byte)user.AdminLevel;

                //command[33] = Fingers count
                Packet[33] = (byte)user.Fingers.Count;

                //command[34] = AccessRelay
                Packet[34] = (byte)user.AccessRelay;
                //command[35] = Group of user
                Packet[35] = user.Group;
                //whit Exra Data
                Packet[14] = 0x18;
                // The template count travels in the header's extra-data field; Make_Packet runs
                // only after every field and this count are in place.
                SetExtraData(datalenght);
                Make_Packet();
                // Reads and writes each time out after 20000 milliseconds, and a timeout surfaces
                // as an exception handled by the catch.
                NetworkStream networkStream = Client.GetStream();
                networkStream.ReadTimeout = 20000;
                networkStream.WriteTimeout = 20000;
                // The first frame carries only the user record. Templates go out only if the
                // device replies PacketAcknowledge.
                if (networkStream.CanWrite & networkStream.CanRead)
                {
                    // Writes GetDataLength() + 17 bytes, waits TimeOutBetweenSendAndRecive, then
                    // reads the reply into a new buffer sized to the socket's receive buffer.
                    networkStream.Write(Packet, 0, GetDataLength() + 17);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    // CommandExecuteSuccessfully on the first frame means the device needs no templates, so none are
                    // sent.
                    if (IsValid() && GetError() == (byte)GP_Return.GP_CommandExecuteSuccessfully)
                    {
                        // The device needed no templates, so the connection is closed here and the
                        // call reports GP_SUCCESS.
                        Client.Close();
                        networkStream.Close();
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    else
                    {
                        // PacketAcknowledge on the header means the device waits for templates;
                        // any other reply code ends the call with false and that code in
                        // ResultCode.
                        if (IsValid() && GetError() == (byte)GP_Return.GP_PacketAcknowledge)
                            //whit ExtraData
                        {
                            // Frames go out in slot order, first capture then confirming capture
                            // for each finger, each one sent and answered before the next is
                            // built.
                            for (int i = 0; i < datalenght; i++)
                            {
                                SetCommand(0x1d);
                                // With DuplicateCheckFinger, even slots (first captures) carry
                                // condition bits 0x2 and odd slots (confirming captures) 0x42;
                                // without it every template frame carries 0x42. For example slot 2
                                // gets 0x2 under duplicate checking and 0x42 without it.
                                if (DuplicateCheckFinger)
                                {
                                    if (i % 2 != 0)
                                        SetConditionBits(0x42);
                                    else
                                        SetConditionBits(0x2);
                                }
                                else
                                {
                                    SetConditionBits(0x42);
                                }


                                SetFrameNumber(0x0);
                                SetDestinationID(DevID);
                                // Each template frame repeats the total count in extra data and
                                // carries the first 388 bytes of its 512-byte slot: 384 template
                                // bytes, two checksum bytes and two zero bytes.
                                SetExtraData(datalenght);
                                SetDatawithChkSum(template[i].Template, 388);
                                // CommandExecuteSuccessfully in the error field marks this as a follow-on
                                // template frame.
                                SetErrFlag((byte)GP_Return.GP_CommandExecuteSuccessfully);
                                // Make_Packet runs last so the frame includes the error flag set
                                // just before it.
                                Make_Packet();

                                networkStream.Write(Packet, 0, GetDataLength() + 17);
                                Thread.Sleep(TimeOutBetweenSendAndRecive);
                                Packet = new byte[Client.ReceiveBufferSize];
                                // Because | binds tighter than &&, the test below reads as
                                // IsValid() && (acknowledge or success).
                                networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                                // Either PacketAcknowledge or CommandExecuteSuccessfully in the reply means the device
                                // accepted this frame and the loop continues. Any other code
                                // aborts the enrollment and is returned.
                                if (!(IsValid() && GetError() == (byte)GP_Return.GP_PacketAcknowledge | GetError() == (byte)GP_Return.GP_CommandExecuteSuccessfully))
                                {
                                    Client.Close();
                                    networkStream.Close();
                                    ResultCode = (GP_Return)GetError();
                                    return false;
                                }
                                // A 50 ms pause separates accepted frames before the next is
                                // built.
                                Thread.Sleep(50);
                            }
                            // After the last frame, ResultCode holds the last reply's code rather
                            // than GP_SUCCESS; when no template frame was sent it holds
                            // PacketAcknowledge from the header reply.
                            Client.Close();
                            networkStream.Close();
                            ResultCode = (GP_Return)GetError();
                            return true;
                        }
                        else
                        {
                            Client.Close();
                            networkStream.Close();
                            ResultCode = (GP_Return)GetError();
                            return false;
                        }
                    }
                }
                else
                {
                    // The stream cannot both read and write, so nothing is sent and the call fails
                    // with Unknown.
                    Client.Close();
                    networkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                } 
            }
            catch (Exception ex)
            {
                // Matching is on message text only, and a match at any stage, even partway through
                // the template frames, yields GP_SUCCESS, true and an empty exception.
                if (ex.Message.Contains("Unable to read data from the transport connection: A connection attempt"))//Multi HandShake Req. From Dev. to PC 
                {
                    ResultCode = GP_Return.GP_SUCCESS;
                    exception = new Exception();
                    return true;
                }
                else
                {
                    // Any other failure, such as a refused connection or a timeout, is returned in
                    // exception while ResultCode keeps the value set before the failure.
                    exception = ex;
                    return false;
                }
               
           }

        }

        /// <summary>
        /// this method For Add User Whit V2 API
        /// </summary>       
        public bool EnrollUser_Ten(int DevID, string IP, ushort port, PersonInfo user,bool DuplicateCheckFinger, ref GP_Return ResultCode, out Exception exception)
        {
            // Differs from EnrollUserV2 in two ways. It accepts a null Fingers list. It also
            // splits a person number wider than 32 bits between the header's id fields and the
            // high nibble of the admin-level byte.
            try
            {
                // A null list is replaced on the caller's PersonInfo itself, so that person then
                // enrolls with no template frames.
                if (user.Fingers == null)
                {
                    user.Fingers = new List<Finger>();
                }
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                if (user.Fingers.Count > 5)
                {
                    ResultCode = GP_Return.GP_ERR_FingerPrintCountInvalid;
                    return false;
                }

                // Same slot layout as EnrollUserV2: slot 2i holds finger i's first capture and
                // 2i+1 its confirming capture.
                FingerTemplate[] template = new FingerTemplate[user.Fingers.Count * 2];
                for (int i = 0; i < user.Fingers.Count; i++)
                {
                    if (user.Fingers[i].template == null | user.Fingers[i].templateConfirm == null)
                    {
                        ResultCode = GP_Return.GP_ERR_FingerNotFound;
                        return false;
                    }
                    FingerTemplate fingertemp = new FingerTemplate();
                    fingertemp.Template = new byte[512];

                    Array.Copy(user.Fingers[i].template, 0, fingertemp.Template, 0, 384);
                    Array.Copy(BitConverter.GetBytes(user.Fingers[i].checkSum), 0, fingertemp.Template, 384, 2);
                    template[i * 2] = fingertemp;
                    FingerTemplate fingertemp1 = new FingerTemplate();
                    fingertemp1 = new FingerTemplate();
                    fingertemp1.Template = new byte[512];
                    Array.Copy(user.Fingers[i].templateConfirm, 0, fingertemp1.Template, 0, 384);
                    Array.Copy(BitConverter.GetBytes(user.Fingers[i].checkSumConfirm), 0, fingertemp1.Template, 384, 2);
                    template[i * 2+1] = fingertemp1;
                }
                int datalenght = 0;
                if (template.Length != 0)
                {
                    // Frame count rule as in EnrollUserV2: FingersCount*2 when the last slot
                    // begins with two nonzero bytes, otherwise FingersCount.
                    if (template[(user.FingersCount * 2) - 1].Template[0] != 0x0 && template[(user.FingersCount * 2) - 1].Template[1] != 0x0)
                        datalenght = user.FingersCount * 2;
                    else datalenght = user.FingersCount;
                }


                // A new connection per call, closed on every path that reaches a reply, and a
                // zeroed 1024-byte request buffer.
                Client = new TcpClient(IP, port);
                Packet = new byte[1024];

                SetCommand(0x1d);
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0x0);
                // Offsets 15 and 23 get only the low 32 bits of PersonNumber, so large numbers no
                // longer throw. Offset 32 keeps AdminLevel in its low nibble and takes
                // PersonNumber bits 32..35 in its high nibble. For example, PersonNumber
                // 0x300000005 with AdminLevel 1 writes 5 at offsets 15 and 23 and 0x31 at offset
                // 32. Bits above 35 are dropped.
                SetDestinationID(DevID);
                //command[15][16][17][18] = number of Person
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(user.PersonNumber & 0xffffffff)), 0, Packet, 15, 4);

                //command[23] = PersonNumber
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(user.PersonNumber & 0xffffffff)), 0, Packet, 23, 4);

                //command[19][20][21][22] = PIN      
                Array.Copy(BitConverter.GetBytes(user.Password), 0, Packet, 19, 4);

                //command[27] = CardID
                Array.Copy(BitConverter.GetBytes(user.CardID), 0, Packet, 27, 4);

                //command[31] = AuthMode
                Packet[31] = (byte)user.AuthMode;

                //command[32] = AdminLevel in the low bits, bits 32..35 of PersonNumber in the high bits
                Packet[32] = Convert.ToByte((byte)user.AdminLevel |((user.PersonNumber &(0xFL <<32))>>28));

                //command[33] = Fingers count
                Packet[33] = (byte)user.Fingers.Count;

                //command[34] = AccessRelay
                Packet[34] = (byte)user.AccessRelay;
                //command[35] = Group of user
                Packet[35] = user.Group;
                //whit Exra Data
                Packet[14] = 0x18;
                // The frame count goes into extra data before Make_Packet seals the header.
                SetExtraData(datalenght);
                Make_Packet();
                NetworkStream networkStream = Client.GetStream();
                networkStream.ReadTimeout = 20000;
                networkStream.WriteTimeout = 20000;
                // The header frame goes first, and template frames follow only after a
                // PacketAcknowledge reply.
                if (networkStream.CanWrite & networkStream.CanRead)
                {
                    networkStream.Write(Packet, 0, GetDataLength() + 17);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    // CommandExecuteSuccessfully on the header finishes enrollment without any
                    // templates.
                    if (IsValid() && GetError() == (byte)GP_Return.GP_CommandExecuteSuccessfully)
                    {
                        Client.Close();
                        networkStream.Close();
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    else
                    {
                        // Any reply other than PacketAcknowledge or CommandExecuteSuccessfully
                        // returns false with that code.
                        if (IsValid() && GetError() == (byte)GP_Return.GP_PacketAcknowledge)
                        //whit ExtraData
                        {
                            for (int i = 0; i < datalenght; i++)
                            {
                                SetCommand(0x1d);
                                // Even slots get 0x2 and odd slots 0x42 under duplicate checking;
                                // otherwise every frame gets 0x42.
                                if (DuplicateCheckFinger)
                                {
                                    if (i % 2 != 0)
                                        SetConditionBits(0x42);
                                    else
                                        SetConditionBits(0x2);
                                }
                                else
                                {
                                    SetConditionBits(0x42);
                                }

                                SetFrameNumber(0x0);
                                SetDestinationID(DevID);
                                SetExtraData(datalenght);
                                // The first 388 bytes of the slot are sent: template, checksum and
                                // two zero bytes.
                                SetDatawithChkSum(template[i].Template, 388);
                                SetErrFlag((byte)GP_Return.GP_CommandExecuteSuccessfully);
                                Make_Packet();

                                networkStream.Write(Packet, 0, GetDataLength() + 17);
                                Thread.Sleep(TimeOutBetweenSendAndRecive);
                                Packet = new byte[Client.ReceiveBufferSize];
                                networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                                // PacketAcknowledge or CommandExecuteSuccessfully means continue. Any other code stops
                                // the loop and is returned with false.
                                if (!(IsValid() && GetError() == (byte)GP_Return.GP_PacketAcknowledge | GetError() == (byte)GP_Return.GP_CommandExecuteSuccessfully))
                                {
                                    Client.Close();
                                    networkStream.Close();
                                    ResultCode = (GP_Return)GetError();
                                    return false;
                                }
                                Thread.Sleep(50);
                            }
                            Client.Close();
                            networkStream.Close();
                            // ResultCode is the last reply's code, not GP_SUCCESS.
                            ResultCode = (GP_Return)GetError();
                            return true;
                        }
                        else
                        {
                            Client.Close();
                            networkStream.Close();
                            ResultCode = (GP_Return)GetError();
                            return false;
                        }
                    }
                }
                else
                {
                    // The stream cannot both read and write, so the call fails with Unknown after
                    // closing.
                    Client.Close();
                    networkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Matched by message text; reported as success with an empty exception.
                if (ex.Message.Contains("Unable to read data from the transport connection: A connection attempt"))//Multi HandShake Req. From Dev. to PC 
                {
                    exception = new Exception();
                    ResultCode = GP_Return.GP_SUCCESS;
                    return true;
                }
                else
                {
                    // Other exceptions return false with ResultCode at its last assigned value.
                    exception = ex;
                    return false;
                }

            }

        }

        /// <summary>
        /// this method For Add User Whit V2 API
        /// </summary>       
        public bool EnrollUser_Ten(int DevID, TcpClient Client, PersonInfo user, bool DuplicateCheckFinger, ref GP_Return ResultCode, out Exception exception)
        {
            // Uses a connection the caller opened and owns: no path closes Client or its stream,
            // so the caller can keep using it and must close it. The parameter hides the class's
            // Client field, so this connection is never stored there. A null Fingers list throws
            // NullReferenceException into the catch.
            try
            {
                
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                if (user.Fingers.Count > 5)
                {
                    ResultCode = GP_Return.GP_ERR_FingerPrintCountInvalid;
                    return false;
                }

                // Same two-slots-per-finger packing as the other enroll methods.
                FingerTemplate[] template = new FingerTemplate[user.Fingers.Count * 2];
                for (int i = 0; i < user.Fingers.Count; i++)
                {
                    if (user.Fingers[i].template == null | user.Fingers[i].templateConfirm == null)
                    {
                        ResultCode = GP_Return.GP_ERR_FingerNotFound;
                        return false;
                    }
                    FingerTemplate fingertemp = new FingerTemplate();
                    fingertemp.Template = new byte[512];

                    Array.Copy(user.Fingers[i].template, 0, fingertemp.Template, 0, 384);
                    Array.Copy(BitConverter.GetBytes(user.Fingers[i].checkSum), 0, fingertemp.Template, 384, 2);
                    template[i * 2] = fingertemp;
                    FingerTemplate fingertemp1 = new FingerTemplate();
                    fingertemp1 = new FingerTemplate();
                    fingertemp1.Template = new byte[512];
                    Array.Copy(user.Fingers[i].templateConfirm, 0, fingertemp1.Template, 0, 384);
                    Array.Copy(BitConverter.GetBytes(user.Fingers[i].checkSumConfirm), 0, fingertemp1.Template, 384, 2);
                    template[i * 2 + 1] = fingertemp1;
                }
                int datalenght = 0;
                if (template.Length != 0)
                {
                    // The last slot's first two bytes decide between FingersCount*2 and
                    // FingersCount frames.
                    if (template[(user.FingersCount * 2) - 1].Template[0] != 0x0 && template[(user.FingersCount * 2) - 1].Template[1] != 0x0)
                        datalenght = user.FingersCount * 2;
                    else datalenght = user.FingersCount;
                }

                // Packet is reset to a zeroed 1024-byte buffer; the person fields and nibble
                // packing that follow match the IP overload.
                Packet = new byte[1024];

                SetCommand(0x1d);
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0x0);
                SetDestinationID(DevID);
                //command[15][16][17][18] = number of Person
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(user.PersonNumber & 0xffffffff)), 0, Packet, 15, 4);

                //command[23] = PersonNumber
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(user.PersonNumber & 0xffffffff)), 0, Packet, 23, 4);

                //command[19][20][21][22] = PIN      
                Array.Copy(BitConverter.GetBytes(user.Password), 0, Packet, 19, 4);

                //command[27] = CardID
                Array.Copy(BitConverter.GetBytes(user.CardID), 0, Packet, 27, 4);

                //command[31] = AuthMode
                Packet[31] = (byte)user.AuthMode;

                //command[32] = AdminLevel in the low bits, bits 32..35 of PersonNumber in the high bits
                Packet[32] = Convert.ToByte((byte)user.AdminLevel | ((user.PersonNumber & (0xFL << 32)) >> 28));

                //command[33] = Fingers count
                Packet[33] = (byte)user.Fingers.Count;

                //command[34] = AccessRelay
                Packet[34] = (byte)user.AccessRelay;
                //command[35] = Group of user
                Packet[35] = user.Group;
                //whit Exra Data
                Packet[14] = 0x18;
                SetExtraData(datalenght);
                Make_Packet();
                // Timeouts are set on the caller's stream and stay in effect after this call
                // returns.
                NetworkStream networkStream = Client.GetStream();
                networkStream.ReadTimeout = 20000;
                networkStream.WriteTimeout = 20000;
                if (networkStream.CanWrite & networkStream.CanRead)
                {
                    networkStream.Write(Packet, 0, GetDataLength() + 17);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                    // Success on the header returns with the connection still open.
                    if (IsValid() && GetError() == (byte)GP_Return.GP_CommandExecuteSuccessfully)
                    {
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    else
                    {
                        // Only PacketAcknowledge leads on to the template frames.
                        if (IsValid() && GetError() == (byte)GP_Return.GP_PacketAcknowledge)
                        //whit ExtraData
                        {
                            // One frame per slot in order, with condition bits chosen by
                            // DuplicateCheckFinger as in the other overloads.
                            for (int i = 0; i < datalenght; i++)
                            {
                                SetCommand(0x1d);
                                if (DuplicateCheckFinger)
                                {
                                    if (i % 2 != 0)
                                        SetConditionBits(0x42);
                                    else
                                        SetConditionBits(0x2);
                                }
                                else
                                {
                                    SetConditionBits(0x42);
                                }

                                SetFrameNumber(0x0);
                                SetDestinationID(DevID);
                                SetExtraData(datalenght);
                                // The first 388 bytes of each slot are sent, and the error flag
                                // follows before Make_Packet.
                                SetDatawithChkSum(template[i].Template, 388);
                                SetErrFlag((byte)GP_Return.GP_CommandExecuteSuccessfully);
                                Make_Packet();

                                networkStream.Write(Packet, 0, GetDataLength() + 17);
                                Thread.Sleep(TimeOutBetweenSendAndRecive);
                                Packet = new byte[Client.ReceiveBufferSize];
                                networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                                // PacketAcknowledge or CommandExecuteSuccessfully means continue. Any other code is
                                // returned with false, and the connection is left open.
                                if (!(IsValid() && GetError() == (byte)GP_Return.GP_PacketAcknowledge | GetError() == (byte)GP_Return.GP_CommandExecuteSuccessfully))
                                {
                                    ResultCode = (GP_Return)GetError();
                                    return false;
                                }
                                Thread.Sleep(50);
                            }
                            // ResultCode is the last reply's code; the connection remains open for
                            // the caller.
                            ResultCode = (GP_Return)GetError();
                            return true;
                        }
                        else
                        {
                            
                            // Any other header reply is returned as the result code.
                            ResultCode = (GP_Return)GetError();
                            return false;
                        }
                    }
                }
                else
                {
                    // The caller's stream cannot both read and write, so the call fails with
                    // Unknown.
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Message-text match reported as success; other exceptions return false.
                if (ex.Message.Contains("Unable to read data from the transport connection: A connection attempt"))//Multi HandShake Req. From Dev. to PC 
                {
                    exception = new Exception();
                    ResultCode = GP_Return.GP_SUCCESS;
                    return true;
                }
                else
                {
                    exception = ex;
                    return false;
                }

            }

        }
        /// <summary>
        /// This method get records From flash memory
        /// </summary>
        /// <returns>True if you sucssesful and False if you was not</returns>
        public bool RecoverLogsFromFlash(string FilePath,List<ulong>users,DateTime From, DateTime To,ref List<Record>Records, ref GP_Return ResultCode, out Exception exception)
        {          
            // Reads a flash dump file and returns the access records that fall strictly between
            // From and To, optionally limited to the given user ids. A missing file gives
            // InvalidFile. A file too short to contain offset 2114 throws IndexOutOfRangeException
            // into the catch, which returns false with ResultCode still Unknown.
            try
            {
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                if (!File.Exists(FilePath))
                {
                    ResultCode = GP_Return.GP_ERR_InvalidFile; 
                    return false;
                }
                // The whole file is loaded into memory at once.
                byte[] Log = File.ReadAllBytes(FilePath);
                int logLen = Log.Length;
                int TotalCount = BitConverter.ToUInt16(Log, 0);
                // The byte at 2114 sizes the sections skipped before the records: 6 bytes plus
                // 9×528 bytes per unit after 2115 bytes. For example, a value of 2 puts the first
                // record at 2115 + 12 + 9504 = 11631.
                byte RecordSize = Log[2114];
                int offset = 2115 + (RecordSize * 6) + (RecordSize * 9 * 528);
                Records = new List<Record>();

                // Records are 12 bytes each, and integer division ignores a trailing partial
                // record. A file that ends before offset gives a count of zero or less, so the
                // loop does not run and an empty list is returned as success.
                int RCount = (logLen - offset) / 12;
                for (int i = 0; i < RCount; i++)
                {
                    Record record = new Record();
                    // Record layout: bytes 0..3 are a timestamp passed to
                    // ConvertOBVIDOR2DateTimeToLocalTime, 4..7 user id, 8 event, 9 PreCard, 10
                    // access level and 11 relay activity.
                    record.dateTime = ConvertOBVIDOR2DateTimeToLocalTime(BitConverter.ToInt32(Log, offset));
                    record.AccessLevel = Log[offset + 10];
                    record.UserID = BitConverter.ToUInt32(Log, offset + 4);
                    record.EventID = Log[offset + 8];
                    record.PreCard = Log[offset + 9];
                    record.RelayActivity = Log[offset + 11];
                    // Both bounds are exclusive, so a record stamped exactly at From or To is
                    // dropped.
                    if (record.dateTime<To && record.dateTime>From)
                        {
                            // An empty users list means no user filter.
                            if (users.Count == 0)
                            {
                                Records.Add(record); 
                            }
                            else
                            {
                                // The id is converted to a 32-bit value and widened to ulong for
                                // the list's Contains.
                                if (users.Contains(Convert.ToUInt32(record.UserID)))
                                    {
                                    Records.Add(record);
                                }
                            }                        
                    }
                    // Advances to the next 12-byte record whether or not this one was kept.
                    offset = offset + 12;
                }
                // Success is reported even when no record matched.
                ResultCode = GP_Return.GP_SUCCESS;
                return true;
            }           
            catch (Exception ex)
            {
                // ResultCode keeps the value set before the failure.
                exception = ex;
                return false;
            }
                       
        }

        /// <summary>
        /// This method get records From flash memory
        /// </summary>
        /// <returns>True if you sucssesful and False if you was not</returns>
        public bool RecoverLogsFromFlash_10(string FilePath, List<ulong> users, DateTime From, DateTime To, ref List<Record> Records, ref GP_Return ResultCode, out Exception exception)
        {
            // Uses the same file layout and filtering as RecoverLogsFromFlash. The difference is
            // that byte 10 of each record is split into an access level and the high bits of the
            // user id. Any exception is also rethrown to the caller instead of returning false.
            try
            {
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                if (!File.Exists(FilePath))
                {
                    ResultCode = GP_Return.GP_ERR_InvalidFile;
                    return false;
                }
                byte[] Log = File.ReadAllBytes(FilePath);
                int logLen = Log.Length;
                int TotalCount = BitConverter.ToUInt16(Log, 0);
                byte RecordSize = Log[2114];
                int offset = 2115 + (RecordSize * 6) + (RecordSize * 9 * 528);
                Records = new List<Record>();

                int RCount = (logLen - offset) / 12;
                for (int i = 0; i < RCount; i++)
                {
                    Record record = new Record();
                    record.dateTime = ConvertOBVIDOR2DateTimeToLocalTime(BitConverter.ToInt32(Log, offset));
                    // The low nibble of byte 10 is the access level, and its high nibble, shifted
                    // left 28, becomes user id bits 32..35. For example, id bytes giving 5 with
                    // byte 10 = 0x31 yield AccessLevel 1 and UserID 0x300000005, the same packing
                    // EnrollUser_Ten writes at offset 32.
                    record.AccessLevel = (byte)(Log[offset + 10] & 0x0f);
                    record.UserID = (BitConverter.ToUInt32(Log, offset + 4) | ((long)(Log[offset + 10] & 0xf0) << (32 - 0x4)));
                    record.EventID = Log[offset + 8];
                    record.PreCard = Log[offset + 9];
                    record.RelayActivity = Log[offset + 11];
                    // Bounds are exclusive and an empty users list keeps all users, as in
                    // RecoverLogsFromFlash.
                    if (record.dateTime < To && record.dateTime > From)
                    {
                        if (users.Count == 0)
                        {
                            Records.Add(record);
                        }
                        else
                        {
                            if (users.Contains(Convert.ToUInt32(record.UserID)))
                            {
                                Records.Add(record);
                            }
                        }

                    }
                    offset = offset + 12;
                }
                ResultCode = GP_Return.GP_SUCCESS;
                return true;
            }
            catch (Exception)
            {
                // The caller receives the original exception with its stack trace, and the bool
                // and out parameter are not returned on this path.
                throw;
            }

        }

        /// <summary>
        /// This method copy user from Device to another Device
        /// </summary>
        public bool EnrollUserFromDeviceToDevice(int FromDevID, string FromIP, ushort FromPort, int ToDevID, string ToIP, ushort ToPort, ref List<PersonInfo> users, ref GP_Return ResultCode, out Exception exception)
        {
            // The person numbers already in users select who is copied. GetUserInfo_10 overwrites
            // each entry with the source device's record and templates, and the same list is then
            // enrolled on the target.
            try
            {
                // Progress starts at zero for the list's count; GetUserInfo_10 updates the same
                // progress field per person.
                progress = ProgressUnit(0, users.Count);
                // The source device is disabled for 5000 per person before reading; for example 20
                // persons give 100000.
                DisablePeripheral(FromDevID, FromIP, FromPort,5000*users.Count, ref ResultCode, out exception);
                if (!GetUserInfo_10(FromDevID, FromIP, FromPort, ref users, ref ResultCode, out exception))
                {
                    return false;
                }
                // The target is disabled for the same span before it is written.
                DisablePeripheral(ToDevID, ToIP, ToPort, 5000 * users.Count, ref ResultCode, out exception);
                // Writes the filled list through the EnrollUser_Ten overload that takes the list;
                // a false result returns at once, and the finally block still runs.
                if (!EnrollUser_Ten(ToDevID, ToIP, ToPort, ref users, false,ref ResultCode, out exception))
                {
                    return false;
                }
                ResultCode = GP_Return.GP_SUCCESS;
            }
            catch(Exception ex)
            {
                // In this path ResultCode becomes Unknown and the method returns false.
                exception = ex;
                ResultCode = GP_Return.GP_ERR_Unknown;
                return false;
            }
            finally
            {
                // Runs on every path, including early returns and the catch, so both devices are
                // re-enabled and progress reaches 100 whether or not the copy worked. Since
                // exception is passed as an out argument, the caller sees the exception assigned
                // by the target's EnablePeripheral call.
                progress = 100;
                EnablePeripheral(FromDevID, FromIP, FromPort, ref ResultCode, out exception);
                EnablePeripheral(ToDevID, ToIP, ToPort, ref ResultCode, out exception);
            }
                       
            // Reached only when both the read and the enrollment succeeded.
            return true;
        }


        /// <summary>
        /// This method get person info from device for 10 software
        /// </summary>
        public bool GetUserInfo_10(int DevID, string IP, ushort port, ref List<PersonInfo> personinfos, ref GP_Return ResultCode, out Exception exception)
        {
            // Fills each PersonInfo in the list in place. For every entry it requests the record
            // matching its PersonNumber and then that person's templates, all over one connection
            // held in the shared Client and networkStream fields.
            try
            {
                // Waits StartTimeOut before connecting.
                System.Threading.Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                Client = new TcpClient(IP, port);
                networkStream = Client.GetStream();
                // Read and write timeouts are 200000 milliseconds, ten times those of the enroll
                // methods.
                networkStream.ReadTimeout = 200000;
                networkStream.WriteTimeout = 200000;
                int i = 0;
                foreach (var item in personinfos)
                {
                    // Progress reflects the index of the person being requested.
                    progress = ProgressUnit(i, personinfos.Count);         
                    //Response layout
                    //15,16,17,18  PersonNumber
                    //19,20,21,22  Password
                    //27,28,29,30  CardID
                    //31             AuthMode
                    //32             AdminLevel (low bits) and high bits of PersonNumber
                    //33             FingerCount
                    //34             AccessRelay
                    //35             Group
                    //36             Reserved 
                    int FingerExpresion;
                    byte[] template = new byte[512];
                    // Command 0x1e with no data asks for one person. The person number travels in
                    // extra data as its low 32 bits through Convert.ToInt32, which throws
                    // OverflowException when those bits exceed 2147483647 and ends the whole call
                    // in the catch.
                    SetCommand(0x1e);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0x0);
                    SetDestinationID(DevID);
                    SetNotData();                 
                    SetExtraData(Convert.ToInt32(item.PersonNumber&0xffffffff));
                    Make_Packet();
                    // When the stream cannot both read and write, this person is left unchanged
                    // and the loop moves on.
                    if (networkStream.CanWrite & networkStream.CanRead )
                    {
                        // A fixed 200 ms wait separates the request from the read.
                        networkStream.Write(Packet, 0, GetDataLength() + 17);
                        Thread.Sleep(200);
                        Packet = new byte[Client.ReceiveBufferSize];
                        networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                        int start = 15;
                        // A PacketFinish reply still carries a full user record. That
                        // record is taken with no templates fetched, and the person's Fingers list
                        // is left unchanged.
                        if (IsValid() && GetError() == (byte)GP_Return.GP_PacketFinish)
                        {
                            // PersonNumber joins the 32 bits at 15..18 with the high nibble of
                            // byte 32 as bits 32..35, and AdminLevel is that byte's low nibble.
                            // For example, bytes 15..18 giving 5 with byte 32 = 0x31 yield
                            // PersonNumber 0x300000005 and AdminLevel 1.
                            item.PersonNumber = BitConverter.ToUInt32(Packet, start)|((long)(Packet[start+17]&0xf0) << (32-0x4));               
                            item.Password = BitConverter.ToInt32(Packet, start + 4);
                            item.CardID = BitConverter.ToUInt32(Packet, start + 12);
                            item.AuthMode = (UserAuthMode)Packet[start + 16];
                            item.AdminLevel = (PersonSecurityLevel)(byte)(Packet[start + 17]&0x0f);
                            item.FingersCount = Packet[start + 18];
                            item.AccessRelay = (AccessRelay)Packet[start + 19];
                            item.Group = Packet[start + 20];
                            item.Reserved = Packet[start + 21];
                            continue;
                        }
                        else if (IsValid() && GetError() == (byte)GP_Return.GP_CommandExecuteSuccessfully)
                        {
                            // Same record decoding as the PacketFinish branch, after which the
                            // templates are fetched.
                            item.PersonNumber = BitConverter.ToUInt32(Packet, start)|((long)(Packet[start+17]&0xf0) << (32-0x4)); 
                            item.Password = BitConverter.ToInt32(Packet, start + 4);
                            item.CardID = BitConverter.ToUInt32(Packet, start + 12);
                            item.AuthMode = (UserAuthMode)Packet[start + 16];
                            item.AdminLevel = (PersonSecurityLevel)(byte)(Packet[start + 17]&0x0f);
                            item.FingersCount = Packet[start + 18];
                            item.AccessRelay = (AccessRelay)Packet[start + 19];
                            item.Group = Packet[start + 20];
                            item.Reserved = Packet[start + 21];
                            // The reply's extra data is the device's template count, and the
                            // existing Fingers list is replaced even when that count is zero.
                            FingerExpresion = GetExtraData();
                            item.Fingers = new List<Finger>();
                            // Templates are requested in pairs: index j is the first capture and
                            // j+1 the confirming one. A count of 4 gives two fingers from indexes
                            // 0 to 3, and an odd count such as 3 still requests index 3.
                            for (int j = 0; j < FingerExpresion; j = j + 2)
                            {
                                Finger finger = new Finger();
                                byte[] temp = new byte[512];

                                // Each template request carries no data, the template index in
                                // extra data and error flag 3; a 10 ms pause precedes the write
                                // and a 50 ms pause the read.
                                SetConditionBits(2);
                                SetFrameNumber(0);
                                SetDestinationID(DevID);
                                SetNotData();
                                SetExtraData(j);
                                SetErrFlag(3);
                                Make_Packet();
                                Thread.Sleep(10);
                                networkStream.Write(Packet, 0, GetDataLength() + 17);
                                Thread.Sleep(50);
                                Packet = new byte[Client.ReceiveBufferSize];
                                networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                                // If a reply is not CommandExecuteSuccessfully, that half of the finger stays null
                                // but the finger is still added.
                                if (IsValid() && GetError() == (byte)GP_Return.GP_CommandExecuteSuccessfully)
                                {
                                    // Reply bytes 15..398 are the 384 template bytes, and a 32-bit
                                    // checksum follows at 399..402.
                                    finger.template = new byte[384];
                                    Array.Copy(Packet, 15, finger.template, 0, 384);
                                    finger.checkSum = BitConverter.ToInt32(Packet, 399);
                                }

                                SetConditionBits(2);
                                SetFrameNumber(0);
                                SetDestinationID(DevID);
                                SetNotData();
                                // The same request again for the confirming capture at index j+1.
                                SetExtraData(j+1);
                                SetErrFlag(3);
                                Make_Packet();
                                Thread.Sleep(10);
                                networkStream.Write(Packet, 0, GetDataLength() + 17);
                                Thread.Sleep(50);
                                Packet = new byte[Client.ReceiveBufferSize];
                                networkStream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                                if (IsValid() && GetError() == (byte)GP_Return.GP_CommandExecuteSuccessfully)
                                {
                                    finger.templateConfirm = new byte[384];
                                    Array.Copy(Packet, 15, finger.templateConfirm, 0, 384);
                                    finger.checkSumConfirm = BitConverter.ToInt32(Packet, 399);
                                }

                                // The finger is added whatever its two replies were.
                                item.Fingers.Add(finger);
                                Thread.Sleep(20); 
                            }

                        }

                    }
                    // Moves the progress index on and pauses 20 ms before the next person.
                    i++;
                    Thread.Sleep(20); 
                    
                }              

                // Success is reported once every entry has been tried, even if some replies were
                // neither PacketFinish nor CommandExecuteSuccessfully and left those entries
                // unchanged.
                ResultCode = GP_Return.GP_SUCCESS;
                return true;
            }
            catch (Exception ex)
            {
                // ResultCode stays Unknown on this path.
                exception = ex;
                return false;
            }
            finally
            {
                // The stream and client are closed on every path, and a Close that throws is
                // ignored so it cannot replace the method's result.
                try
                {
                    networkStream.Close();

                    Client.Close();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
