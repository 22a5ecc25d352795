// Stand-in for the COM library WRITEAVIFILELib (the maker's AVI file writer), not in the repo.
// Only what SLSlideShow2AVI calls: writes a RIFF 'AVI ' file (AVI 1.0: hdrl, movi, idx1; under 2 GB) with one video stream of
// compressed frames (FourCC given, at a whole number of frames per second) and, when a WAVEFORMATEX is given,
// one audio stream. Chunks go to the file as they come; Close writes the index and the final headers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace WRITEAVIFILELib
{
    public class WriteAVIClass
    {
        private FileStream fs;
        private BinaryWriter w;
        private uint fcc;
        private int width, height, fps, frames;
        private byte[] wfx;
        private long audioBytes, moviStart, moviEnd;
        private readonly List<uint[]> index = new List<uint[]>();

        public void Open(string fileName, uint fccHandler, int width, int height, int fps, IntPtr waveFormat, int waveFormatSize)
        {
            fcc = fccHandler;
            this.width = width;
            this.height = height;
            this.fps = fps;
            wfx = new byte[waveFormatSize];
            if (waveFormatSize > 0) Marshal.Copy(waveFormat, wfx, 0, waveFormatSize);
            frames = 0;
            audioBytes = 0;
            index.Clear();
            moviEnd = 0;
            fs = new FileStream(fileName, FileMode.Create);
            w = new BinaryWriter(fs);
            WriteHeaders();
        }

        public void WriteVideoFrame(IntPtr data, int length, bool keyFrame)
        {
            byte[] buf = new byte[length];
            Marshal.Copy(data, buf, 0, length);
            WriteChunk("00dc", buf, length, keyFrame ? 0x10u : 0);
            frames++;
        }

        public void WriteAudio(byte[] data, int length)
        {
            WriteChunk("01wb", data, length, 0x10);
            audioBytes += length;
        }

        public void Close()
        {
            if (fs == null) return;
            moviEnd = fs.Position;
            w.Write(Encoding.ASCII.GetBytes("idx1"));
            w.Write(index.Count * 16);
            foreach (uint[] e in index)
                foreach (uint v in e)
                    w.Write(v);
            fs.Position = 0;
            WriteHeaders();
            fs.Close();
            fs = null;
        }

        private void WriteChunk(string id, byte[] data, int length, uint flags)
        {
            index.Add(new[] { FourCC(id), flags, (uint)(fs.Position - moviStart), (uint)length });
            w.Write(Encoding.ASCII.GetBytes(id));
            w.Write(length);
            w.Write(data, 0, length);
            if (length % 2 == 1) w.Write((byte)0);
        }

        private static uint FourCC(string s)
        {
            return BitConverter.ToUInt32(Encoding.ASCII.GetBytes(s), 0);
        }

        // Writes RIFF, hdrl and the start of movi at the file's start; the sizes and counts are final when Close writes them again.
        private void WriteHeaders()
        {
            bool audio = wfx.Length > 0;
            int strlAudio = audio ? 12 + 64 + 8 + wfx.Length + (wfx.Length & 1) : 0;
            int hdrl = 4 + 64 + 12 + 64 + 48 + strlAudio;
            ushort blockAlign = audio ? BitConverter.ToUInt16(wfx, 12) : (ushort)0;
            uint avgBytes = audio ? BitConverter.ToUInt32(wfx, 8) : 0;
            List("RIFF", fs.Length - 8, "AVI ");
            List("LIST", hdrl, "hdrl");
            Chunk("avih", 56);
            w.Write(1000000 / fps); w.Write(0); w.Write(0); w.Write(0x10); w.Write(frames); w.Write(0);
            w.Write(audio ? 2 : 1); w.Write(0); w.Write(width); w.Write(height); w.Write(new byte[16]);
            List("LIST", 4 + 64 + 48, "strl");
            StreamHeader("vids", fcc, 1, fps, frames, 0);
            Chunk("strf", 40);
            w.Write(40); w.Write(width); w.Write(height); w.Write((short)1); w.Write((short)24); w.Write(fcc);
            w.Write(width * height * 3); w.Write(new byte[16]);
            if (audio)
            {
                List("LIST", strlAudio - 8, "strl");
                StreamHeader("auds", 0, blockAlign, avgBytes, (int)(audioBytes / blockAlign), blockAlign);
                Chunk("strf", wfx.Length);
                w.Write(wfx);
                if (wfx.Length % 2 == 1) w.Write((byte)0);
            }
            List("LIST", moviEnd - fs.Position - 8, "movi");
            moviStart = fs.Position - 4;
        }

        private void StreamHeader(string type, uint handler, int scale, long rate, int length, int sampleSize)
        {
            Chunk("strh", 56);
            w.Write(Encoding.ASCII.GetBytes(type)); w.Write(handler); w.Write(0); w.Write(0); w.Write(0);
            w.Write(scale); w.Write((uint)rate); w.Write(0); w.Write(length); w.Write(0); w.Write(-1); w.Write(sampleSize);
            w.Write((short)0); w.Write((short)0); w.Write((short)(type == "vids" ? width : 0)); w.Write((short)(type == "vids" ? height : 0));
        }

        private void Chunk(string id, int length)
        {
            w.Write(Encoding.ASCII.GetBytes(id));
            w.Write(length);
        }

        private void List(string id, long length, string type)
        {
            Chunk(id, (int)length);
            w.Write(Encoding.ASCII.GetBytes(type));
        }
    }
}
