namespace AccessControlCommon
{
    public static partial class GlobalVariabl
    {
        /// <summary>Set while a Talrilia terminal job runs (CLTalriliaSDK).</summary>
        public static bool IsTalriliaDevicesBusy;

        /// <summary>The server's own settings that the device jobs read (the start fills them from its settings file).</summary>
        public static ServerSettings ServerSettings = new ServerSettings();
    }
}
