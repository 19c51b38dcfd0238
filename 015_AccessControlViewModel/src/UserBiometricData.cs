/*
 * Core of the partial UserBiometricData, whose nested Card, Finger, FaceZKT and FaceCountInfo
 * shapes the brand-specific parts reuse. Every list and Infos are created along with the object,
 * so they start empty and never null. Byte arrays stay null and RegisterDate stays
 * DateTime.MinValue until they are filled.
 */
using System;
using System.Collections.Generic;
using AccessControlEnums;

namespace AccessControlViewModel
{
    /// <summary>
    /// A user's cards and templates as the database holds them.
    /// </summary>
    public partial class UserBiometricData
    {
        /// <summary>
        /// Cards carry no user ID of their own, so the card inserts take it from this field.
        /// </summary>
        public ulong UserID;
        public List<Card> Cards = new List<Card>();
        public List<Finger> ZKTFingers = new List<Finger>();
        public List<FaceZKT> ZKTFace = new List<FaceZKT>();
        public BioMetricInfos Infos = new BioMetricInfos();

        public partial class Card
        {
            public ulong CardID;
            public Enums.CardType CardType;
            public Enums.DeviceBrandFlag Brand;
            public bool IsActive;
            public bool ByPass;
            public byte Periority;
            public DateTime RegisterDate;
        }

        public partial class Finger
        {
            public int Index;
            public byte[] Template;
        }

        public partial class FaceZKT
        {
            public int Index;
            public byte[] FaceTemplates;
        }

        /// <summary>
        /// Counts of the templates of each kind.
        /// </summary>
        public partial class BioMetricInfos
        {
            /// <summary>
            /// Unlike ZKTFace beside it, this holds the Finger entries themselves, not a
            /// FaceCountInfo count.
            /// </summary>
            public List<Finger> TalriliaFinger = new List<Finger>();
            public FaceCountInfo ZKTFace = new FaceCountInfo();
        }

        public partial class FaceCountInfo
        {
            public int FaceCount;
        }
    }
}
