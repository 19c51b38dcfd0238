namespace EncryptionLayer
{
    /// <summary>
    /// The device-ID encryption of the activation check. CLTalriliaSDK only makes one before it reads the device
    /// row's IsActivationOK, which alone decides; nothing else of it is called.
    /// </summary>
    public class EncryptionDeviceID
    {
    }
}
