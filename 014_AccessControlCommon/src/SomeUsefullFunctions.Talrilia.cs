using System.IO;

namespace AccessControlCommon
{
    public partial class SomeUsefullFunctions
    {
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
