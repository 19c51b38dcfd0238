using System;
using System.Runtime.InteropServices;
using AccessControlCommon;
using AccessControlEnums;
using Suprema;

namespace AccessControlServer
{
    /// <summary>
    /// The BioStar 2 part of the start: one SDK context for the run (GlobalVariabl.Suprema2Context), whose log monitoring
    /// hands every live event of a connected terminal to Biostar2SDKCommonMethods.InsertRecivedRealTimeLogIntoTblLogsAndTargetSoftwares.
    /// </summary>
    public static class Suprema2Host
    {
        static Biostar2SDKCommonMethods liveEvents;
        // Kept in a field so the delegate the SDK calls is not collected.
        static API.OnLogReceived logReceived;

        public static void Start()
        {
            if (GlobalVariabl.Suprema2Context != IntPtr.Zero)
            {
                return;
            }
            IntPtr context = API.BS2_AllocateContext();
            int result = API.BS2_Initialize(context);
            if (result != (int)BS2ErrorCode.BS_SDK_SUCCESS)
            {
                API.BS2_ReleaseContext(context);
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ServerApplication, "Suprema2Host.Start", null,
                    "The BioStar 2 SDK context could not be initialised: " + (BS2ErrorCode)result);
                return;
            }
            liveEvents = new Biostar2SDKCommonMethods();
            logReceived = new API.OnLogReceived(LogReceived);
            API.BS2_StartMonitoringLog(context, 0, logReceived);
            GlobalVariabl.Suprema2Context = context;
        }

        static void LogReceived(uint deviceId, IntPtr log)
        {
            liveEvents.InsertRecivedRealTimeLogIntoTblLogsAndTargetSoftwares(Marshal.PtrToStructure<BS2Event>(log));
        }

        public static void Stop()
        {
            if (GlobalVariabl.Suprema2Context == IntPtr.Zero)
            {
                return;
            }
            API.BS2_ReleaseContext(GlobalVariabl.Suprema2Context);
            GlobalVariabl.Suprema2Context = IntPtr.Zero;
            logReceived = null;
            liveEvents = null;
        }
    }
}
