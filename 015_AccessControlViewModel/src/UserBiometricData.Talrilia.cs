/*
 * Adds the Talrilia lists to UserBiometricData and a Talrilia face count to BioMetricInfos. Both
 * lists start empty, not null.
 */
using System.Collections.Generic;

namespace AccessControlViewModel
{
    public partial class UserBiometricData
    {
        /// <summary>Talrilia fingers (TalriliaFingerStand) and faces (TalriliaFaceStand) as the database holds them.</summary>
        public List<Finger> TalriliaFingers = new List<Finger>();
        public List<FaceTalrilia> TalriliaFace = new List<FaceTalrilia>();

        public partial class FaceTalrilia
        {
            /// <summary>
            /// Null until set, because the class creates no array.
            /// </summary>
            public byte[] FaceTemplates;
        }

        public partial class BioMetricInfos
        {
            public FaceCountInfo TalriliaFace = new FaceCountInfo();
        }
    }
}
