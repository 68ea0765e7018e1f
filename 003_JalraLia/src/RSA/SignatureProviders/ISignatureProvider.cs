namespace RSA.SignatureProviders
{
    /// <summary>
    /// Interface for PKCS1 RSA signature provider
    /// </summary>
    internal interface ISignatureProvider
    {
        /// <summary>
        /// Encodes message
        /// </summary>
        /// <param name="dataBytes">data to be encoded</param>
        /// <param name="params">RSA parameters</param>
        /// <returns>Padded data</returns>
        byte[] EncodeSignature(byte[] dataBytes, RSAParameters @params);

        /// <summary>
        /// Verifies signed data
        /// </summary>
        /// <param name="dataBytes">data to be verified</param>
        /// <param name="signedDataBytes">Hash to compare against</param>
        /// <param name="params">RSA parameters</param>
        /// <returns>result of verification</returns>
        bool VerifySignature(byte[] dataBytes, byte[] signedDataBytes, RSAParameters @params);
    }
}
