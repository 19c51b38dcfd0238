using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.IO;

namespace PriraTo
{
    public partial class SDK
    
    {
        /// <summary>
        /// Receive callback for terminal discovery. It re-arms itself after every datagram, so it
        /// keeps collecting replies until the socket is closed.
        /// </summary>
        public static void OnUdpData(IAsyncResult result)
        {
                
                // this is what had been passed into BeginReceive as the second parameter:
                UdpClient socket = result.AsyncState as UdpClient;
                // points towards whoever had sent the message:
                IPEndPoint source = new IPEndPoint(0, 0);
                // get the actual message and fill out the source:
                socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 5000);
                
                try
                {
                    // source is filled with the sender's address. Once the UdpClient has been
                    // closed, EndReceive throws, which ends the loop below.
                    Byte[] Packet = socket.EndReceive(result, ref source);
                    Console.WriteLine("Got " + Packet.Length + " bytes from " + source);
                }
                catch (Exception)
                {
             
                    // Any receive failure closes the socket. No further BeginReceive is issued, so
                    // discovery stops here and nothing is added for this call.
                    socket.Close();
                    return;
                }
                // Receiving is re-armed before the result is recorded, so the next reply can
                // already be handled. Every datagram adds an entry, and a terminal that answers
                // twice appears twice in UDPresult.
                socket.BeginReceive(OnUdpData, socket);
                FoundedUDPDevice FT = new FoundedUDPDevice();
                FT.IP= source.Address.ToString();
                // Only the sender's address is stored. The payload is read but not parsed.
                UDPresult.Add(FT);
        }
        /// <summary>
        /// To delete user from device
        /// </summary>
        /// <param name="DevID">
        /// ID number of target device
        /// </param>
        /// <param name="IP">
        /// IP adderess that was assigned to device
        /// </param>
        /// <param name="port">
        /// Port Number that assingned to device for connectiong
        /// </param>
        /// <param name="UserID">
        /// User ID for Identifing User
        /// </param>
        /// <param name="ResultCode">
        /// It contains result of operation
        /// GP_SUCCESS is the value for Success
        /// </param>
        /// <param name="exception">
        /// Exception thrown
        /// </param>
        /// <returns>
        /// true Operation was successful and result code is GP_Success
        /// false Operation Failed and result cod is not equal to GP_SUCCESS
        /// </returns>
        public bool DeleteUser(int DevID, string IP, ushort port, long UserID, ref GP_Return ResultCode, out Exception exception)
        {

            // All commands below share one pattern: build a 128-byte request in the instance field
            // Packet, send it, wait, then read the reply back into Packet for IsValid and
            // GetError. Client, Packet and networkStream are instance fields, so two calls running
            // at once on the same SDK object overwrite each other's state.
            try
            {
                // Every command waits StartTimeOut before it touches the network.
                Thread.Sleep(StartTimeOut);
                // ResultCode and exception are set before anything can throw, so the out parameter
                // is always assigned and a failure before the reply reports GP_ERR_Unknown.
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                Client = new TcpClient(IP, port);
                Packet = new byte[128];
                SetCommand(0x1F); // Delete Finger Command
                SetConditionBits(2); // Set Flags
                SetErrFlag(0); // Server Ack Flag For Response
                SetFrameNumber(0);
                SetDestinationID(DevID); // Destination ID
                SetNotData(); 
                // The cast keeps only the low 32 bits and wraps, so a UserID of 0xFFFFFFFF is sent
                // as -1 and any higher bits are dropped.
                SetExtraData((Int32)(UserID & 0xffffffff)); // UserID
       
                // Make_Packet must run last, after every field is set, because it writes the
                // checksum over the finished request.
                Make_Packet(); // Set CheckSum Bytes

                networkStream = Client.GetStream(); // Get Stream
                networkStream.ReadTimeout = ReadTimeout; // Set ReadTimeout
                networkStream.WriteTimeout = WriteTimeout; // WriteTimeout
                if (networkStream.CanWrite && networkStream.CanRead)
                {
                   
                    networkStream.Write(Packet, 0, Packet.Length); // Send Delete Command
                    // This overload waits a fixed 50 ms before reading, while most other commands
                    // wait TimeOutBetweenSendAndRecive.
                    Thread.Sleep(50);
                    // The reply buffer is replaced with one sized to the socket's receive buffer.
                    // A single Read call is taken as the whole response.
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, (Client.ReceiveBufferSize)); // read Response
                    // A reply counts as success only when it passes IsValid and its error field is
                    // 0x3.
                    if (IsValid() && GetError() == 0x3)
                    {
                        ResultCode = GP_Return.GP_SUCCESS; // Result code of function is GP_SUCCESS
                        return true;
                    }
                    else
                    {
                        // On failure, the device's error field is returned as-is through the
                        // GP_Return cast.
                        ResultCode = (GP_Return)GetError(); // Result code of function is Error number
                        return false;

                    }
                }
                else
                {
                    // Reached only when the stream cannot both read and write.
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;

                }

            }
            catch (Exception ex)
            {
                exception = ex; // It Contains Exception
                return false;
            }
            finally
            {
                // This overload opened the connection itself, so it closes both the stream and the
                // client. Close errors are swallowed so they cannot replace the result already
                // being returned.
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
        /// <summary>
        ///  To delete user from device
        /// </summary>
        /// <param name="DevID">
        /// ID number of target device
        /// </param>
        /// <param name="Client">
        /// Open Tcp connection to target device
        /// Because of default tcpport 1161 (TCP) is used 
        /// we eliminated use of two parmaters IP and port
        /// allows us to open a connection to device and test pass a tcp connection to different functions
        /// </param>
        /// <param name="UserID">
        /// User ID for Identifing User
        /// </param>
        /// <param name="ResultCode">
        /// It contains result of operation
        /// GP_SUCCESS is the value for Success
        /// </param>
        /// <param name="exception">
        /// Exception thrown
        /// </param>
        /// <returns>
        /// true Operation was successful and result code is GP_Success
        /// false Operation Failed and result cod is not equal to GP_SUCCESS
        /// </returns>
        public bool DeleteUser(int DevID, TcpClient Client,long UserID, ref GP_Return ResultCode, out Exception exception)
        {

            // Same request as the IP/port overload, but sent on a connection the caller owns.
            try
            {
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                Packet = new byte[128];
                SetCommand(0x1F); // Delte User Command(Finger)
                SetConditionBits(2); // Flag
                SetErrFlag(0);  // Server Ack Flag For Response
                SetFrameNumber(0);
                SetDestinationID(DevID); // Destination device id 
                SetNotData();
                SetExtraData((Int32)(UserID & 0xffffffff));// User Id For Delete
                Make_Packet(); // Set CheckSum Bytes

                // The caller's connection is reused, and the empty finally below leaves it open.
                // Closing it is up to the caller.
                networkStream = Client.GetStream(); // Use Current Tcp Stream
                networkStream.ReadTimeout = ReadTimeout; // Set ReadTimeout
                networkStream.WriteTimeout = WriteTimeout; // Set WriteTimeout

                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    networkStream.Write(Packet, 0, Packet.Length); // Send delte user command.
                    Thread.Sleep(50);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, (Client.ReceiveBufferSize)); // read response
                    if (IsValid() && GetError() == 0x3)
                    {
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    else
                    {
                        // if response was not containing two info above so it is a failed command and result code would be error number
                        ResultCode = (GP_Return)GetError();
                        return false;

                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;


                }

            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
            finally
            {
                // Nothing is closed here, so the caller's TcpClient stays usable for further
                // commands.
                try
                {
                }
                catch (Exception)
                {

                    
                }
               

            }

        
        }


        /// <summary>
        /// Request to device for reset to factory orginal settings (same as reset to DefObjectT structure)
        /// </summary>
        /// <param name="DevID">
        /// ID number of target device
        /// </param>
        /// <param name="IP">
        /// your targert IP
        /// </param>
        /// <param name="port">
        ///  your target port
        /// </param>
        /// <param name="ResultCode">
        /// It contains result of operation
        /// GP_SUCCESS is the value for Success
        /// </param>
        /// <param name="exception">
        /// Exception thrown
        /// </param>
        /// <returns>
        /// true Operation was successful and result code is GP_Success
        /// false Operation Failed and result cod is not equal to GP_SUCCESS
        /// </returns>
        public bool ResetFactorySettings(int DevID, string IP, ushort port, ref GP_Return ResultCode, out Exception exception)
        {

            // Factory reset, command 35, with no user data. The flow is otherwise the same as
            // DeleteUser.
            try
            {
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                Client = new TcpClient(IP, port);  // Open a connection to IP and port.
                Packet = new byte[128];
                SetCommand(35); // Reset to factory command.
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0); // Set Frame Number
                SetDestinationID(DevID);
                SetNotData();
                SetExtraData(0);
                Make_Packet(); // Set CheckSum Bytes

                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;
                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    networkStream.Write(Packet, 0, Packet.Length);  // Send Reset packet to device.
                    // The wait between sending and reading gives the device time to answer before
                    // the single Read.
                    Thread.Sleep(TimeOutBetweenSendAndRecive);

                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, (Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x3)
                    {
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    else
                    {
                        // if response was not containing two info above so it is a failed command and result code would be error number
                        ResultCode = (GP_Return)GetError();
                        return false;

                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;


                }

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
                    // Closes the connection opened at the start of this call.
                    networkStream.Close();
                    Client.Close();
                }
                catch (Exception)
                {

                 
                }
               

            }

        }
        /// <summary>
        /// Request to device for reset to factory orginal settings (same as reset to DefObjectT structure)
        /// </summary>
        /// <param name="DevID">
        /// ID number of target device
        /// </param>
        /// <param name="Client">
        /// Open Tcp connection to target device
        /// Because of default tcpport 1161 (TCP) is used 
        /// we eliminated use of two parmaters IP and port
        /// allows us to open a connection to device and test pass a tcp connection to different functions
        /// </param>
        /// <param name="ResultCode">
        /// It contains result of operation
        /// GP_SUCCESS is the value for Success
        /// </param>
        /// <param name="exception">
        /// Exception thrown
        /// </param>
        /// <returns>
        /// true Operation was successful and result code is GP_Success
        /// false Operation Failed and result cod is not equal to GP_SUCCESS
        /// </returns>
        public bool ResetFactorySettings(int DevID,TcpClient Client, ref GP_Return ResultCode, out Exception exception)
        {

            // Uses the caller's connection, which is not closed afterwards.
            try
            {
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
               
                Packet = new byte[128];
                SetCommand(35);// Reset to factory command.
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetNotData();
                SetExtraData(0);
                Make_Packet(); // Set CheckSum Bytes

                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;
                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    networkStream.Write(Packet, 0, Packet.Length);  // Send Reset packet
                    Thread.Sleep(TimeOutBetweenSendAndRecive);

                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, (Client.ReceiveBufferSize)); // Read response
                    if (IsValid() && GetError() == 0x3)
                    {
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    else
                    {
                        // if response was not containing two info above so it is a failed command and result code would be error number
                        ResultCode = (GP_Return)GetError();
                        return false;

                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;


                }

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
                 
                }
                catch (Exception)
                {
                   
                }
               

            }

        }


        /// <summary>
        /// To delete all users from device
        /// </summary>
        /// <param name="DevID">
        ///  ID number of target device
        /// </param>
        /// <param name="IP">
        /// Your target IP
        /// </param>
        /// <param name="port">
        /// Your target port number
        /// Maybe you want to change it
        /// </param>
        /// <param name="ResultCode">
        /// It contains result of operation
        /// GP_SUCCESS is the value for Success
        /// </param>
        /// <param name="exception">
        /// Exception thrown
        /// </param>
        public bool DeleteAllUsers(int DevID,string IP,ushort port, ref GP_Return ResultCode, out Exception exception)
        {

            // Delete-all, command 32, with no parameters. The acknowledgement rule is the same:
            // IsValid plus error 0x3.
            try
            {
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                Client = new TcpClient(IP, port);// Open a connection to IP and port.
                Packet = new byte[128];
                SetCommand(32); // Command For Delete All Users
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetNotData();
                SetExtraData(0);
                Make_Packet(); // Set CheckSum Bytes

                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;
                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    networkStream.Write(Packet, 0, Packet.Length); // Send delte all users packet to device
                    Thread.Sleep(TimeOutBetweenSendAndRecive);

                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, (Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x3)
                    {
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    else
                    {
                        // if response was not containing two info above so it is a failed command and result code would be error number
                        ResultCode = (GP_Return)GetError();
                        return false;

                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;

                }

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
                    networkStream.Close();
                    Client.Close();
                }
                catch (Exception)
                {
                 
                 
                }
               

            }

        
        }

        /// <summary>
        /// To delete all users from device
        /// </summary>
        /// <param name="DevID">
        ///   ID number of target device
        /// </param>
        /// <param name="Client">
        /// Open Tcp connection to target device
        /// Because of default tcpport 1161 (TCP) is used 
        /// we eliminated use of two parmaters IP and port
        /// allows us to open a connection to device and test pass a tcp connection to different functions
        /// </param>
        /// <param name="ResultCode">
        /// It contains result of operation
        /// GP_SUCCESS is the value for Success
        /// </param>
        /// <param name="exception">
        /// Exception thrown
        /// </param>
        /// <returns>
        /// true Operation was successful and result code is GP_Success
        /// false Operation Failed and result cod is not equal to GP_SUCCESS
        /// </returns>
        public bool DeleteAllUsers(int DevID, TcpClient Client, ref GP_Return ResultCode, out Exception exception)
        {

            // Uses the caller's connection, which stays open afterwards.
            try
            {
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                
                Packet = new byte[128];
                SetCommand(32);// Command For Delete All Users
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetNotData();
                SetExtraData(0);
                Make_Packet(); // Set CheckSum Bytes

                networkStream = Client.GetStream(); 
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;
                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    networkStream.Write(Packet, 0, Packet.Length);// Sending delete all users packet
                    Thread.Sleep(TimeOutBetweenSendAndRecive);

                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, (Client.ReceiveBufferSize)); // read response
                    if (IsValid() && GetError() == 0x3)
                    {
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    else
                    {
                        // if response was not containing two info above so it is a failed command and result code would be error number
                        ResultCode = (GP_Return)GetError();
                        return false;

                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;

                }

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
                  
                }
                catch (Exception)
                {
                 
                }
               

            }

        }

            /// <summary>
            /// To set background image of a device
        /// </summary>
        /// <param name="DevID">
        /// ID number of target device
        /// </param>
        /// <param name="IP">
        /// your target IP
        /// </param>
        /// <param name="port">
        /// your target port number
        /// </param>
        /// <param name="Path">
        /// Path of your background image
        /// </param>
        /// <param name="ResultCode">
        /// It contains result of operation
        /// GP_SUCCESS is the value for Success
        /// </param>
        /// <param name="exception">
        /// Exception thrown
        /// </param>
        public bool SetBackground(int DevID, string IP, ushort port, string Path, ref GP_Return ResultCode, out Exception exception)
        {

            // Uploads the image in two stages. The first request announces the transfer; then the
            // file data goes out in chunks of up to 528 bytes, each behind a 12-byte prefix.
            try
            {
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                Client = new TcpClient(IP, port); // Open a connection to IP and port.
                // 153612 is 12 header bytes plus 153600 data bytes, and 153600 = 320 × 480.
                Byte[] Packet2 = new byte[153612];
                Byte[] Packet3 = new byte[550];
                int[] num = new int[3];
                int flesize;
                // cout starts at 12 so the 12-byte header of three Int32 values is skipped when
                // chunks are taken.
                int cout = 12;
                int pcout = 0;
                // The header is read with BitConverter in the machine's byte order. A file shorter
                // than 12 bytes throws and ends up in the catch.
                byte[] file = System.IO.File.ReadAllBytes(Path); // Reading file bytes.
                num[0] = BitConverter.ToInt32(file, 0);
                num[1] = BitConverter.ToInt32(file, 4);
                num[2] = BitConverter.ToInt32(file, 8);
                flesize = file.Length;
                Packet2 = file;
                // The file is rejected when either check fails: the first header value is not
                // the product of the other two, or the file length is not that first value plus
                // 12. For example, a header of 153600, 320, 480 with a length of 153612 passes
                // both.
                if (!((num[0] == (num[1] * num[2]))) || !((flesize == num[0] + 12)))
                {
                    ResultCode = GP_Return.GP_ERR_InvalidFile;
                    return false;
                }
                Packet = new byte[128];
                SetCommand(20); // Command to set image.
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetNotData();
                SetExtraData(0);


                Make_Packet();
                networkStream = Client.GetStream(); // Get stream.
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;
                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    // The device must acknowledge this first request with 0x3 before any chunk is
                    // sent. Any other reply ends the call with the device's error number.
                    networkStream.Write(Packet, 0, Packet.Length); // Send setimage packet For acceptable response.
                    Thread.Sleep(TimeOutBetweenSendAndRecive);
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, (Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x3)
                    {
                        
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;

                    }
                    //  Start Sending file with 528 bytes each time
                    while (cout < flesize)
                    {

                        // Only the first 12 bytes of the marker string are copied, and they fill
                        // the prefix ahead of the chunk data.
                        Array.Copy(Encoding.ASCII.GetBytes("RecievObvidor"), Packet3, 12);
                        // Full chunks are 528 data bytes, or 540 with the prefix. With 153600 data
                        // bytes that gives 290 full chunks (153120 bytes) and a last chunk of 480.
                        if (flesize - cout > 528)
                        {
                            Array.Copy(Packet2, cout, Packet3, 12, 528);
                            SetAllPacket(Packet3, 540);
                            cout = cout + 528;
                               pcout = 540;
                        }
                        else if (flesize - cout > 0)
                        {
                            // The final partial chunk holds whatever is left after the full
                            // 528-byte chunks.
                            Array.Copy(Packet2, cout, Packet3, 12, flesize - cout);
                            SetAllPacket(Packet3, flesize - cout);
                            pcout = flesize - cout + 12;
                            cout = flesize;
                        }
                        Packet = new byte[600];
                        SetCommand(20);// Command to set image.
                        SetConditionBits(2);
                        SetErrFlag(0);
                        SetFrameNumber(0);
                        SetDestinationID(DevID);
                        SetExtraData(0);
                        SetData(Packet3, pcout); // The prefix and the chunk are the frame's data.
                        // Overrides the SetErrFlag(0) a few lines above, so each chunk request
                        // goes out with flag 6.
                        SetErrFlag(6);


                        Make_Packet(); // Set CheckSum Bytes

                        networkStream.Write(Packet, 0, Packet.Length); // Send One packet that each packet contatining 528 bytes
                        Thread.Sleep(TimeOutBetweenSendAndRecive);
                        Packet = new byte[Client.ReceiveBufferSize];
                       
                        networkStream.Read(Packet, 0, (Client.ReceiveBufferSize));
                        // For a chunk, either 0x8 or 0x3 from the device is accepted.
                        if (IsValid() && (GetError() == 0x8 || GetError() == 0x3))
                        {
                            
                        }

                        else
                        {
                            // if response was not containing two info above so it is a failed command and result code would be error number
                            ResultCode = (GP_Return)GetError();
                            return false;
                        }
                    }
                    ResultCode = GP_Return.GP_SUCCESS;
                       
                

                    // Finish Send file

                }



                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;


                }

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
                    networkStream.Close();
                    Client.Close();
                }
                catch (Exception)
                {

                }
            }
            return true;

        }

        /// <summary>
        /// To Reset device settings(Keeps usrInfo,fingers,settings info)
        /// </summary>
        /// <param name="DevID">
        /// ID number of target device
        /// </param>
        /// <param name="IP">
        /// your target IP
        /// </param>
        /// <param name="port">
        ///  your target port number
        /// </param>
        /// <param name="ResultCode">
        /// It contains result of operation
        /// GP_SUCCESS is the value for Success
        /// </param>
        /// <param name="exception">
        /// Exception thrown
        /// </param>
        public bool Reset(int DevID, string IP, ushort port, ref GP_Return ResultCode, out Exception exception)
        {

            // Settings reset, command 37. The flow is the same as ResetFactorySettings.
            try
            {
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
                Client = new TcpClient(IP, port);// Open a connection to IP and port.
                Packet = new byte[128];
                SetCommand(37); // Command to reset device without loosing data.
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetNotData();
                SetExtraData(0);
                Make_Packet();// Set CheckSum Bytes

                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;
                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    networkStream.Write(Packet, 0, Packet.Length);// Send Reset packet to device.
                    Thread.Sleep(TimeOutBetweenSendAndRecive);

                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, (Client.ReceiveBufferSize)); // Read response
                    if (IsValid() && GetError() == 0x3)
                    {
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    else
                    {
                        // if response was not containing two info above so it is a failed command and result code would be error number
                        ResultCode = (GP_Return)GetError();
                        return false;

                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;


                }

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
                    // Closes the connection opened at the start of this call.
                    networkStream.Close();
                    Client.Close();
                }
                catch (Exception)
                {

                    
                }
              
            }

        }


        /// <summary>
        /// To Reset device settings(Keeps usrInfo,fingers,settings info)
        /// </summary>
        /// <param name="DevID">
        /// ID number of target device
        /// </param>
        /// <param name="Client">
        /// Open Tcp connection to target device
        /// Because of default tcpport 1161 (TCP) is used 
        /// we eliminated use of two parmaters IP and port
        /// allows us to open a connection to device and test pass a tcp connection to different functions
        /// </param>
        /// <param name="ResultCode">
        /// It contains result of operation
        /// GP_SUCCESS is the value for Success
        /// </param>
        /// <param name="exception">
        /// Exception thrown
        /// </param>
        /// <returns>
        /// true Operation was successful and result code is GP_Success
        /// false Operation Failed and result cod is not equal to GP_SUCCESS
        /// </returns>
        public bool Reset(int DevID, TcpClient Client, ref GP_Return ResultCode, out Exception exception)
        {

            // Uses the caller's connection, which is left open.
            try
            {
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
              
                Packet = new byte[128];
                SetCommand(37); // Command to reset device without loosing data.
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetNotData();
                SetExtraData(0);
                Make_Packet();// Set CheckSum Bytes

                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;
                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    networkStream.Write(Packet, 0, Packet.Length); // Send Reset packet to device.
                    Thread.Sleep(TimeOutBetweenSendAndRecive);

                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, (Client.ReceiveBufferSize)); // Read response
                    if (IsValid() && GetError() == 0x3)
                    {
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    else
                    {
                        // if response was not containing two info above so it is a failed command and result code would be error number
                        ResultCode = (GP_Return)GetError();
                        return false;

                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;


                }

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

                }
                catch (Exception)
                {
               
                }
               

            }

        }

        /// <summary>
        /// Device will announce that Identification is failed
        /// </summary>
        /// <param name="DevID">
        /// ID number of target device
        /// </param>
        /// <param name="Client">
        /// Open Tcp connection to target device
        /// Because of default tcpport 1161 (TCP) is used 
        /// we eliminated use of two parmaters IP and port
        /// allows us to open a connection to device and test pass a tcp connection to different functions
        /// </param>
        /// <param name="ResultCode">
        /// It contains result of operation
        /// GP_SUCCESS is the value for Success
        /// </param>
        /// <param name="exception">
        /// Exception thrown
        /// </param>
        /// <returns>
        /// true Operation was successful and result code is GP_Success
        /// false Operation Failed and result cod is not equal to GP_SUCCESS
        /// </returns>
        public bool IdentifyFailed(int DevID, TcpClient Client, ref GP_Return ResultCode, out Exception exception)
        {

            // Command 23 with no payload. The reply is checked the same way as the other commands.
            try
            {
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
             
                Packet = new byte[128];
                SetCommand(23);// Command to let the device that identification is failed
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetNotData();
                SetExtraData(0);
                Make_Packet();// Set CheckSum Bytes
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;
                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);

                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, (Client.ReceiveBufferSize)); // Read Response
                    if (IsValid() && GetError() == 0x3)
                    {
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    else
                    {
                        // if response was not containing two info above so it is a failed command and result code would be error number
                        ResultCode = (GP_Return)GetError();
                        return false;

                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;

                }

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
                }
                catch (Exception)
                {
             
                }
               

            }

        }
        /// <summary>
        /// Device will announce that Identification is Success
        /// </summary>
        /// <param name="DevID">
        /// ID number of target device
        /// </param>
        /// <param name="Client">
        /// Open Tcp connection to target device
        /// Because of default tcpport 1161 (TCP) is used 
        /// we eliminated use of two parmaters IP and port
        /// allows us to open a connection to device and test pass a tcp connection to different functions
        /// </param>
        /// <param name="ResultCode">
        /// It contains result of operation
        /// GP_SUCCESS is the value for Success
        /// </param>
        /// <param name="exception">
        /// Exception thrown
        /// </param>
        /// <returns>
        /// true Operation was successful and result code is GP_Success
        /// false Operation Failed and result cod is not equal to GP_SUCCESS
        /// </returns>
        public bool IdentifySuccess(int DevID, TcpClient Client, PersonInfo user, ref GP_Return ResultCode, out Exception exception)
        {

            // Fills the user fields directly into the request at fixed offsets instead of using
            // SetNotData.
            try
            {
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();
               
                Packet = new byte[128];
                SetCommand(22); // Command to let device that identification is success
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(0); 
                SetDestinationID(DevID);
                // PersonNumber is written at offsets 15 and 23, four bytes each in machine byte
                // order. Convert.ToUInt32 throws OverflowException for negative or too-large
                // values, so the call returns false with that exception.
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(user.PersonNumber)), 0, Packet, 15, 4); // Same As PersonNumber
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(user.PersonNumber)), 0, Packet, 23, 4); // Same As PersonNumber

                // Offsets 19 to 22 hold the password and 27 to 30 the card ID. The layout is 15
                // PersonNumber, 19 Password, 23 PersonNumber, 27 CardID, then single bytes from 31
                // to 35.
                Array.Copy(BitConverter.GetBytes(user.Password), 0, Packet, 19, 4);
                Array.Copy(BitConverter.GetBytes(user.CardID), 0, Packet, 27, 4);
                // Each of these casts keeps only the low byte of the value.
                Packet[31] = (byte)user.AuthMode;
                Packet[32] = (byte)user.AdminLevel;
                Packet[33] = 0;
                Packet[34] = (byte)user.AccessRelay;
                Packet[35] = user.Group;
                // Byte 14 is set by hand here, unlike the other commands, which go through the Set
                // helpers.
                Packet[14] = 0x18; // End Finger Flag
                // The (Int32) cast wraps, so a PersonNumber above int.MaxValue is sent as a
                // negative number.
                SetExtraData((Int32)user.PersonNumber);
                Make_Packet();// Set CheckSum Bytes
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;
                if (networkStream.CanWrite && networkStream.CanRead)
                {
                    networkStream.Write(Packet, 0, Packet.Length);
                    Thread.Sleep(TimeOutBetweenSendAndRecive);

                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, (Client.ReceiveBufferSize));
                    // Unlike the other commands, success here means GetError equals GP_SUCCESS,
                    // and IsValid is not checked.
                    ResultCode = (GP_Return)GetError();
                    if (ResultCode == GP_Return.GP_SUCCESS)
                    {
                        return true;

                    }
                    else
                    {
                        return false;

                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;

                }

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
                }
                catch (Exception)
                {

                   
                }
              

            }

        }

        /// <summary>
        /// To Enable or Disable User to identify
        /// </summary>
        /// <param name="DevID">
        /// ID number of target device
        /// </param>
        /// <param name="IP">
        /// your target IP
        /// </param>
        /// <param name="port">
        /// your target port number
        /// </param>
        /// <param name="UserID">
        /// User ID for identifying user
        /// </param>
        /// <param name="Status">
        /// Set to True for enable
        /// Set to false for disable
        /// </param>
        /// <param name="ResultCode">
        /// It contains result of operation
        /// GP_SUCCESS is the value for Success
        /// </param>
        /// <param name="exception">
        /// Exception thrown
        /// </param>
        /// <returns>
        /// true Operation was successful and result code is GP_Success
        /// false Operation Failed and result cod is not equal to GP_SUCCESS
        /// </returns>
        public bool EnablePerson(int DevID, string IP, ushort port, long UserID, bool Status, ref GP_Return ResultCode, out Exception exception)
        {

            // Enabling uses command 0x2B and disabling uses 0x2C. The user ID is split across the
            // frame-number and extra-data fields.
            try
            {
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                // Masks bits 32 to 35 and shifts them down by 24, so they land at bits 8 to 11 of
                // the frame number. For example, UserID 0x300000001 gives 0x300 (768) here and 1
                // in the extra data. The result is at most 0xF00, so it fits an Int16.
                Int16 highnibble = Convert.ToInt16((UserID & 0xF00000000) >> 24);
              
                exception = new Exception();
                Client = new TcpClient(IP, port);// Open a connection to IP and port.
                // This request buffer is 1024 bytes, not 128, and all of it is written to the
                // stream below.
                Packet = new byte[1024];
                if (Status) // If Status is true
                {
                    SetCommand(0x2B); // So Enable User
                }
                else
                {
                    SetCommand(0x2C); // So Disable User
                }
                SetConditionBits(2);
                SetErrFlag(0);
                SetFrameNumber(highnibble); // Framenumber carries the high nibble of userId (0xF00000000)
                SetDestinationID(DevID);
                SetNotData();
                // Convert.ToInt32 throws OverflowException when the low 32 bits exceed
                // int.MaxValue, for example 0x80000000. The call then returns false with that
                // exception, unlike DeleteUser, whose cast wraps.
                SetExtraData(Convert.ToInt32(UserID & 0xffffffff)); // Low 32 bits of userid
                Make_Packet();
                networkStream = Client.GetStream();
                networkStream.ReadTimeout = ReadTimeout;
                networkStream.WriteTimeout = WriteTimeout;
                if (networkStream.CanWrite && networkStream.CanRead) 
                {
                    networkStream.Write(Packet, 0, Packet.Length); // Send Status Packet.
                    Thread.Sleep(TimeOutBetweenSendAndRecive);

                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, (Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x3)
                    {
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    else
                    {
                        // if response was not containing two info above so it is a failed command and result code would be error number
                        ResultCode = (GP_Return)GetError();
                        return false;

                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;

                }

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
                    // Closes the connection opened at the start of this call.
                    networkStream.Close();
                    Client.Close();
                }
                catch (Exception)
                {

                 
                }
                

            }

        
        }

        /// <summary>
        /// To get settings of device
        /// </summary>
        /// <param name="DevID">
        /// ID number of target device
        /// </param>
        /// <param name="Client">
        /// Open Tcp connection to target device
        /// Because of default tcpport 1161 (TCP) is used 
        /// we eliminated use of two parmaters IP and port
        /// allows us to open a connection to device and test pass a tcp connection to different functions
        /// </param>
        /// <param name="ResultCode">
        /// It contains result of operation
        /// GP_SUCCESS is the value for Success
        /// </param>
        /// <param name="exception">
        /// Exception thrown
        /// </param>
        /// <returns>
        /// true Operation was successful and result code is GP_Success
        /// false Operation Failed and result cod is not equal to GP_SUCCESS
        /// and settings will contains returned value from device
        /// </returns>
        public bool GetSettings(int DevID, TcpClient Client,ref Settings settings, ref GP_Return ResultCode, out Exception exception)
        {

            // Two round trips on the caller's connection. TestConnection supplies the sensor type,
            // which gives the card type, and command 19 returns the stored configuration.
            try
            {
                Thread.Sleep(StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();

                // settings is replaced before any device call, so on failure the caller gets a
                // default Settings object, not the one passed in.
                settings = new Settings();
                byte bsensor = 100;
                byte sensortype = 100;
                // If TestConnection fails, ResultCode is taken from whatever reply TestConnection
                // left in Packet. The exception set there is kept.
                if (!(TestConnection(DevID, Client, ref sensortype, ref bsensor, ref ResultCode, out exception)))
                { 
                  ResultCode =  (GP_Return)GetError();
                  return false;
                }
                // Sensor types 2 and 4 mean EM, 3 and 5 mean Mifare, 6 means HID, and anything
                // else means unknown.
                switch (sensortype)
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
                // A second StartTimeOut delay separates the two requests on the same connection.
                Thread.Sleep(StartTimeOut);

                Packet = new byte[128];
                SetCommand(19); // Command to CommandGetSettings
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
                    // Only the first 17 bytes of the 128-byte request are sent for this command.
                    networkStream.Write(Packet, 0, 17); // Send getsettings packet.
                    // This reply waits 200 ms longer than the other commands.
                    Thread.Sleep(TimeOutBetweenSendAndRecive + 200); // +200
                    Packet = new byte[Client.ReceiveBufferSize];
                    networkStream.Read(Packet, 0, (Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x3)
                    {
                        settings.FingerActivity = Convert.ToBoolean(Packet[15]);
                        settings.MifareActivity = Convert.ToBoolean(Packet[16]);
                        settings.KeyActivity = Convert.ToBoolean(Packet[17]);
                        settings.ENDHCP = Convert.ToBoolean(Packet[18]);
                        settings.ENIR = Convert.ToBoolean(Packet[19]);
                        settings.ServerIP = Packet[26].ToString() + "." + Packet[25].ToString() + "." + Packet[24].ToString() + "." + Packet[23].ToString();
                        // Ports and delays are 4-byte Int32 values in machine byte order.
                        settings.ServerPort = BitConverter.ToInt32(Packet, 27);
                        // Gateway and device IP are read in reverse order, like the server IP and
                        // the mask.
                        settings.Gateway = Packet[34].ToString() + "." + Packet[33].ToString() + "." + Packet[32].ToString() + "." + Packet[31].ToString();

                        settings.DeviceIP = Packet[38].ToString() + "." + Packet[37].ToString() + "." + Packet[36].ToString() + "." + Packet[35].ToString();
                        settings.DevicePort = BitConverter.ToInt32(Packet, 39);
                        settings.Mask = Packet[46].ToString() + "." + Packet[45].ToString() + "." + Packet[44].ToString() + "." + Packet[43].ToString();
                        settings.Password = BitConverter.ToInt32(Packet, 47);
                        // Enum values are cast straight from single bytes with no range check, so
                        // unexpected bytes give undefined enum values.
                        settings.BaudRate = (Baudrate)Packet[51];
                        settings.DelayRelay1 = BitConverter.ToInt32(Packet, 55);
                        settings.DelayRelay2 = BitConverter.ToInt32(Packet, 59);
                        settings.Volume = (Volume)Packet[63];
                        settings.IRSensitive = (IRSensitivity)Packet[64];
                        settings.Background = (BackGround)Packet[65];
                        settings.DeviceMode = (DeviceAuthMode)Packet[66];
                        settings.DevicePreCard = Packet[67];
                        settings.F1PreCard = Packet[68];
                        settings.F2PreCard = Packet[69];
                        settings.F3PreCard = Packet[70];
                        settings.F4PreCard = Packet[71];
                        settings.DayLightSaving = Convert.ToBoolean(Packet[72]);
                        settings.MatchingServer = Packet[73];
                        settings.Language = (Language)Packet[74];
                        // The flag is inverted: a nonzero byte at 75 gives DuplicatedFinger =
                        // false.
                        settings.DuplicatedFinger = !Convert.ToBoolean(Packet[75]);
                        settings.DelayExtGPIO = BitConverter.ToInt32(Packet, 79);
                        settings.KeypadSensitivity = (KeypadSensitivity)Packet[83];
                        settings.MinDelayBetweenTraffict = (MinDelayBetweenTraffict)Packet[84];
                        settings.Version = Packet[85];
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;
                    }
                    else
                    {
                        // if response was not containing two info above so it is a failed command and result code would be error number
                        ResultCode = (GP_Return)GetError();
                        return false;

                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;
                    return false;
              
                }

            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
            finally
            {
                // The caller's connection is left open for further commands.
                try
                {
                }
                catch (Exception)
                {

                    
                }
              

            }

            
        
        }
    }
}
