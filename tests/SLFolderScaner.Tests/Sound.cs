/*
 * Builds test input and the host side for the scanner tests. Sound writes RIFF files from nested
 * chunks: Pcm makes interleaved 1 kHz sine samples per channel, Format the wave format body, and
 * Wav and Avi wrap them into WAV and AVI files; SLIni reads the result written next to a file.
 * Host is the one logger, wired into FolderScaner together with the text substitution and the
 * processor setup by its static constructor before any Host member is used, and it gives the
 * helpers to configure the scanner singleton, add folders, clear them and poll for results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using SLFolderScaner;
using SLFolderScaner.Audio;

namespace SLFolderScaner.Tests
{
    /// <summary>
    /// Writes test sounds: a 1 kHz sine (or silence) at a given peak in dBFS, per channel.
    /// </summary>
    static class Sound
    {
        public static byte[] Pcm(double[] channelDb, double seconds, int rate, int bits, bool isFloat)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // Frames are (int)(rate * seconds), e.g. 48000 at the defaults, with one sample per
            // channel in each frame.
            for (int n = 0; n < (int)(rate * seconds); n++)
                foreach (double db in channelDb)
                {
                    // The amplitude is 10^(db/20); at 48 kHz and 8 kHz the sine reaches that peak
                    // exactly, at n = 12 and n = 2.
                    double v = Math.Pow(10, db / 20) * Math.Sin(2 * Math.PI * 1000 * n / rate);
                    if (isFloat) w.Write((float)v);
                    else if (bits == 8) w.Write((byte)(Math.Round(v * 127) + 128));
                    else if (bits == 16) w.Write((short)Math.Round(v * 32767));
                    else if (bits == 24) w.Write(BitConverter.GetBytes((int)Math.Round(v * 8388607)), 0, 3);
                    else w.Write((int)Math.Round(v * 2147483647));
                }
            return ms.ToArray();
        }

        static byte[] Chunk(string id, params byte[][] parts)
        {
            var ms = new MemoryStream();
            foreach (byte[] p in parts) ms.Write(p, 0, p.Length);
            var w = new BinaryWriter(new MemoryStream());
            w.Write(Encoding.ASCII.GetBytes(id));
            // The length counts the body only; an odd body gets a pad byte after it.
            w.Write((int)ms.Length);
            w.Write(ms.ToArray());
            if (ms.Length % 2 == 1) w.Write((byte)0);
            // Returns the id, length, body and pad, e.g. 24 bytes for a "fmt " chunk with a
            // 16-byte body.
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        static byte[] Format(int channels, int rate, int bits, bool isFloat)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // Format tag 3 for float, 1 for integer PCM.
            w.Write((short)(isFloat ? 3 : 1)); w.Write((short)channels); w.Write(rate);
            // Byte rate and block align follow from the rest, e.g. 48000 Hz stereo 16-bit gives
            // 192000 and 4.
            w.Write(rate * channels * bits / 8); w.Write((short)(channels * bits / 8)); w.Write((short)bits);
            return ms.ToArray();
        }

        static byte[] Ascii(string s) { return Encoding.ASCII.GetBytes(s); }

        public static string Wav(string path, double[] channelDb, double seconds = 1, int rate = 48000, int bits = 16, bool isFloat = false)
        {
            // With a 16-byte format body the samples start at byte 44 (12 + 24 + 8).
            File.WriteAllBytes(path, Chunk("RIFF", Ascii("WAVE"), Chunk("fmt ", Format(channelDb.Length, rate, bits, isFloat)),
                Chunk("data", Pcm(channelDb, seconds, rate, bits, isFloat))));
            return path;
        }

        public static string Wav(string path, double db) { return Wav(path, new[] { db }); }

        /// <summary>
        /// An AVI with a video stream 00 and a 16-bit PCM audio stream 01 in chunks of 1/25 s.
        /// </summary>
        public static string Avi(string path, double[] channelDb, int rate = 48000)
        {
            byte[] pcm = Pcm(channelDb, 1, rate, 16, false);
            var movi = new List<byte[]> { Ascii("movi") };
            // Bytes per 1/25 s, e.g. 48000 × 2 channels × 2 bytes / 25 = 7680; the last block may
            // be shorter.
            int step = rate * channelDb.Length * 2 / 25;
            for (int i = 0; i < pcm.Length; i += step)
            {
                var block = new byte[Math.Min(step, pcm.Length - i)];
                Array.Copy(pcm, i, block, 0, block.Length);
                // Each audio chunk follows an empty 16-byte video chunk, so stream 00 and 01
                // chunks alternate.
                movi.Add(Chunk("00dc", new byte[16]));
                movi.Add(Chunk("01wb", block));
            }
            // The headers are zero-filled except the stream types and the audio format.
            byte[] hdrl = Chunk("LIST", Ascii("hdrl"), Chunk("avih", new byte[56]),
                Chunk("LIST", Ascii("strl"), Chunk("strh", Ascii("vids"), new byte[52]), Chunk("strf", new byte[40])),
                Chunk("LIST", Ascii("strl"), Chunk("strh", Ascii("auds"), new byte[52]), Chunk("strf", Format(channelDb.Length, rate, 16, false))));
            File.WriteAllBytes(path, Chunk("RIFF", Ascii("AVI "), hdrl, Chunk("LIST", movi.ToArray())));
            return path;
        }

        public static string SLIni(string soundPath)
        {
            string path = Path.ChangeExtension(soundPath, "SLIni");
            // Trimmed text of the .SLIni, or null while it does not exist.
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }
    }

    /// <summary>
    /// The host's part, as the example does it: one logger, the texts, the processor started once.
    /// </summary>
    sealed class Host : ILogger
    {
        public static readonly Host Log = new Host();
        List<string> _entries = new List<string>();

        static Host()
        {
            // The static constructor runs once, so the logger, text and processor setup is done
            // once for all tests.
            FolderScaner.Logger = Log;
            FolderScaner.AddStringSubstitution("FileNotProcessed", "not processed");
            SoundLevelNormalizer.InitializeProcessor();
        }

        public static FolderScaner Scaner()
        {
            FolderScaner scaner = FolderScaner.Instance;
            // The scanner is a singleton, so every test sets these again, including
            // CreateSLIniOnFail, which a test may have switched on.
            scaner.FileProcessingTimeout = TimeSpan.Zero;
            scaner.ScanStepTimeout = TimeSpan.FromMilliseconds(300);
            scaner.CreateSLIniOnFail = false;
            return scaner;
        }

        public static ProcessingFolder Add(string path, SoundNormalizationMode mode, double level)
        {
            var settings = new FolderSettings { FolderPath = path, SoundNormalizationMode = mode };
            // BS1770 folders keep their target in SoundLevelBS1770, the others in SoundLevel.
            if (mode == SoundNormalizationMode.BS1770) settings.SoundLevelBS1770 = level; else settings.SoundLevel = level;
            return FolderScaner.Instance.AddNewFolder(settings);
        }

        /// <summary>
        /// Stops the worker and removes every folder, so the next test starts clean.
        /// </summary>
        public static void Reset()
        {
            FolderScaner.Instance.StopProcessing();
            // The list is copied first because RemoveFolder changes FoldersList.
            foreach (ProcessingFolder pf in new List<ProcessingFolder>(FolderScaner.Instance.FoldersList))
                FolderScaner.Instance.RemoveFolder(pf);
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            // Up to 300 waits of 50 ms, about 15 s, then one last check; the timeout carries the
            // whole log.
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(50);
            if (!condition())
                throw new TimeoutException(what + ". Log:\n" + string.Join("\n", Log._entries));
        }

        public static string TempFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "slfs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The log entries of one file, e.g. "Activities File: /tmp/x/a.wav ...".
        /// </summary>
        public string[] EntriesOf(string file)
        {
            lock (_entries)
                return _entries.FindAll(e => e.Contains("File: " + file + Environment.NewLine)).ToArray();
        }

        public void WriteEntry(LogEventType eventType, string message, Exception exception)
        {
            // The worker thread writes here while tests read, so every access to the list is
            // locked.
            lock (_entries)
                _entries.Add(eventType + " " + message + (exception == null ? "" : " " + exception.GetType().Name));
        }

        public void WriteEntry(LogEventType eventType, string message) { WriteEntry(eventType, message, null); }
        public void LogOperation(string text) { }
        public void LogWriteError(string sourceFilePath, string text) { }
        public void LogWriteTrace(string sourceFilePath, string text) { }
    }
}
