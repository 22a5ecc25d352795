/*
 * Tests of the sound level normalizer on its own: Gain drives one file through Start, the
 * GetProgress loop and Close, the way the scanner does, and reads back the gain written to the
 * .SLIni. The tests cover each measuring mode, 8-bit, float and MPEG input, and the rules that
 * choose which files are taken and when a file needs work again.
 */
using System;
using System.IO;
using SLFolderScaner;
using SLFolderScaner.Audio;
using Xunit;

namespace SLFolderScaner.Tests
{
    /// <summary>
    /// The level measurement per mode and the file rules of the normalizer.
    /// </summary>
    public class LevelTests : IDisposable
    {
        readonly string _dir = Host.TempFolder();

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Normalizes one file as ProcessFile does and returns the gain written to its .SLIni.
        /// </summary>
        double Gain(string file, NormalizationMode mode, double level)
        {
            // Mode and CurrentLevel are static on the normalizer, so each call sets them before
            // starting.
            IFileContentProcessor2 p = SoundLevelNormalizer.Instance;
            SoundLevelNormalizer.Mode = mode;
            SoundLevelNormalizer.CurrentLevel = level;
            var log = new StringWriter();
            object context = p.Start(log, file, Host.Log, file);
            byte percentage;
            string error;
            // GetProgress returns true while work remains; every step must report no error.
            while (p.GetProgress(log, context, out percentage, out error, Host.Log, file))
                Assert.Null(error);
            p.Close(log, context, WriteLogMode.ProcessingContextOnly, Host.Log, file);
            // The gain is parsed with the invariant culture, matching the "VolumeDB=" text written
            // to the file.
            return double.Parse(Sound.SLIni(file).Substring("VolumeDB=".Length), System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void PeakModesTakeTheFileOrTheMeanTrackPeak()
        {
            string stereo = Sound.Wav(Path.Combine(_dir, "s.wav"), new[] { -6.0, -12 });
            // The file peak is -6 and the target -6, so the gain is 0.
            Assert.Equal(0, Gain(stereo, NormalizationMode.FilePeak, -6), 2);
            // Track peaks are averaged as amplitudes: (0.501 + 0.251) / 2 = 0.376, which is about
            // -8.49 dB, so the gain is about 2.49.
            Assert.Equal(-6 - 20 * Math.Log10((Math.Pow(10, -6 / 20.0) + Math.Pow(10, -12 / 20.0)) / 2), Gain(stereo, NormalizationMode.FileTrackPeak, -6), 2);
            string eight = Sound.Wav(Path.Combine(_dir, "e.wav"), new[] { -6.0 }, rate: 8000, bits: 8);
            // 8-bit samples have only 127 steps above the middle, so one decimal of precision is
            // checked.
            Assert.Equal(0, Gain(eight, NormalizationMode.FilePeak, -6), 1);
        }

        [Fact]
        public void RmsModeMeasuresAllSamples()
        {
            string sine = Sound.Wav(Path.Combine(_dir, "r.wav"), new[] { -12.0, -12 });
            // A sine's RMS is 3.01 dB below its peak: -12 peak gives -15.01 RMS, so reaching -12
            // needs 3.01.
            Assert.Equal(3.01, Gain(sine, NormalizationMode.Rms, -12), 2);
        }

        [Fact]
        public void Bs1770LoudnessIsKWeightedAndGated()
        {
            // A 1 kHz sine at -20 dBFS in one channel is -23 LUFS, in two channels -20 LUFS.
            string mono = Sound.Wav(Path.Combine(_dir, "m.wav"), new[] { -20.0 }, seconds: 3);
            // -23 LUFS to -18 gives 5; the stereo file at -20 LUFS gives 2.
            Assert.Equal(5, Gain(mono, NormalizationMode.ITU_BS_1770, -18), 1);
            string stereo = Sound.Wav(Path.Combine(_dir, "s.wav"), new[] { -20.0, -20 }, seconds: 3, rate: 44100);
            Assert.Equal(2, Gain(stereo, NormalizationMode.ITU_BS_1770, -18), 1);

            // Silence is gated out, but for the three blocks that hold some of the tone's end.
            string gated = Path.Combine(_dir, "g.wav");
            byte[] tone = File.ReadAllBytes(mono);
            // Sound.Wav puts a 44-byte header before the samples, so the 3-second tone's samples
            // start at 44.
            byte[] pcm = new byte[tone.Length - 44];
            Array.Copy(tone, 44, pcm, 0, pcm.Length);
            // The 6-second file gives the right header; its samples are then overwritten with the
            // tone followed by zeros, which are silence at 16 bits.
            Sound.Wav(gated, new[] { -20.0 }, seconds: 6);
            using (var f = new FileStream(gated, FileMode.Open))
            {
                f.Position = 44;
                f.Write(pcm, 0, pcm.Length);
                f.Write(new byte[pcm.Length], 0, pcm.Length);
            }
            // The tone's 5 dB shifted by -10·log10(28.5/30), about +0.22, so the expected gain is
            // about 5.22.
            Assert.Equal(5 - 10 * Math.Log10(28.5 / 30), Gain(gated, NormalizationMode.ITU_BS_1770, -18), 1);

            string silent = Sound.Wav(Path.Combine(_dir, "z.wav"), new[] { -200.0 });
            // -200 dB rounds to zero samples at 16 bits; a silent file is expected to get a gain
            // of 0.
            Assert.Equal(0, Gain(silent, NormalizationMode.ITU_BS_1770, -18));
        }

        [Fact]
        public void MpegAudioOfAProgramStreamIsDecoded()
        {
            string mpg = Path.Combine(_dir, "tone.mpg");
            // tone.mpg is read from the test assembly's folder and copied so its .SLIni lands in
            // the temporary folder.
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(LevelTests).Assembly.Location), "tone.mpg"), mpg);
            Assert.Equal(3, Gain(mpg, NormalizationMode.Rms, -12), 0);
        }

        [Fact]
        public void FilesAreSuitableByExtensionAndNeedWorkUntilTheirSLIniIsNewer()
        {
            IFileContentProcessor2 p = SoundLevelNormalizer.Instance;
            var log = new StringWriter();
            foreach (string ext in new[] { ".wav", ".AVI", ".mpg" })
                Assert.True(p.IsFileSuitableEx(log, "x" + ext, ext, Host.Log, "x" + ext, false), ext);
            // With the last argument true, .mpg is refused while .avi is still taken.
            Assert.False(p.IsFileSuitableEx(log, "x.mpg", ".mpg", Host.Log, "x.mpg", true));
            Assert.True(p.IsFileSuitableEx(log, "x.avi", ".avi", Host.Log, "x.avi", true));
            Assert.False(p.IsFileSuitable(log, "x.mp3", ".mp3", Host.Log, "x.mp3"));

            string file = Sound.Wav(Path.Combine(_dir, "a.wav"), -6);
            string slIni = Path.ChangeExtension(file, "SLIni");
            // With no .SLIni yet, the file needs work.
            Assert.True(p.CheckFileForProcessing(log, file, ".wav", Host.Log, file));
            File.WriteAllText(slIni, "VolumeDB=0");
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(-1));
            // A .SLIni newer than the sound file means done; a sound file newer than it means work
            // again.
            Assert.False(p.CheckFileForProcessing(log, file, ".wav", Host.Log, file));
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(1));
            Assert.True(p.CheckFileForProcessing(log, file, ".wav", Host.Log, file));
        }
    }
}
