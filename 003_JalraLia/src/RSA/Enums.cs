namespace RSA
{
    /// <summary>
    /// Types of key blobs
    /// </summary>
    internal enum KeyBlobType : byte
    {
        /// <summary>RSA Simple blob bType</summary>
        SimpleBlob = 0x01,

        /// <summary>RSA Public key blob bType</summary>
        PublicKeyBlob = 0x06,

        /// <summary>RSA Private key blob bType</summary>
        PrivateKeyBlob = 0x07,

        /// <summary>RSA Plain text key blob bType</summary>
        PlainTextKeyBlob = 0x08,

        /// <summary>RSA Opaque key blob bType</summary>
        OpaqueKeyBlob = 0x09,

        /// <summary>RSA Public key blob bType ex</summary>
        PublicKeyBlobEx = 0x0A,

        /// <summary>RSA Symmetric wrap key blob bType</summary>
        SymmetricWrapKeyBlob = 0x0B
    }

    /// <remarks>
    /// http://msdn.microsoft.com/en-us/library/aa375549(v=VS.85).aspx
    /// </remarks>
    internal enum AlgorithmIdentifier : uint
    {
        /// <summary>Public Key Exchange algID (used by RSA512 BSAFE)</summary>
        CALG_RSA_KEYX = 0x0000a400,
    }
}
