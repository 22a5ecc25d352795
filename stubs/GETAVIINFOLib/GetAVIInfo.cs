// Stand-in for the COM library GETAVIINFOLib (the maker's reader of RIFF media files), not in the repo.
// Only what SLSlideShow2AVI calls: Open a WAV or AVI file, then the format, the count, absolute file offsets and
// lengths of the data chunks of its first audio stream (the only stream number taken is 0).
// A WAV file's header is read by NAudio; an AVI file's RIFF lists are walked here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using NAudio.FileFormats.Wav;

namespace GETAVIINFOLib
{
    public interface GetAVIInfo
    {
        void Open(string fileName);
        void GetAudioFormat(int stream, IntPtr format, int size);
        void GetAudioChunkNumber(int stream, out int number);
        void GetAudioChunkInfo(int stream, int chunk, out int offsetHigh, out uint offsetLow, out uint length);
    }

    public class GetAVIInfoClass : GetAVIInfo
    {
        private byte[] format;
        private readonly List<long[]> chunks = new List<long[]>();
        private int streams, audioStream;

        public void Open(string fileName)
        {
            format = null;
            chunks.Clear();
            streams = 0;
            audioStream = -1;
            using (FileStream fs = File.OpenRead(fileName))
            {
                BinaryReader r = new BinaryReader(fs);
                if (FourCC(r) != "RIFF") throw new InvalidDataException(fileName + " is not a RIFF file");
                long end = 8 + r.ReadUInt32();
                if (FourCC(r) == "WAVE")
                {
                    fs.Position = 0;
                    WaveFileChunkReader wav = new WaveFileChunkReader();
                    wav.ReadWaveHeader(fs);
                    MemoryStream ms = new MemoryStream();
                    wav.WaveFormat.Serialize(new BinaryWriter(ms));
                    format = ms.ToArray().Skip(4).ToArray(); // Serialize writes the format's length first
                    chunks.Add(new[] { wav.DataChunkPosition, wav.DataChunkLength });
                }
                else
                    Walk(r, Math.Min(end, fs.Length));
            }
            if (format == null) throw new InvalidDataException(fileName + " has no audio stream");
        }

        private static string FourCC(BinaryReader r)
        {
            return new string(r.ReadChars(4));
        }

        // AVI: LIST hdrl / strl (strh 'auds' + strf WAVEFORMATEX), LIST movi ('NNwb' chunks, also inside LIST rec).
        private void Walk(BinaryReader r, long end)
        {
            while (r.BaseStream.Position + 8 <= end)
            {
                string id = FourCC(r);
                long len = r.ReadUInt32(), start = r.BaseStream.Position;
                if (id == "LIST")
                {
                    FourCC(r);
                    Walk(r, start + len);
                }
                else if (id == "strh" && FourCC(r) == "auds" && audioStream < 0)
                    audioStream = streams++;
                else if (id == "strh")
                    streams++;
                else if (id == "strf" && audioStream == streams - 1 && format == null)
                    format = r.ReadBytes((int)len);
                else if (audioStream >= 0 && id == audioStream.ToString("00") + "wb")
                    chunks.Add(new[] { start, len });
                r.BaseStream.Position = start + len + (len & 1);
            }
        }

        public void GetAudioFormat(int stream, IntPtr format, int size)
        {
            Marshal.Copy(this.format, 0, format, Math.Min(size, this.format.Length));
        }

        public void GetAudioChunkNumber(int stream, out int number)
        {
            number = chunks.Count;
        }

        public void GetAudioChunkInfo(int stream, int chunk, out int offsetHigh, out uint offsetLow, out uint length)
        {
            offsetHigh = (int)(chunks[chunk][0] >> 32);
            offsetLow = (uint)chunks[chunk][0];
            length = (uint)chunks[chunk][1];
        }
    }
}
