using System.IO;

namespace AccessControlCommon
{
    public partial class SomeUsefullFunctions
    {
        /// <summary>True when every bit of Flag is set in Flags.</summary>
        public static bool IsflagFavorable(int Flags, int Flag)
        {
            return (Flags & Flag) == Flag;
        }

        /// <summary>
        /// Writes an image a terminal gave (JPEG bytes) to the file Path, making its folder; the callers' Windows
        /// separators ('\') are taken as this machine's.
        /// </summary>
        public void ConvertBytesToImageFile(byte[] Image, string Path)
        {
            string path = Path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
            File.WriteAllBytes(path, Image);
        }
    }
}
