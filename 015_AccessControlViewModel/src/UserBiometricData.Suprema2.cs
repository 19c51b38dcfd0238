using System.Collections.Generic;

namespace AccessControlViewModel
{
    /// <summary>
    /// The BioStar 2 faces of a user: SupremaFace2 (face terminals, one template block a face) and SupremaFaceF2
    /// (visual-face terminals, visual and IR images and templates).
    /// </summary>
    public partial class UserBiometricData
    {
        public List<Face2> SupremaFace2 = new List<Face2>();
        public List<FaceF2> SupremaFaceF2 = new List<FaceF2>();

        public partial class Face2
        {
            public byte Index;
            public byte NumOfTemplates;
            public byte Flag;
            public int ImageLen;
            public byte[] ImageData;
            public byte[] Template;
        }

        public partial class FaceF2
        {
            public byte ImageIndex;
            public byte Flag;
            public int ImageLen;
            public byte[] ImageData;
            public int IRImageLenght;
            public byte[] IRImageData;
            public List<FaceF2Template> templates = new List<FaceF2Template>();
        }

        public partial class FaceF2Template
        {
            public byte Index;
            public bool IsIR;
            public byte[] Template;
        }

        public partial class BioMetricInfos
        {
            public FaceCountInfo Suprema2Face = new FaceCountInfo();
            public FaceCountInfo F2Face = new FaceCountInfo();
        }
    }
}
