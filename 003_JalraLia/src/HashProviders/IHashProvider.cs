using System;

namespace HashProviders
{
    /// <summary>
    /// Interface for hashing provider
    /// </summary>
    internal interface IHashProvider
    {
        /// <summary>
        /// Computes hash
        /// </summary>
        /// <param name="inputData">data on which the hash is to be calculated</param>
        /// <returns>Array of computed hash</returns>
        byte[] ComputeHash(byte[] inputData);
    }
}
