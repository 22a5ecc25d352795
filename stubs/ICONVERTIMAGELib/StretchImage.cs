// Stand-in for the COM library ICONVERTIMAGELib (the maker's picture scaler), not in the repo.
// Only the member SLSlideShow2AVI and 007's ScreenControl call, in the form ScreenControl.cs declares it: scales a
// picture of 32-bit pixels (B, G, R, A bytes; top row first) from one buffer to another with System.Drawing.
// Every format number is taken as 32-bit pixels. ScreenControl creates the class by its CLSID.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ICONVERTIMAGELib
{
    public interface IStretchImage
    {
        void StretchImage(IntPtr lpvDst, IntPtr lpvSrc, uint nWidthDst, uint nHeightDst, uint nWidthSrc, uint nHeightSrc,
            int iStrideDst, int iStrideSrc, int nFormat);
    }

    public interface StretchImage : IStretchImage
    {
    }

    [Guid("31E38A3B-4457-4227-95B0-AC737DAC583E")]
    public class StretchImageClass : StretchImage
    {
        public void StretchImage(IntPtr lpvDst, IntPtr lpvSrc, uint nWidthDst, uint nHeightDst, uint nWidthSrc, uint nHeightSrc,
            int iStrideDst, int iStrideSrc, int nFormat)
        {
            if (nWidthDst == nWidthSrc && nHeightDst == nHeightSrc)
            {
                // the same size: the rows as they are
                byte[] line = new byte[nWidthDst * 4];
                for (int y = 0; y < nHeightDst; y++)
                {
                    Marshal.Copy(lpvSrc + y * iStrideSrc, line, 0, line.Length);
                    Marshal.Copy(line, 0, lpvDst + y * iStrideDst, line.Length);
                }
                return;
            }
            using (Bitmap src = new Bitmap((int)nWidthSrc, (int)nHeightSrc, iStrideSrc, PixelFormat.Format32bppArgb, lpvSrc))
            using (Bitmap dst = new Bitmap((int)nWidthDst, (int)nHeightDst, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(dst))
                {
                    g.CompositingMode = CompositingMode.SourceCopy;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    using (ImageAttributes clamp = new ImageAttributes())
                    {
                        clamp.SetWrapMode(WrapMode.TileFlipXY);
                        g.DrawImage(src, new Rectangle(0, 0, (int)nWidthDst, (int)nHeightDst), 0, 0, (int)nWidthSrc, (int)nHeightSrc, GraphicsUnit.Pixel, clamp);
                    }
                }
                // drawn in a bitmap of its own, then copied: Mono's libgdiplus does not write back into a bitmap made on the caller's buffer
                BitmapData data = dst.LockBits(new Rectangle(0, 0, dst.Width, dst.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                byte[] row = new byte[nWidthDst * 4];
                for (int y = 0; y < nHeightDst; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    Marshal.Copy(row, 0, lpvDst + y * iStrideDst, row.Length);
                }
                dst.UnlockBits(data);
            }
        }
    }
}
