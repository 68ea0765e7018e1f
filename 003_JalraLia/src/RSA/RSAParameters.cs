namespace RSA
{
    /// <summary>
    /// RSA public key: big-endian unsigned integers, as in the XML key format
    /// </summary>
    internal class RSAParameters
    {
        internal byte[] Modulus;
        internal byte[] Exponent;
    }
}
