namespace CsCore
{
    public static class Util
    {
        public static byte[] HexStringToByte(string hex)
        {
            return Convert.FromHexString(hex);
        }

        /// <summary>
        /// Upper case with no separators, as X509Certificate2.Thumbprint.
        /// </summary>
        public static string ByteToHexString(byte[] b)
        {
            return Convert.ToHexString(b);
        }
    }
}
