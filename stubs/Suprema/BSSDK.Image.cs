// Stands in for the BioStar 1 SDK's template picture helpers (part of Suprema.BSSDK): a 384-byte
// template is drawn as a 24 × 16 picture, one pixel a byte, and saved as a 24-bit BMP.
using System;
using System.IO;

namespace Suprema
{
    public static partial class BSSDK
    {
        const int TemplateImageWidth = 24;
        const int TemplateImageHeight = 16;

        /// <summary>The picture size of a template and the finger index it holds (byte 1).</summary>
        public static int GetTemplateImage(byte[] template, ref int width, ref int height, bool getFingerIndex, ref byte fingerIndex)
        {
            if (template == null || template.Length < TemplateImageWidth * TemplateImageHeight)
            {
                return (int)BSErr.BS_ERR_INVALID_PARAM;
            }
            width = TemplateImageWidth;
            height = TemplateImageHeight;
            if (getFingerIndex)
            {
                fingerIndex = template[1];
            }
            return BS_SDK_SUCCESS;
        }

        /// <summary>Saves the template's picture as a BMP: grey, or in green tones when rgb is set.</summary>
        public static int SaveTemplateImageAsBMP(byte[] template, string fileName, bool rgb)
        {
            int width = 0;
            int height = 0;
            byte index = 0;
            if (GetTemplateImage(template, ref width, ref height, false, ref index) != BS_SDK_SUCCESS)
            {
                return (int)BSErr.BS_ERR_INVALID_PARAM;
            }
            int row = (width * 3 + 3) / 4 * 4;
            byte[] bmp = new byte[54 + row * height];
            bmp[0] = (byte)'B';
            bmp[1] = (byte)'M';
            BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
            BitConverter.GetBytes(54).CopyTo(bmp, 10);
            BitConverter.GetBytes(40).CopyTo(bmp, 14);
            BitConverter.GetBytes(width).CopyTo(bmp, 18);
            BitConverter.GetBytes(height).CopyTo(bmp, 22);
            BitConverter.GetBytes((short)1).CopyTo(bmp, 26);
            BitConverter.GetBytes((short)24).CopyTo(bmp, 28);
            BitConverter.GetBytes(row * height).CopyTo(bmp, 34);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    byte v = template[y * width + x];
                    int p = 54 + (height - 1 - y) * row + x * 3;
                    bmp[p] = rgb ? (byte)(v / 2) : v;
                    bmp[p + 1] = v;
                    bmp[p + 2] = rgb ? (byte)(v / 2) : v;
                }
            }
            try
            {
                File.WriteAllBytes(fileName, bmp);
            }
            catch (Exception)
            {
                return (int)BSErr.BS_ERR_INVALID_PARAM;
            }
            return BS_SDK_SUCCESS;
        }
    }
}
