/*
 * Pushes a fingerprint-module configuration to a device as a chain of command-46 request/reply
 * exchanges, and checks a device with a single command-0 request. Each exchange fills the shared
 * this.Packet through the Set* calls and seals it with Make_Packet. It then writes the packet,
 * sleeps TimeOutBetweenSendAndRecive, and overwrites this.Packet with the reply, so IsValid,
 * GetError and GetExtraData read the answer and not the request. The first overload opens and
 * closes its own TcpClient in this.Client for each step; the second reuses the caller's connection
 * and never closes it. A rejected step stops the chain at once, so later settings are not sent.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace PriraTo
{
    public partial class SDK
    {
        /// <summary>
        /// 设置指纹仪特征码类型
        /// </summary>
        /// <param name="DevID">设备编号</param>
        /// <param name="IP">设备IP</param>
        /// <param name="fingerModuleSetting">指纹模块设置</param>
        /// <param name="ResultCode">返回的设置结果码（0设置成功其他都定义了固定失败类型）</param>
        /// <param name="exception"></param>
        /// <returns>true：设置成功 false：设置失败</returns>
        public bool SetFingerModuleSettings(System.Int32 DevID, System.String IP, System.UInt16 port, System.Boolean IsTemplateTypeChanged, FingerModuleSetting fingerModuleSetting, ref GP_Return ResultCode, out System.Exception exception)
        {
            // Runs up to eleven exchanges in a fixed order. These are template type (only when
            // IsTemplateTypeChanged), rotation, security level, sensitivity, fast-mode level,
            // lighting, free-scan delay, image quality, matching timeout, the byte4 step (only
            // when IsTemplateTypeChanged), and a final exchange led by 0x02. With the flag clear,
            // nine exchanges run. It returns true with GP_SUCCESS only after the last reply is
            // accepted. A false return leaves either a device error in ResultCode or the thrown
            // exception in exception.
            try
            {
                // Waits StartTimeOut before the first connection; this delay is paid on every
                // call, whatever the flags.
                System.Threading.Thread.Sleep(this.StartTimeOut);
                // These defaults hold if an exception escapes: ResultCode stays GP_ERR_Unknown,
                // and exception is a fresh empty Exception rather than null. On a device rejection
                // the caller therefore gets a non-null exception with no cause and has to read
                // ResultCode to learn what happened.
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new System.Exception();
                // Declared once and reassigned by every step, because each step fetches the stream
                // of the TcpClient it has just created.
                System.Net.Sockets.NetworkStream netWorkStream;
                // byte3 is the value sent in the template-type step and byte4 the value sent in
                // the late step that runs only when the template type changed; both are chosen
                // together from AminTemplateType.
                int byte3 = 0;
                int byte4 = 0;
                // Maps AminTemplateType to the byte pair. Suprema, Template_Unknown and any
                // unlisted value all give 0x30/0x30. Ansi changes only byte3, to 0x32, Iso only
                // byte3, to 0x31, and FP7000 only byte4, to 0x31. For example, Finger_Iso sends
                // 0x31 in the first step and 0x30 in the late step.
                switch (fingerModuleSetting.AminTemplateType)
                {
                    case TemplateType.Finger_Suprema:
                        byte3 = 0x30;
                        byte4 = 0x30;
                        break;
                    case TemplateType.Finger_Ansi:
                        byte3 = 0x32;
                        byte4 = 0x30;
                        break;
                    case TemplateType.Finger_FP7000:
                        byte3 = 0x30;
                        byte4 = 0x31;
                        break;
                    case TemplateType.Finger_Iso:
                        byte3 = 0x31;
                        byte4 = 0x30;
                        break;
                    // Template_Unknown and the default branch share the Suprema pair, so an unset
                    // or unexpected template type still sends a definite pair instead of throwing.
                    case TemplateType.Template_Unknown:
                        byte3 = 0x30;
                        byte4 = 0x30;
                        break;
                    default:
                        byte3 = 0x30;
                        byte4 = 0x30;
                        break;
                }
                // This inner try covers only connecting and the optional template-type step. Its
                // catch reports connection failures such as an unreachable host, a refused port or
                // a timeout through exception. Its finally closes this.Client whenever it is
                // non-null, on every way out including the early returns.
                try
                {
                    // The new connection is stored in the shared this.Client field, replacing
                    // whatever an earlier call left there. It is opened even when
                    // IsTemplateTypeChanged is false, in which case nothing is sent on it before
                    // the finally closes it.
                    this.Client = new System.Net.Sockets.TcpClient(IP, (System.Int32)port);
                    netWorkStream = Client.GetStream();
                    // ReadTimeout and WriteTimeout bound the blocking Read and Write; when one
                    // expires the stream throws an IOException, which the catch turns into a false
                    // return with exception set.
                    netWorkStream.ReadTimeout = ReadTimeout;
                    netWorkStream.WriteTimeout = WriteTimeout;
                    #region 指纹格式转换
                    // Skipped entirely when the template type is unchanged, so byte3 only reaches
                    // the device when the caller says the type changed.
                    if (IsTemplateTypeChanged)
                    {
                        // If the stream cannot both write and read, the step fails with
                        // GP_ERR_Unknown without sending anything.
                        if (netWorkStream.CanWrite && netWorkStream.CanRead)
                        {
                            // Every settings step uses the same extra-data layout: a leading 0x01,
                            // the value being set, a per-setting selector byte, and a trailing
                            // 0xFF. Here the value is byte3; Convert.ToByte cannot overflow
                            // because byte3 is at most 0x32.
                            byte[] iXXExtraData = new byte[4] { 0x01, System.Convert.ToByte(byte3), 0x96, 0xFF };
                            // this.Packet is replaced by a fresh zero-filled 128-byte buffer
                            // before the Set* calls, so the request starts from zeros and not from
                            // the bytes of an earlier reply.
                            this.Packet = new byte[128];
                            // Command 46, condition bits 2, error flag 0, frame 0 and no data
                            // payload form the header that every settings step sends; only the
                            // extra data differs. Make_Packet is called last, after every field
                            // has been set, and that order is kept in each step.
                            SetCommand(46);
                            SetConditionBits(2);
                            SetErrFlag(0);
                            SetFrameNumber(0);
                            SetDestinationID(DevID);
                            SetNotData();
                            SetExtraData(iXXExtraData);
                            Make_Packet();
                            // The whole 128-byte buffer is written, whatever part of it
                            // Make_Packet used.
                            netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                            // The fixed sleep gives the device time to answer before Read is
                            // called; Read itself still blocks for up to ReadTimeout if no bytes
                            // have arrived.
                            System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                            // The reply replaces this.Packet in a buffer of ReceiveBufferSize
                            // bytes, and any part not filled by Read stays zero. IsValid and
                            // GetError below parse this buffer, so they have to be called before
                            // the next step reassigns this.Packet.
                            this.Packet = new byte[Client.ReceiveBufferSize];
                            netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                            // A step succeeds only when the reply passes IsValid and its error
                            // value equals 0x61; the empty branch simply falls through to the next
                            // step.
                            if (IsValid() && GetError() == 0x61)
                            {
                            }
                            else
                            {
                                // The device's error value is cast directly into GP_Return, so
                                // ResultCode reports exactly what the reply held; a value with no
                                // matching enum member still casts without error.
                                ResultCode = (GP_Return)GetError();
                                return false;
                            }
                        }
                        else
                        {
                            ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                            return false;
                        }
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // Connection or first-step exceptions end the call here; ResultCode keeps
                    // GP_ERR_Unknown because nothing overwrote it.
                    exception = ex;
                    return false;
                }
                finally
                {
                    // Runs on success, early return and exception alike, so the first connection
                    // never outlives this block; each later step opens its own.
                    if (this.Client != null)
                    {
                        this.Client.Close();
                    }
                }
                // A 50 ms pause separates each closed connection from the next one; the same pause
                // precedes every following step.
                System.Threading.Thread.Sleep(50);

                #region 指纹偏移转换
                // From here on each step lies outside the inner try. A connect, write or read
                // exception goes to the outer catch, which records it and returns false with
                // ResultCode still GP_ERR_Unknown. Each step opens, uses and closes one
                // connection, so the device receives one request per connection.
                this.Client = new System.Net.Sockets.TcpClient(IP, (System.Int32)port);
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    // Rotation step. The setting is cast to byte, which in the default unchecked
                    // context keeps only the low eight bits, so a value of 300 would be sent as
                    // 44.
                    byte[] iXXExtraData = new byte[4] { 0x01, (byte)fingerModuleSetting.FingerRotation, 0x78, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    // On success the client and the stream are closed before the pause. On failure
                    // they are closed before ResultCode is set, so no return from this step leaves
                    // its connection open.
                    if (IsValid() && GetError() == 0x61)
                    {
                        this.Client.Close(); netWorkStream.Close();
                    }
                    else
                    {
                        this.Client.Close(); netWorkStream.Close();
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    // Even when the stream lacks read or write capability, the connection is
                    // closed before returning.
                    this.Client.Close(); netWorkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                System.Threading.Thread.Sleep(50);

                #region 指纹安全等级转换
                // The security-level step repeats the rotation step's pattern: a new connection,
                // command 46, four-byte extra data carrying the value and its selector, and
                // acceptance only on IsValid plus error 0x61.
                this.Client = new System.Net.Sockets.TcpClient(IP, (System.Int32)port);
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    // The same 0x01, value, selector, 0xFF layout, with the SecurityLevel value
                    // and its own selector byte.
                    byte[] iXXExtraData = new byte[4] { 0x01, (byte)fingerModuleSetting.SecurityLevel, 0x66, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                        this.Client.Close(); netWorkStream.Close();
                    }
                    else
                    {
                        this.Client.Close(); netWorkStream.Close();
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    this.Client.Close(); netWorkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                System.Threading.Thread.Sleep(50);

                #region 指纹灵敏度转换
                this.Client = new System.Net.Sockets.TcpClient(IP, (System.Int32)port);
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    // Sensitivity step. Like every numbered setting, its value passes through a
                    // byte cast, so the device only ever receives 0 to 255.
                    byte[] iXXExtraData = new byte[4] { 0x01, (byte)fingerModuleSetting.Sensitivity, 0x80, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                        this.Client.Close(); netWorkStream.Close();
                    }
                    else
                    {
                        this.Client.Close(); netWorkStream.Close();
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    this.Client.Close(); netWorkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                System.Threading.Thread.Sleep(50);

                #region 指纹快速识别等级转换
                this.Client = new System.Net.Sockets.TcpClient(IP, (System.Int32)port);
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    // Fast-mode step. A rejection here returns false after rotation, security
                    // level and sensitivity have already been accepted by the device, because no
                    // step is undone.
                    byte[] iXXExtraData = new byte[4] { 0x01, (byte)fingerModuleSetting.FastModeLevel, 0x93, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                        this.Client.Close(); netWorkStream.Close();
                    }
                    else
                    {
                        this.Client.Close(); netWorkStream.Close();
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    this.Client.Close(); netWorkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                System.Threading.Thread.Sleep(50);

                #region 指纹工作光模式转换
                this.Client = new System.Net.Sockets.TcpClient(IP, (System.Int32)port);
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    // Lighting step. Each step rebuilds this.Packet from scratch, so nothing from
                    // the fast-mode reply carries into this request.
                    byte[] iXXExtraData = new byte[4] { 0x01, (byte)fingerModuleSetting.LightingCondition, 0x90, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                        this.Client.Close(); netWorkStream.Close();
                    }
                    else
                    {
                        this.Client.Close(); netWorkStream.Close();
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    this.Client.Close(); netWorkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                // Steps are strictly sequential: the next setting is not sent until the previous
                // reply has been read and accepted.
                System.Threading.Thread.Sleep(50);

                #region 指纹采集等待时间转换
                this.Client = new System.Net.Sockets.TcpClient(IP, (System.Int32)port);
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    // Free-scan delay step, with the same byte cast and the same acceptance rule.
                    byte[] iXXExtraData = new byte[4] { 0x01, (byte)fingerModuleSetting.FreeScanDelay, 0x91, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                        this.Client.Close(); netWorkStream.Close();
                    }
                    else
                    {
                        this.Client.Close(); netWorkStream.Close();
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    this.Client.Close(); netWorkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                System.Threading.Thread.Sleep(50);

                #region 指纹图像质量转换
                this.Client = new System.Net.Sockets.TcpClient(IP, (System.Int32)port);
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    // Image-quality step. The current ImageQuality is sent, and on acceptance the
                    // property is overwritten with a value taken from the reply.
                    byte[] iXXExtraData = new byte[4] { 0x01, (byte)fingerModuleSetting.ImageQuality, 0x81, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                        // Shifting GetExtraData right by eight drops its low byte, so a return of
                        // 0x1234 becomes 0x12. The assignment comes before the close, while
                        // this.Packet still holds this step's reply.
                        fingerModuleSetting.ImageQuality = GetExtraData() >> 8;//读取取出的数据
                        this.Client.Close(); netWorkStream.Close();
                    }
                    else
                    {
                        this.Client.Close(); netWorkStream.Close();
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    this.Client.Close(); netWorkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                System.Threading.Thread.Sleep(50);

                #region 指纹匹配超时时间转换
                this.Client = new System.Net.Sockets.TcpClient(IP, (System.Int32)port);
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    // Matching-timeout step, the last value step sent regardless of
                    // IsTemplateTypeChanged.
                    byte[] iXXExtraData = new byte[4] { 0x01, (byte)fingerModuleSetting.MatchingTimeout, 0x88, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                        this.Client.Close(); netWorkStream.Close();
                    }
                    else
                    {
                        this.Client.Close(); netWorkStream.Close();
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    this.Client.Close(); netWorkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                // The byte4 step reuses the pair chosen at the top. With the flag set,
                // Finger_FP7000 sends 0x31 here and every other template type sends 0x30.
                if (IsTemplateTypeChanged)//没有更改模板类型可以只修改一次偏移
                {
                    System.Threading.Thread.Sleep(50);
                    #region 修改指纹偏移为0
                    this.Client = new System.Net.Sockets.TcpClient(IP, (System.Int32)port);
                    netWorkStream = Client.GetStream();
                    netWorkStream.ReadTimeout = ReadTimeout;
                    netWorkStream.WriteTimeout = WriteTimeout;
                    if (netWorkStream.CanWrite && netWorkStream.CanRead)
                    {
                        // byte4 is always 0x30 or 0x31, so Convert.ToByte cannot throw here; the
                        // selector byte differs from the template-type step's.
                        byte[] iXXExtraData = new byte[4] { 0x01, System.Convert.ToByte(byte4), 0x77, 0xFF };
                        this.Packet = new byte[128];
                        SetCommand(46);
                        SetConditionBits(2);
                        SetErrFlag(0);
                        SetFrameNumber(0);
                        SetDestinationID(DevID);
                        SetNotData();
                        SetExtraData(iXXExtraData);
                        Make_Packet();
                        netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                        System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                        this.Packet = new byte[Client.ReceiveBufferSize];
                        netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                        if (IsValid() && GetError() == 0x61)
                        {
                            this.Client.Close(); netWorkStream.Close();
                        }
                        else
                        {
                            this.Client.Close(); netWorkStream.Close();
                            ResultCode = (GP_Return)GetError();
                            return false;
                        }
                    }
                    else
                    {
                        this.Client.Close(); netWorkStream.Close();
                        ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                        return false;
                    }
                    #endregion
                }
                System.Threading.Thread.Sleep(50);

                #region 指纹模块保存到内存中
                // Closing exchange. Its extra data leads with 0x02 instead of 0x01 and carries
                // zeros where the other steps put a value and selector. It runs only after every
                // earlier step that ran was accepted.
                this.Client = new System.Net.Sockets.TcpClient(IP, (System.Int32)port);
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    byte[] iXXExtraData = new byte[4] { 0x02, 0x00, 0x00, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                        this.Client.Close(); netWorkStream.Close();
                    }
                    else
                    {
                        this.Client.Close(); netWorkStream.Close();
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    this.Client.Close(); netWorkStream.Close();
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                // GP_SUCCESS is assigned only here, after the closing exchange is accepted; every
                // earlier exit leaves a different code.
                ResultCode = GP_Return.GP_SUCCESS;//设置成功
                return true;//设置成功
            }
            catch (Exception ex)
            {
                // Catches exceptions from the later steps; ResultCode is left as GP_ERR_Unknown
                // and exception carries the cause.
                exception = ex;
                return false;
            }
        }

        //重载SetFingerModuleSettings方法（可以减小TCP通讯登录验证的消耗）
        /// <summary>
        /// 设置指纹仪特征码类型
        /// </summary>
        /// <param name="DevID"></param>
        /// <param name="Client"></param>
        /// <param name="IsTemplateTypeChanged"></param>
        /// <param name="fingerModuleSetting">指纹模块设置</param>
        /// <param name="ResultCode">返回的设置结果码（0设置成功其他都定义了固定失败类型）</param>
        /// <param name="exception"></param>
        /// <returns></returns>
        public bool SetFingerModuleSettings(System.Int32 DevID, System.Net.Sockets.TcpClient Client, System.Boolean IsTemplateTypeChanged, FingerModuleSetting fingerModuleSetting, ref GP_Return ResultCode, out System.Exception exception)
        {
            // Performs the same exchanges in the same order over the caller's TcpClient instead of
            // opening a connection per step. Inside this overload Client names the parameter,
            // which hides the this.Client field, so the field is neither read nor changed. Nothing
            // here closes Client or its stream, so the caller owns the connection before and after
            // the call. Unlike the first overload, the byte4 step is not guarded by
            // IsTemplateTypeChanged, so each call runs ten or eleven exchanges.
            try
            {
                // Pays the same StartTimeOut delay as the other overload before touching the
                // connection.
                System.Threading.Thread.Sleep(this.StartTimeOut);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new System.Exception();
                System.Net.Sockets.NetworkStream netWorkStream;
                int byte3 = 0;
                int byte4 = 0;
                // The same template-type pair mapping as the other overload; a change to one table
                // has to be copied to the other to keep both overloads sending the same bytes.
                switch (fingerModuleSetting.AminTemplateType)
                {
                    case TemplateType.Finger_Suprema:
                        byte3 = 0x30;
                        byte4 = 0x30;
                        break;
                    case TemplateType.Finger_Ansi:
                        byte3 = 0x32;
                        byte4 = 0x30;
                        break;
                    case TemplateType.Finger_FP7000:
                        byte3 = 0x30;
                        byte4 = 0x31;
                        break;
                    case TemplateType.Finger_Iso:
                        byte3 = 0x31;
                        byte4 = 0x30;
                        break;
                    case TemplateType.Template_Unknown:
                        byte3 = 0x30;
                        byte4 = 0x30;
                        break;
                    default:
                        byte3 = 0x30;
                        byte4 = 0x30;
                        break;
                }
                // The inner try wraps only the template-type step. Its catch reports the exception
                // through exception, and its empty finally leaves the connection open.
                try
                {
                    // Each step fetches the stream of the same client and sets the timeouts again.
                    // A null Client, or one that is not connected, throws here, and that exception
                    // is reported through exception.
                    netWorkStream = Client.GetStream();
                    netWorkStream.ReadTimeout = ReadTimeout;
                    netWorkStream.WriteTimeout = WriteTimeout;
                    #region 指纹格式转换
                    if (IsTemplateTypeChanged)
                    {
                        if (netWorkStream.CanWrite && netWorkStream.CanRead)
                        {
                            byte[] iXXExtraData = new byte[4] { 0x01, System.Convert.ToByte(byte3), 0x96, 0xFF };
                            this.Packet = new byte[128];
                            SetCommand(46);
                            SetConditionBits(2);
                            SetErrFlag(0);
                            SetFrameNumber(0);
                            SetDestinationID(DevID);
                            SetNotData();
                            SetExtraData(iXXExtraData);
                            Make_Packet();
                            netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                            System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                            this.Packet = new byte[Client.ReceiveBufferSize];
                            // Because the connection is shared across steps, whatever this Read
                            // does not take stays queued on the socket for the next step's Read.
                            netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                            if (IsValid() && GetError() == 0x61)
                            {
                            }
                            else
                            {
                                ResultCode = (GP_Return)GetError();
                                return false;
                            }
                        }
                        else
                        {
                            ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                            return false;
                        }
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    exception = ex;
                    return false;
                }
                finally
                {
                }
                // Steps after this point lie outside the inner try, and their exceptions reach the
                // outer catch.
                System.Threading.Thread.Sleep(50);

                #region 指纹偏移转换
                // Rotation step on the shared connection. Unlike the first overload, success does
                // nothing here, and failure returns without closing anything.
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    byte[] iXXExtraData = new byte[4] { 0x01, (byte)fingerModuleSetting.FingerRotation, 0x78, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                System.Threading.Thread.Sleep(50);

                #region 指纹安全等级转换
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    // Each value step keeps the 0x01, value, selector, 0xFF layout; only the value
                    // source and the selector change.
                    byte[] iXXExtraData = new byte[4] { 0x01, (byte)fingerModuleSetting.SecurityLevel, 0x66, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                System.Threading.Thread.Sleep(50);

                #region 指纹灵敏度转换
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    // Sensitivity step. As in the first overload, the byte cast keeps only the low
                    // eight bits of the setting.
                    byte[] iXXExtraData = new byte[4] { 0x01, (byte)fingerModuleSetting.Sensitivity, 0x80, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                System.Threading.Thread.Sleep(50);

                #region 指纹快速识别等级转换
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    // Fast-mode step. A rejection here leaves the earlier settings applied, since
                    // this overload also undoes nothing.
                    byte[] iXXExtraData = new byte[4] { 0x01, (byte)fingerModuleSetting.FastModeLevel, 0x93, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                System.Threading.Thread.Sleep(50);

                #region 指纹工作光模式转换
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    // Lighting step. this.Packet is again rebuilt from a zero-filled buffer before
                    // the request is assembled.
                    byte[] iXXExtraData = new byte[4] { 0x01, (byte)fingerModuleSetting.LightingCondition, 0x90, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                System.Threading.Thread.Sleep(50);

                #region 指纹采集等待时间转换
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    // Free-scan delay step on the shared connection.
                    byte[] iXXExtraData = new byte[4] { 0x01, (byte)fingerModuleSetting.FreeScanDelay, 0x91, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                System.Threading.Thread.Sleep(50);

                #region 指纹图像质量转换
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    // Image-quality step. As in the first overload, after acceptance the reply's
                    // extra data, shifted right by eight, replaces ImageQuality.
                    byte[] iXXExtraData = new byte[4] { 0x01, (byte)fingerModuleSetting.ImageQuality, 0x81, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                        // Taken while this.Packet still holds this step's reply; once the next
                        // step reassigns this.Packet, GetExtraData would read that exchange
                        // instead.
                        fingerModuleSetting.ImageQuality = GetExtraData() >> 8;//读取取出的数据
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                System.Threading.Thread.Sleep(50);

                #region 指纹匹配超时时间转换
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    // Matching-timeout step, followed here without any flag check by the byte4
                    // step.
                    byte[] iXXExtraData = new byte[4] { 0x01, (byte)fingerModuleSetting.MatchingTimeout, 0x88, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                System.Threading.Thread.Sleep(50);

                #region 修改指纹偏移为0
                // Runs on every call in this overload, so byte4 (0x30, or 0x31 for Finger_FP7000)
                // is sent even when IsTemplateTypeChanged is false.
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    byte[] iXXExtraData = new byte[4] { 0x01, System.Convert.ToByte(byte4), 0x77, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                System.Threading.Thread.Sleep(50);

                #region 指纹模块保存到内存中
                netWorkStream = Client.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)
                {
                    // Closing exchange led by 0x02; the connection stays open afterwards for the
                    // caller to reuse.
                    byte[] iXXExtraData = new byte[4] { 0x02, 0x00, 0x00, 0xFF };
                    this.Packet = new byte[128];
                    SetCommand(46);
                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);
                    SetNotData();
                    SetExtraData(iXXExtraData);
                    Make_Packet();
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[Client.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(Client.ReceiveBufferSize));
                    if (IsValid() && GetError() == 0x61)
                    {
                    }
                    else
                    {
                        ResultCode = (GP_Return)GetError();
                        return false;
                    }
                }
                else
                {
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
                // Success is reported only after the closing exchange is accepted.
                ResultCode = GP_Return.GP_SUCCESS;//设置成功
                return true;//设置成功
            }
            catch (Exception ex)
            {
                // Later-step exceptions end the call here; the caller's client is not closed by
                // this method.
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Sends one command-0 request with error flag 3 and zero extra data over the caller's
        /// connection, and reports whether the device accepted it. Success is recognised in two
        /// ways: a zero at byte index 9 of the reply, checked before any validation, or a reply
        /// that passes IsValid with error value 3. Unlike SetFingerModuleSettings, it sleeps
        /// StartTimeOut only after a failed check, and it rethrows exceptions instead of returning
        /// them.
        /// </summary>
        public bool ExecuteSuccess(System.Int32 DevID, System.Net.Sockets.TcpClient clientSocket, ref SDK.GP_Return ResultCode)
        {
            try
            {
                ResultCode = SDK.GP_Return.GP_ERR_Unknown;//设置自检测结果为默认值

                // The request is assembled before the socket is touched. SetExtraData receives the
                // integer 0 here instead of a four-byte array as in the settings steps.
                this.Packet = new byte[128];
                SetCommand(0);
                SetConditionBits(2);
                // Error flag 3 in the request is the same value that the reply check below accepts
                // as success.
                SetErrFlag(3);
                SetFrameNumber(0);
                SetDestinationID(DevID);
                SetNotData();
                SetExtraData(0);
                Make_Packet();

                #region 开始通讯并且获取反馈的数据
                // The caller's client is used and never closed. GetStream throws if the client is
                // not connected, and that exception propagates to the caller.
                NetworkStream netWorkStream = clientSocket.GetStream();
                netWorkStream.ReadTimeout = ReadTimeout;
                netWorkStream.WriteTimeout = WriteTimeout;
                if (netWorkStream.CanWrite && netWorkStream.CanRead)//读写数据
                {
                    netWorkStream.Write(this.Packet, 0, this.Packet.Length);
                    System.Threading.Thread.Sleep(TimeOutBetweenSendAndRecive);
                    this.Packet = new byte[clientSocket.ReceiveBufferSize];
                    netWorkStream.Read(this.Packet, 0, System.Convert.ToInt32(clientSocket.ReceiveBufferSize));
                    // The byte at index 9 of the received buffer is checked first, without
                    // IsValid; a zero there returns success immediately.
                    if (Packet[9] == 0x00)
                    {
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;//自检成功
                    }
                    // Otherwise the reply has to pass IsValid and carry error value 3, the same
                    // flag the request was sent with.
                    if (IsValid() && GetError() == 3)
                    {
                        ResultCode = GP_Return.GP_SUCCESS;
                        return true;//自检成功
                    }
                    // Any other reply casts its error value into ResultCode and then waits
                    // StartTimeOut before returning, so a failed check costs that delay while a
                    // success does not.
                    ResultCode = (GP_Return)GetError();
                    System.Threading.Thread.Sleep(StartTimeOut);
                    return false;//自检失败
                }
                else
                {
                    // The check that the stream can both read and write is the only path that
                    // returns false without reading a reply.
                    ResultCode = GP_Return.GP_ERR_Unknown;//CommunicationTimeout
                    return false;
                }
                #endregion
            }
            catch (System.Exception)
            {
                // throw; rethrows with the original stack trace, so callers see network and
                // timeout exceptions directly, and ResultCode remains GP_ERR_Unknown.
                throw;
            }
        }
    }
}
