/*
 * Groups the enumerations that the model classes use for device settings, match thresholds, serial
 * speed, language, device kind and key functions. No member has an explicit value, so each
 * member's number is its position, and reordering or inserting members shifts every stored or cast
 * value after it.
 */
namespace ZKTrapper.CommonEnums
{
    public class Enums
    {
        public enum DateTimeFormat
        {
            Format1, Format2, Format3, Format4, Format5, Format6, Format7, Format8, Format9, Format10, none, yyyymmdd
        }
        public enum MatchThreshold_1_1
        {
            /// <summary>
            /// The leading underscore lets names start with digits. The integer is the index, not
            /// the number in the name: (int)_15 is 5, and _3, the default, is 0.
            /// </summary>
            _3, _5, _6, _8, _10, _15
        }
        public enum MatchThreshold_1_N
        {
            _8, _10, _15, _20, _25, _30
        }
        public enum BaudRate
        {
            _1200, _2400, _4800, _9600, _19200, _38400, _57600, _115200
        }
        public enum Language
        {
            English, Persian
        }
        public enum DeviceType
        {
            ZMM, Iface, unknown, F007, F12
        }
        public enum Pripherar
        {
            RFnotSupport, RFcardOnly, RFandFinger
        }

        public enum func
        {
            stateKey, adduser, userlist, netset, serialset, linkset
            , mobilenet, wifiset, admsset, enrollnumcard, enrollfpcard
            , clearcard, copycard, setcardparam, timeset, attparam
            , fpparam, displayset, voiceset, bellset, shortcutsset
            , cleardata, backupdata, restoredata, udiskupload, udiskdownload
            , attlog, attpic, blacklistpic, addsms, smslist
            , addworkcode, workcodelist, workcodesetting, datacapacity, devinfo
            , firmwareinfo, adddepartment, departmentlist, attrule, classset
            , scheduling, downloadstdreport, downloadsetreport, uploadsetreport, libworkcode
            , libsms, librecord
        }

    }
}
