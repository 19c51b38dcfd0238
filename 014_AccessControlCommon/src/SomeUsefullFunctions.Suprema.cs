using System;
using System.Linq;
using AccessControlEnums;

namespace AccessControlCommon
{
    public partial class SomeUsefullFunctions
    {
        public static ushort ConvertShortToUshort(short Value)
        {
            return unchecked((ushort)Value);
        }

        public static short ConvertUShortToshort(ushort Value)
        {
            return unchecked((short)Value);
        }

        /// <summary>True when the bit value Flag is set in Flags.</summary>
        public static bool IsflagFavorable(int Flags, int Flag)
        {
            return (Flags & Flag) == Flag;
        }

        public static string ReverseString(string Text)
        {
            char[] chars = Text.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        /// <summary>Stores a terminal's communication status (2 = the link failed).</summary>
        public static bool SetDeviceCommunicationStatusInDB(uint DeviceID, int Status)
        {
            return new DAL.SQLUpdatee().SetDeviceCommunicationStatus(DeviceID, Status);
        }

        /// <summary>
        /// The card type a terminal model reads, from its product name, and the card ID layout it is set to:
        /// Mifare readers (name with MIFARE or MC) take the ID least significant byte first, the others as read.
        /// </summary>
        public static void GetDeviceCardTypeFromDeviceModel(Enums.DeviceType Model, string ProductName, ref Enums.CardType CardType,
            ref byte BitOrder, ref byte ByteOrder, ref byte FormatType)
        {
            string name = (ProductName ?? "").ToUpperInvariant();
            bool mifare = name.Contains("MIFARE") || name.Contains("MC");
            bool em = !mifare && name.Contains("EM");
            switch (Model)
            {
                case Enums.DeviceType.BIOSTATIONT2:
                    CardType = mifare ? Enums.CardType.MIFARE : em ? Enums.CardType.EM125KHZ : Enums.CardType.NONE;
                    break;
                case Enums.DeviceType.BioLiteNet:
                    CardType = mifare ? Enums.CardType.Smart_MifareASCII : Enums.CardType.Normal_26;
                    break;
                case Enums.DeviceType.Suprema1:
                    CardType = mifare ? Enums.CardType.WiegandCardFullByte : Enums.CardType.WiegandCardNormal;
                    break;
                default:
                    CardType = mifare ? Enums.CardType.MifareIso : em ? Enums.CardType.EM16h : Enums.CardType.HIDProx;
                    break;
            }
            BitOrder = 0;
            ByteOrder = (byte)(mifare ? 1 : 0);
            FormatType = 0;
        }

        /// <summary>The UTF-16 code units of a text, zero-padded to the array's length (the array is made when null).</summary>
        public void GetUnicodeArray(string Text, ref ushort[] Array)
        {
            if (Array == null)
            {
                Array = new ushort[(Text ?? "").Length];
            }
            System.Array.Clear(Array, 0, Array.Length);
            for (int i = 0; i < Math.Min((Text ?? "").Length, Array.Length); i++)
            {
                Array[i] = Text[i];
            }
        }

        public bool CompareTowUshortArray(ushort[] First, ushort[] Second)
        {
            if (First == null || Second == null)
            {
                return First == Second;
            }
            return First.SequenceEqual(Second);
        }
    }
}
