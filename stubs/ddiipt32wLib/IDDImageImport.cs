// Stand-in for the COM library ddiipt32wLib (the maker's picture file importer), not in the repo.
// Only what SLSlideShow2AVI calls: Open a picture file (any kind System.Drawing reads) and tell its size,
// then GetImage copies it as 32-bit pixels (B, G, R, A bytes; top row first) into a buffer.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ddiipt32wLib
{
    public interface IDDImageImport
    {
        void Open(string fileName, out int width, out int height);
        void GetImage(IntPtr buffer, int stride);
    }

    public class DDImageImportClass : IDDImageImport
    {
        private int[] pixels;
        private int width;

        public void Open(string fileName, out int width, out int height)
        {
            using (Bitmap bmp = new Bitmap(fileName))
            {
                width = this.width = bmp.Width;
                height = bmp.Height;
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                pixels = new int[width * height];
                for (int y = 0; y < height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * width, width);
                bmp.UnlockBits(data);
            }
        }

        public void GetImage(IntPtr buffer, int stride)
        {
            for (int y = 0; y < pixels.Length / width; y++)
                Marshal.Copy(pixels, y * width, buffer + y * stride, width);
        }
    }
}
