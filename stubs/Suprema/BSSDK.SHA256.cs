// Stand-in for the BioStar 1 SDK's (Suprema.BSSDK) SHA-256 helper, which 006_Suprema and 007_Talrilia call to hash a
// user's password: the hash of the first len bytes of data is written into the 32 bytes of hash.
using System;
using System.Security.Cryptography;

namespace Suprema
{
    public static partial class BSSDK
    {
        public static int BS_EncryptSHA256(byte[] data, int len, byte[] hash)
        {
            SHA256.HashData(new ReadOnlySpan<byte>(data, 0, len)).CopyTo(hash, 0);
            return 0;
        }
    }
}
