using System;
using System.Numerics;
using System.Xml.Linq;
using RSA.PaddingProviders;

namespace RSA
{
    /// <summary>
    /// RSA public-key encryption: the padded block as a big-endian integer m gives m^e mod n
    /// </summary>
    internal class RSACrypto
    {
        private readonly int keySizeBytes;
        private RSAParameters rsaParams;

        internal RSACrypto(int keySize)
        {
            keySizeBytes = keySize / 8;
        }

        /// <summary>
        /// Padding applied to each block before encryption
        /// </summary>
        internal IPaddingProvider PaddingProvider { get; set; }

        /// <summary>
        /// Reads &lt;RSAKeyValue&gt;&lt;Modulus&gt;b64&lt;/Modulus&gt;&lt;Exponent&gt;b64&lt;/Exponent&gt;&lt;/RSAKeyValue&gt;
        /// </summary>
        internal void FromXmlString(string xml)
        {
            XElement key = XElement.Parse(xml);
            rsaParams = new RSAParameters
            {
                Modulus = Convert.FromBase64String((string)key.Element("Modulus")),
                Exponent = Convert.FromBase64String((string)key.Element("Exponent"))
            };
        }

        /// <summary>
        /// Encrypts one block; the result is key-size long, big-endian
        /// </summary>
        internal byte[] Encrypt(byte[] block)
        {
            BigInteger m = new BigInteger(PaddingProvider.EncodeMessage(block, rsaParams), true, true);
            BigInteger n = new BigInteger(rsaParams.Modulus, true, true);
            byte[] c = BigInteger.ModPow(m, new BigInteger(rsaParams.Exponent, true, true), n).ToByteArray(true, true);
            byte[] output = new byte[keySizeBytes];
            Array.Copy(c, 0, output, output.Length - c.Length, c.Length);
            return output;
        }
    }
}
