namespace AccessControlCommon
{
    public static partial class GlobalVariabl
    {
        /// <summary>Set while a Z84 (FP7000) terminal job runs.</summary>
        public static bool IsZ84DevicesBusy;
    }
}
