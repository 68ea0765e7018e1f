// Stands in for the phone platform: WriteableBitmap and PictureDecoder.DecodeJpeg, which reads the
// picture's size from the JPEG frame header (no pixels are decoded).
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace System.Windows.Media.Imaging
{
    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
        }

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
    }
}

namespace Microsoft.Phone
{
    public static class PictureDecoder
    {
        /// <summary>Reads the markers up to the start-of-frame and makes a bitmap of its size.</summary>
        public static WriteableBitmap DecodeJpeg(Stream source)
        {
            BinaryReader reader = new BinaryReader(source);
            bool start = true;
            while (true)
            {
                byte prefix = reader.ReadByte(), marker = reader.ReadByte();
                if (prefix != 0xFF || (start && marker != 0xD8))
                    throw new ArgumentException("Not a JPEG picture");
                if (start) { start = false; continue; }
                byte[] segment = reader.ReadBytes(((reader.ReadByte() << 8) | reader.ReadByte()) - 2);
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    return new WriteableBitmap((segment[3] << 8) | segment[4], (segment[1] << 8) | segment[2]);
            }
        }
    }
}
