using System.Collections.Generic;

namespace AccessControlViewModel
{
    public partial class CommonUserProperties
    {
        /// <summary>The user's authentication modes as the program numbers them, one for each mode a Calmero terminal gives.</summary>
        public List<int> AuthMode_Complex;
    }
}
