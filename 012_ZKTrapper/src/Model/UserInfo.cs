/*
 * Describes a user with identifiers, name, privilege, an enabled flag, and attached cards, finger
 * templates and face templates.
 */
using System.Collections.Generic;


namespace ZKTrapper.Model
{
    public class UserInfo
    {

        public ulong UserID { set; get; }

        public string pin { set; get; }

        public string UserName { set; get; }

        public ushort Privilage { set; get; }

        /// <summary>
        /// Stored apart from Fingers; nothing here keeps this count equal to the list's Count, and
        /// the same holds for CardCount and FaceCount.
        /// </summary>
        public int FingerCount { set; get; }

        public int CardCount { set; get; }

        /// <summary>
        /// Null until assigned, as are Fingers and Faces.
        /// </summary>
        public List<ulong> Cards { set; get; }

        public int FaceCount { set; get; }

        public bool Enabled { set; get; }

        public List<FingerInfo> Fingers { set; get; }

        public List<FaceInfo> Faces { set; get; }

        public string Result { set; get; }

    }

    public class FingerInfo
    {
        public ushort FingerIndex { set; get; }
        public byte[] FingerTemplate { set; get; }
        public int FingerLength { set; get; }
        public ushort FingerFlag { set; get; }
    }

    public class FaceInfo
    {
        public ushort FaceIndex { set; get; }
        public byte[] FaceTemplate { set; get; }
        public int FaceLength { set; get; }
    }
}
