namespace RSA.PaddingProviders
{
    /// <summary>
    /// Interface for PKCS1 RSA padding provider
    /// </summary>
    internal interface IPaddingProvider
    {
        /// <summary>
        /// Encodes message
        /// </summary>
        /// <param name="dataBytes">data to be encoded</param>
        /// <param name="params">RSA parameters</param>
        /// <returns>Padded data</returns>
        byte[] EncodeMessage(byte[] dataBytes, RSAParameters @params);

        /// <summary>
        /// Decodes message
        /// </summary>
        /// <param name="dataBytes">data to be decoded</param>
        /// <param name="params">RSA parameters</param>
        /// <returns>Unpadded data</returns>
        byte[] DecodeMessage(byte[] dataBytes, RSAParameters @params);

        /// <summary>
        /// Gets max message length that can be encoded
        /// </summary>
        /// <param name="params">RSA parameters</param>
        /// <returns>max message length that can be encoded</returns>
        int GetMaxMessageLength(RSAParameters @params);
    }
}
