using HashProviders;
using Utils;

namespace Utils
{
    /// <summary>
    /// Each method builds and returns a new array, so a caller may change the bytes it gets without
    /// affecting later calls. The bytes must stay exactly as they are, because any change alters
    /// every encoding built from them.
    /// </summary>
    internal static class DigestEncoding
    {
        /// <summary>
        /// Returns 15 bytes. The comment inside each method lists the same bytes as the array and
        /// should be kept in step with it.
        /// </summary>
        internal static byte[] SHA1()
        {
            // 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e, 0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14
            return new byte[]
            {
                (byte)0x30,
                (byte)0x21,
                (byte)0x30,
                (byte)0x09,
                (byte)0x06,
                (byte)0x05,
                (byte)0x2b,
                (byte)0x0e,
                (byte)0x03,
                (byte)0x02,
                (byte)0x1a,
                (byte)0x05,
                (byte)0x00,
                (byte)0x04,
                (byte)0x14
            };
        }

        /// <summary>
        /// Returns 19 bytes, laid out like the SHA384 and SHA512 arrays but differing at a few
        /// positions.
        /// </summary>
        internal static byte[] SHA256()
        {
            // 0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20
            return new byte[]
            {
                0x30,
                0x31,
                0x30,
                0x0d,
                0x06,
                0x09,
                0x60,
                0x86,
                0x48,
                0x01,
                0x65,
                0x03,
                0x04,
                0x02,
                0x01,
                0x05,
                0x00,
                0x04,
                0x20
            };
        }

        internal static byte[] SHA384()
        {
            // 0x30, 0x41, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x02, 0x05, 0x00, 0x04, 0x30
            return new byte[]
            {
                0x30,
                0x41,
                0x30,
                0x0d,
                0x06,
                0x09,
                0x60,
                0x86,
                0x48,
                0x01,
                0x65,
                0x03,
                0x04,
                0x02,
                0x02,
                0x05,
                0x00,
                0x04,
                0x30
            };
        }

        internal static byte[] SHA512()
        {
            // 0x30, 0x51, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x03, 0x05, 0x00, 0x04, 0x40
            return new byte[]
            {
                0x30,
                0x51,
                0x30,
                0x0d,
                0x06,
                0x09,
                0x60,
                0x86,
                0x48,
                0x01,
                0x65,
                0x03,
                0x04,
                0x02,
                0x03,
                0x05,
                0x00,
                0x04,
                0x40
            };
        }

        /// <summary>
        /// Returns 18 bytes. This array and the MD5 one differ only at the fourteenth byte, so a
        /// slip there silently swaps the two.
        /// </summary>
        internal static byte[] MD2()
        {
            // 0x30 0x20 0x30 0x0c 0x06 0x08 0x2a 0x86 0x48 0x86 0xf7 0x0d 0x02 0x02 0x05 0x00 0x04 0x10
            return new byte[]
            {
                0x30,
                0x20,
                0x30,
                0x0c,
                0x06,
                0x08,
                0x2a,
                0x86,
                0x48,
                0x86,
                0xf7,
                0x0d,
                0x02,
                0x02,
                0x05,
                0x00,
                0x04,
                0x10
            };
        }

        internal static byte[] MD5()
        {
            // 0x30 0x20 0x30 0x0c 0x06 0x08 0x2a 0x86 0x48 0x86 0xf7 0x0d 0x02 0x05 0x05 0x00 0x04 0x10
            return new byte[]
            {
                0x30,
                0x20,
                0x30,
                0x0c,
                0x06,
                0x08,
                0x2a,
                0x86,
                0x48,
                0x86,
                0xf7,
                0x0d,
                0x02,
                0x05,
                0x05,
                0x00,
                0x04,
                0x10
            };
        }

    }

}
