/*
 * Adds the ApplicationLayer enum to the shared partial Enums class, whose member names tag the
 * component behind a log entry.
 */
namespace AccessControlEnums
{
    public static partial class Enums
    {
        /// <summary>
        /// The part of the program that writes a log entry.
        /// </summary>
        public enum ApplicationLayer
        {
            /// <summary>
            /// Members carry implicit values from 0 in declaration order. ApplicationLog uses the
            /// member's name as the event source, so renaming one changes the source written, and
            /// inserting one shifts the numbers of all later members.
            /// </summary>
            BIOSTATIONT2,
            BLL,
            BioStation,
            BiometricDevicesManager,
            BusinessLogicLayer,
            ConnectionHandelingAndDTOs,
            Core,
            DAL,
            DataAccessLayer,
            Device,
            DeviceComunicatinLayer,
            DeviceTimeSettings,
            DevicesController,
            DevicesLayer,
            Drive,
            FileSystem,
            IntegrationSuprema,
            MethodFrom_SDK_ZALNENO,
            MethodFrom_ZALNENO,
            SDK,
            SecurityAccessUtility,
            Server,
            ServerApplication,
            ServerCommunicationCenter,
            Suprema,
            Suprema2Commands,
            Suprema2Layer,
            SupremaEncryptionLayer,
            SupremaIntegration,
            SupremaSDK,
            TalriliaSDK,
            UI,
            User_Common,
            User_Linker,
            ZKTWrapper
        }
    }
}
