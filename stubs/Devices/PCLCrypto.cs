// Stand-in for the PCLCrypto library (not served here): random bytes from the system's cryptographic generator.
namespace PCLCrypto
{
    public static class WinRTCrypto
    {
        public static CryptographicBuffer CryptographicBuffer { get; } = new CryptographicBuffer();
    }

    public class CryptographicBuffer
    {
        public byte[] GenerateRandom(int length)
        {
            return System.Security.Cryptography.RandomNumberGenerator.GetBytes(length);
        }
    }
}
