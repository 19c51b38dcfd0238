/*
 * Writes one event-log entry through System.Diagnostics.EventLog, using the caller's layer name as
 * source and folding in exception messages; any failure is reported by the bool result instead of
 * an exception.
 */
using System;
using System.Diagnostics;
using AccessControlEnums;

namespace AccessControlCommon
{
    public static class ApplicationLog
    {
        /// <summary>
        /// Writes one entry to the program's log (its log file and stderr), through the same event log as TorsaTra.Utility.
        /// </summary>
        public static bool CreateLogInEventViwer(Enums.ApplicationLayer Layer, string MethodName, Exception EX, string ErrorMessage,
            EventLogEntryType Type = EventLogEntryType.Error)
        {
            try
            {
                using (EventLog l = new EventLog())
                {
                    // The source is the layer's name, so Enums.ApplicationLayer.DAL gives "DAL".
                    l.Source = Layer.ToString();
                    // A null EX gives an empty string; otherwise Message, then " / " and the inner
                    // message when there is one, for example "Timeout / Socket closed".
                    string ExceptionMessage = EX == null ? "" : EX.Message + (EX.InnerException == null ? "" : " / " + EX.InnerException.Message);
                    l.WriteEntry(" Method Name = " + MethodName + " Error Message = " + ErrorMessage
                        + (ExceptionMessage == "" ? "" : " ExceptionMessage= " + ExceptionMessage), Type);
                }
                return true;
            }
            catch (Exception)
            {
                // Any exception from setting the source or writing the entry is swallowed here, so
                // logging never throws to its caller.
                return false;
            }
        }
    }
}
