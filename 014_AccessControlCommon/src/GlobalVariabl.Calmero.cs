namespace AccessControlCommon
{
    public static partial class GlobalVariabl
    {
        /// <summary>Set while a Calmero terminal job runs (Calmero.API).</summary>
        public static bool IsCalmeroDevicesBusy;
    }
}
