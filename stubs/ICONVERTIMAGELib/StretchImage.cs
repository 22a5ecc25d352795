// Stand-in for the COM library ICONVERTIMAGELib (the maker's picture scaler), not in the repo.
// Only the member SLSlideShow2AVI and 007's ScreenControl call, in the form ScreenControl.cs declares it: scales a
// picture of 32-bit pixels (B, G, R, A bytes; top row first) from one buffer to another, bilinear.
// Every format number is taken as 32-bit pixels. ScreenControl creates the class by its CLSID.
using System;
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
            // bilinear, in managed code: the preview scales on its render thread, beside the window's own drawing
            byte[] src = new byte[nHeightSrc * nWidthSrc * 4];
            for (int y = 0; y < nHeightSrc; y++)
            {
                Marshal.Copy(lpvSrc + y * iStrideSrc, src, (int)(y * nWidthSrc * 4), (int)nWidthSrc * 4);
            }
            int[] x0 = new int[nWidthDst], x1 = new int[nWidthDst], wx = new int[nWidthDst];
            for (int x = 0; x < nWidthDst; x++)
            {
                Sample(x, nWidthDst, nWidthSrc, out x0[x], out x1[x], out wx[x]);
            }
            byte[] row = new byte[nWidthDst * 4];
            for (int y = 0; y < nHeightDst; y++)
            {
                int y0, y1, wy;
                Sample(y, nHeightDst, nHeightSrc, out y0, out y1, out wy);
                int r0 = (int)(y0 * nWidthSrc * 4), r1 = (int)(y1 * nWidthSrc * 4);
                for (int x = 0; x < nWidthDst; x++)
                {
                    int a = r0 + x0[x] * 4, b = r0 + x1[x] * 4, c = r1 + x0[x] * 4, d = r1 + x1[x] * 4;
                    for (int i = 0; i < 4; i++)
                    {
                        int top = src[a + i] * (256 - wx[x]) + src[b + i] * wx[x];
                        int bottom = src[c + i] * (256 - wx[x]) + src[d + i] * wx[x];
                        row[x * 4 + i] = (byte)((top * (256 - wy) + bottom * wy + 32768) >> 16);
                    }
                }
                Marshal.Copy(row, 0, lpvDst + y * iStrideDst, row.Length);
            }
        }

        /// <summary>The two source pixels around the centre of destination pixel <paramref name="d"/> and the second one's
        /// weight in 256ths.</summary>
        static void Sample(int d, uint nDst, uint nSrc, out int s0, out int s1, out int weight)
        {
            double f = Math.Max((d + 0.5) * nSrc / nDst - 0.5, 0);
            s0 = Math.Min((int)f, (int)nSrc - 1);
            s1 = Math.Min(s0 + 1, (int)nSrc - 1);
            weight = (int)((f - s0) * 256);
        }
    }
}
