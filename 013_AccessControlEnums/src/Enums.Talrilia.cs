/*
 * Declares the Talrilia terminal setting and log-record enums inside the shared partial Enums
 * class, so every project that references AccessControlEnums reaches them as Enums.Talrilia…
 * types.
 */
namespace AccessControlEnums
{
    public static partial class Enums
    {
        // The Talrilia terminals' setting and log values: each one has the values of the TalriliaSDK enum of the same
        // name without "Talrilia", since CLTalriliaSDK converts between them by plain casts.

        public enum TalriliaManagerMaxCount { One = 1, Two = 2, Three = 3, Four = 4, Five = 5 }

        public enum TalriliaLanguage { Persian = 0, English = 1 }

        /// <summary>
        /// Each value is the relay timeout in seconds, for example Sec10 casts to 10, and only
        /// these four timeouts can be named.
        /// </summary>
        public enum TalriliaRelayTimeOut { Sec1 = 1, Sec3 = 3, Sec5 = 5, Sec10 = 10 }

        /// <summary>
        /// The values are the bit rates themselves, so (int)B115200 gives 115200 and renumbering a
        /// member would change the rate that is cast across.
        /// </summary>
        public enum TalriliaSerialBaudRate { B9600 = 9600, B19200 = 19200, B38400 = 38400, B57600 = 57600, B115200 = 115200 }

        public enum TalriliaSerialParity { None = 0, Odd = 1, Even = 2 }

        public enum TalriliaVerificationMode { Finger = 0, Card = 1, Password = 2, Face = 3, CardAndFinger = 4 }

        public enum TalriliaDateSeperator { Slash = 0, Dash = 1, Dot = 2 }

        public enum TalriliaDoorControllingMode { Relay = 0, Wiegand = 1 }

        public enum TalriliaDoorSensorType { None = 0, NormallyOpen = 1, NormallyClosed = 2 }

        public enum TalriliaAntiPassBack { Disabled = 0, Soft = 1, Hard = 2 }

        public enum TalriliaDaylightOffset { None = 0, OneHour = 1 }

        public enum TalriliaPhotoSettings { None = 0, Always = 1, OnFail = 2 }

        public enum TalriliaDoorStatus { Closed = 0, Open = 1 }

        /// <summary>
        /// The three Trf_ enums give the values of fields in a log record read from a terminal, and
        /// Trf_EventType reports a refusal as Denied (5) beside the verification kinds.
        /// </summary>
        public enum TalriliaTrf_Precard { NoAction = 0, In = 1, Out = 2, Break = 3, Break_Return = 4, OverTime = 5 }

        public enum TalriliaTrf_AntiPassback { None = 0, In = 1, Out = 2 }

        public enum TalriliaTrf_EventType { Unknown = 0, Finger = 1, Card = 2, Password = 3, Face = 4, Denied = 5 }
    }
}
