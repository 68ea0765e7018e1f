namespace RSA.PaddingProviders
{
    /// <summary>
    /// Raw RSA: the block is encrypted as it is
    /// </summary>
    internal class NoPadding : IPaddingProvider
    {
        public byte[] EncodeMessage(byte[] dataBytes, RSAParameters @params)
        {
            return dataBytes;
        }

        public byte[] DecodeMessage(byte[] dataBytes, RSAParameters @params)
        {
            return dataBytes;
        }

        public int GetMaxMessageLength(RSAParameters @params)
        {
            return @params.Modulus.Length;
        }
    }
}
