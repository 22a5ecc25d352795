// Stand-in for the COM library SLVfWCompressorLib (the maker's Video for Windows compressor), not in the repo.
// Only what SLSlideShow2AVI calls: compresses a frame of 32-bit pixels (B, G, R, A bytes; top row first) with the
// compressor of the FourCC given. The one compressor here is 'MJPG': a JPEG at quality 1..100, by System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace SLVfWCompressorLib
{
    public interface SLVfWCompress
    {
        void Compress(uint fccHandler, IntPtr src, int width, int height, int quality, IntPtr dst, int dstSize, out int compressedSize);
    }

    public class SLVfWCompressClass : SLVfWCompress
    {
        public void Compress(uint fccHandler, IntPtr src, int width, int height, int quality, IntPtr dst, int dstSize, out int compressedSize)
        {
            if (fccHandler != 0x47504A4D) throw new NotSupportedException("no compressor for FourCC 0x" + fccHandler.ToString("X8"));
            ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            EncoderParameters ep = new EncoderParameters(1);
            ep.Param[0] = new EncoderParameter(Encoder.Quality, (long)Math.Max(1, Math.Min(100, quality)));
            using (Bitmap bmp = new Bitmap(width, height, width * 4, PixelFormat.Format32bppRgb, src))
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, jpeg, ep);
                if (ms.Length > dstSize) throw new InternalBufferOverflowException("compressed frame is larger than the buffer");
                compressedSize = (int)ms.Length;
                Marshal.Copy(ms.GetBuffer(), 0, dst, compressedSize);
            }
        }
    }
}
