using System.Collections.Generic;

namespace AccessControlViewModel
{
    public partial class UserBiometricData
    {
        public partial class BioMetricInfos
        {
            /// <summary>The user's Z84 (FP7000) fingers in the database, whatever kinds were asked for.</summary>
            public List<Finger> FP7000Finger = new List<Finger>();
        }
    }
}
