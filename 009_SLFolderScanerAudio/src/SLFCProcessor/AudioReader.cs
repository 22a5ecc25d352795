/*
 * Reads the sound of a file as interleaved float samples (full scale = 1.0), block by block:
 * WAV (PCM 8/16/24/32-bit, float 32/64-bit, also WAVE_FORMAT_EXTENSIBLE), the first PCM audio
 * stream of an AVI (its ##wb chunks, also in AVIX parts), and MPEG audio of an .mpg (program
 * stream or plain audio stream) decoded by NLayer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SLFCProcessor
{
    /// <summary>
    /// Callers get a reader from Open, take Channels and SampleRate, then call Read until it
    /// returns 0 while Percentage shows progress; Dispose closes the underlying file or decoder.
    /// </summary>
    internal abstract class AudioReader : IDisposable
    {
        public int Channels { get; protected set; }
        public int SampleRate { get; protected set; }

        /// <summary>
        /// Fills the buffer with whole frames; 0 at the end.
        /// </summary>
        public abstract int Read(float[] buffer);

        public abstract byte Percentage { get; }

        public abstract void Dispose();

        /// <summary>
        /// A null extension is treated as empty and gives false; the match ignores case, so ".WAV"
        /// is accepted too.
        /// </summary>
        public static bool IsKnownExtension(string extension)
        {
            switch ((extension ?? "").ToLowerInvariant())
            {
                case ".wav":
                case ".avi":
                case ".mpg":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only ".mpg" (any case) goes to MpegReader; every other path, .wav and .avi included, is
        /// parsed as RIFF, and PcmReader throws InvalidDataException when the file is not RIFF or
        /// its format is unsupported.
        /// </summary>
        public static AudioReader Open(string path)
        {
            if (string.Equals(Path.GetExtension(path), ".mpg", StringComparison.OrdinalIgnoreCase))
                return new MpegReader(path);
            return new PcmReader(path);
        }
    }

    /// <summary>
    /// PCM or float data lying in one or more pieces of a RIFF file (WAV or AVI).
    /// </summary>
    internal sealed class PcmReader : AudioReader
    {
        readonly FileStream _file;
        /// <summary>
        /// Each entry is the byte offset and length of one data or ##wb chunk payload, in file
        /// order; the length is clipped to the bytes the file really has.
        /// </summary>
        readonly List<long[]> _pieces = new List<long[]>();   // offset, length
        int _formatTag, _bits, _blockAlign;
        /// <summary>
        /// Stream indexes count strh chunks from -1, so the first stream is 0; _audioStream stays
        /// -1 until an audio format is read and then picks which "NNwb" chunk ids are audio.
        /// </summary>
        int _streams = -1, _audioStream = -1;
        bool _streamIsAudio;
        /// <summary>
        /// _total is the byte sum of all pieces, _done the bytes consumed so far; Percentage
        /// divides them.
        /// </summary>
        long _total, _done;
        /// <summary>
        /// Read cursor: the current piece and the bytes already taken from it, kept between Read
        /// calls.
        /// </summary>
        int _piece;
        long _pieceDone;
        byte[] _bytes = new byte[0];

        public PcmReader(string path)
        {
            _file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                var r = new BinaryReader(_file);
                if (_file.Length < 12 || fourCC(r) != "RIFF")
                    throw new InvalidDataException("Not a RIFF file.");
                // The position goes back to 0 so that walk reads the outer RIFF header as an
                // ordinary chunk and descends into it.
                _file.Position = 0;
                walk(r, _file.Length);
                // Channels and block align must be non-zero here, because Read divides by both.
                if (Channels <= 0 || _blockAlign <= 0 || _blockAlign % Channels != 0)
                    throw new InvalidDataException("No audio format found.");
                // Accepts PCM (tag 1) with 8, 16, 24 or 32 bits, or float (tag 3) with 32 or 64
                // bits, and a block align of one sample per channel: 2 channels at 16 bits need
                // block align 4.
                if (!(_formatTag == 1 && (_bits == 8 || _bits == 16 || _bits == 24 || _bits == 32)
                    || _formatTag == 3 && (_bits == 32 || _bits == 64))
                    || _blockAlign != Channels * _bits / 8)
                    throw new InvalidDataException(string.Format("Unsupported audio format {0}, {1} bits.", _formatTag, _bits));
                foreach (long[] piece in _pieces)
                    _total += piece[1];
            }
            catch
            {
                // The caller gets no reader on failure, so the stream is closed here before
                // rethrowing.
                _file.Dispose();
                throw;
            }
        }

        static string fourCC(BinaryReader r)
        {
            return Encoding.ASCII.GetString(r.ReadBytes(4));
        }

        /// <summary>
        /// RIFF and LIST chunks carry a four-byte form type and then subchunks, so walk recurses
        /// into them bounded by their end; AVIX parts are LIST-like RIFF chunks and are reached the
        /// same way.
        /// </summary>
        void walk(BinaryReader r, long end)
        {
            while (_file.Position + 8 <= end)
            {
                string id = fourCC(r);
                long size = r.ReadUInt32();
                long start = _file.Position;
                // Payloads are padded to an even length: size 11 at start 100 gives next 112; the
                // Min keeps a bad size from running past the parent chunk.
                long next = Math.Min(end, start + size + (size & 1));
                if (id == "RIFF" || id == "LIST")
                {
                    fourCC(r);
                    walk(r, next);
                }
                else if (id == "strh")
                {
                    _streams++;
                    // Only a stream whose header type is "auds" lets the following strf be taken
                    // as the audio format.
                    _streamIsAudio = fourCC(r) == "auds";
                }
                else if ((id == "fmt " || id == "strf" && _streamIsAudio && _audioStream < 0) && size >= 16)
                {
                    // A WAV "fmt " is always taken, an AVI strf only for the first audio stream;
                    // size >= 16 ensures the fields readFormat reads are there.
                    _audioStream = _streams;
                    readFormat(r, size);
                }
                else if (id == "data" || _audioStream >= 0 && id == _audioStream.ToString("00") + "wb")
                    _pieces.Add(new[] { start, Math.Min(size, _file.Length - start) });
                // Seeking to next skips whatever part of the chunk a branch did not read.
                _file.Position = next;
            }
        }

        void readFormat(BinaryReader r, long size)
        {
            _formatTag = r.ReadUInt16();
            Channels = r.ReadUInt16();
            SampleRate = r.ReadInt32();
            r.ReadInt32();
            _blockAlign = r.ReadUInt16();
            _bits = r.ReadUInt16();
            // For WAVE_FORMAT_EXTENSIBLE, cbSize, valid bits and channel mask (8 bytes) are
            // skipped; the first two bytes of the subformat GUID then give the real tag, 1 or 3.
            if (_formatTag == 0xFFFE && size >= 40)
            {
                r.ReadBytes(8);
                _formatTag = r.ReadUInt16();
            }
        }

        public override int Read(float[] buffer)
        {
            // Only whole frames fit: a 10-float buffer with 3 channels takes 3 frames, and the
            // return value counts samples (9), not frames.
            int frames = buffer.Length / Channels;
            int count = 0;
            while (count < frames && _piece < _pieces.Count)
            {
                long[] piece = _pieces[_piece];
                // A remainder smaller than one block at the end of a piece is counted in _done and
                // dropped, and reading moves to the next piece.
                long left = (piece[1] - _pieceDone) / _blockAlign;
                if (left <= 0)
                {
                    _done += piece[1] - _pieceDone;
                    _piece++;
                    _pieceDone = 0;
                    continue;
                }
                // The count is limited by both the frames left in the piece and the room in the
                // buffer, so a call may stop mid-piece and the next one continues there.
                int n = (int)Math.Min(left, frames - count);
                int length = n * _blockAlign;
                if (_bytes.Length < length)
                    _bytes = new byte[length];
                // Pieces are not contiguous in an AVI, so the position is set before every read.
                _file.Position = piece[0] + _pieceDone;
                if (_file.Read(_bytes, 0, length) != length)
                    throw new EndOfStreamException("The audio data is cut short.");
                convert(_bytes, n * Channels, buffer, count * Channels);
                _pieceDone += length;
                _done += length;
                count += n;
            }
            return count * Channels;
        }

        void convert(byte[] b, int samples, float[] buffer, int at)
        {
            for (int i = 0, p = 0; i < samples; i++)
            {
                float v;
                switch (_bits)
                {
                    // 8-bit samples are unsigned around 128: 0 gives -1.0, 255 gives about 0.992.
                    case 8: v = (b[p] - 128) / 128f; break;
                    case 16: v = BitConverter.ToInt16(b, p) / 32768f; break;
                    // The three little-endian bytes fill the top 24 bits of an int and the
                    // arithmetic shift back extends the sign: bytes 00 00 80 give -8388608, that
                    // is -1.0.
                    case 24: v = ((b[p] << 8 | b[p + 1] << 16 | b[p + 2] << 24) >> 8) / 8388608f; break;
                    case 32: v = _formatTag == 3 ? BitConverter.ToSingle(b, p) : BitConverter.ToInt32(b, p) / 2147483648f; break;
                    // The constructor limits the bits, so only 64-bit float reaches this branch.
                    default: v = (float)BitConverter.ToDouble(b, p); break;
                }
                buffer[at + i] = v;
                p += _bits / 8;
            }
        }

        public override byte Percentage
        {
            // No data reports 100; 50 of 200 bytes gives 25.
            get { return (byte)(_total == 0 ? 100 : _done * 100 / _total); }
        }

        public override void Dispose()
        {
            _file.Dispose();
        }
    }

    /// <summary>
    /// MPEG audio through NLayer; a program stream (pack start code 00 00 01 BA) gives the payload of
    /// its first audio stream (ids C0..DF).
    /// </summary>
    internal sealed class MpegReader : AudioReader
    {
        readonly NLayer.MpegFile _mpeg;

        public MpegReader(string path)
        {
            // The whole file is loaded into memory and NLayer decodes it from a MemoryStream.
            byte[] data = File.ReadAllBytes(path);
            // Only data that starts with a pack start code is demultiplexed; anything else goes to
            // NLayer as a plain audio stream.
            if (data.Length > 4 && data[0] == 0 && data[1] == 0 && data[2] == 1 && data[3] == 0xBA)
                data = demultiplex(data);
            _mpeg = new NLayer.MpegFile(new MemoryStream(data));
            Channels = _mpeg.Channels;
            SampleRate = _mpeg.SampleRate;
            if (Channels <= 0)
                throw new InvalidDataException("No MPEG audio found.");
        }

        /// <summary>
        /// Scans for 00 00 01 start codes and returns the joined payloads of every PES packet of
        /// the first audio stream id met.
        /// </summary>
        static byte[] demultiplex(byte[] d)
        {
            var audio = new MemoryStream();
            int streamId = -1;
            int p = 0;
            while (p + 6 <= d.Length)
            {
                // Off a start code the scan moves one byte at a time.
                if (d[p] != 0 || d[p + 1] != 0 || d[p + 2] != 1) { p++; continue; }
                int code = d[p + 3];
                if (code == 0xB9)
                    break;
                if (code == 0xBA)
                {
                    // A pack header with top bits 01 (MPEG-2) is 14 bytes plus the stuffing count
                    // in the low 3 bits of byte 13; otherwise (MPEG-1) it is 12 bytes.
                    p += (d[p + 4] & 0xC0) == 0x40 ? 14 + (p + 13 < d.Length ? d[p + 13] & 7 : 0) : 12;
                    continue;
                }
                // Start codes below BB carry no length field, so only the four code bytes are
                // skipped.
                if (code < 0xBB) { p += 4; continue; }
                // Packets from BB on have a big-endian 16-bit length after the code: bytes 07 EC
                // give 2028, so end is p + 6 + 2028, clipped to the data.
                int end = Math.Min(d.Length, p + 6 + (d[p + 4] << 8 | d[p + 5]));
                // The first audio packet fixes the stream id; packets of other audio ids are
                // skipped.
                if (code >= 0xC0 && code <= 0xDF && (streamId < 0 || streamId == code))
                {
                    streamId = code;
                    int h = p + 6;
                    // An MPEG-2 PES header starts with bits 10 and gives its extra header length
                    // at h + 2, so the payload begins 3 + that bytes later.
                    if (h < end && (d[h] & 0xC0) == 0x80)
                        h += 3 + d[h + 2];
                    else
                    {
                        while (h < end && d[h] == 0xFF) h++;
                        if (h < end && (d[h] & 0xC0) == 0x40) h += 2;
                        h += (d[h] & 0xF0) == 0x20 ? 5 : (d[h] & 0xF0) == 0x30 ? 10 : 1;
                    }
                    if (h < end)
                        audio.Write(d, h, end - h);
                }
                // The scan always jumps to the packet end, whether or not the packet was taken.
                p = end;
            }
            return audio.ToArray();
        }

        public override int Read(float[] buffer)
        {
            // The request is cut to whole frames: 4097 floats with 2 channels asks for 4096.
            return _mpeg.ReadSamples(buffer, 0, buffer.Length - buffer.Length % Channels);
        }

        public override byte Percentage
        {
            // The decoder position over its length, capped at 100; an unknown length reports 0.
            get { return (byte)(_mpeg.Length <= 0 ? 0 : Math.Min(100, _mpeg.Position * 100 / _mpeg.Length)); }
        }

        public override void Dispose()
        {
            _mpeg.Dispose();
        }
    }
}
