/*
 * Builds a random identifier from bytes given by PCLCrypto's CryptographicBuffer, written as two
 * lowercase hex digits per byte, so the default 64 bytes give 128 characters.
 */
using System.Text;

namespace NordaVio.Mobile.Helpers
{
    static class RandomNumberGenerator
    {
        public static string CreateUniqueId(int length = 64)
        {
            return ByteArrayToString(PCLCrypto.WinRTCrypto.CryptographicBuffer.GenerateRandom(length));
        }

        static string ByteArrayToString(byte[] array)
        {
            StringBuilder hex = new StringBuilder(array.Length * 2);
            foreach (byte b in array)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }
    }
}
