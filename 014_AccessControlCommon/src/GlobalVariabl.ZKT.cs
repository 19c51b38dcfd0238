namespace AccessControlCommon
{
    public static partial class GlobalVariabl
    {
        /// <summary>Set while a ZK terminal job runs.</summary>
        public static bool IsZKTDeviceBusy;
    }
}
