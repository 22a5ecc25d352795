/*
 * Tests of the folder scanner singleton as a host would drive it: folder settings validation, the
 * parent/child checks before adding a folder, the background pass that writes one .SLIni gain per
 * sound file and keeps finding new files, forced reprocessing, failure handling, and the progress
 * and state notifications. Each test gets its own temporary folder and the shared scanner from
 * Host, and Dispose stops the worker and removes every folder before deleting the temporary
 * folder, so the singleton starts empty for the next test.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using SLFolderScaner;
using SLFolderScaner.Audio;
using Xunit;

namespace SLFolderScaner.Tests
{
    /// <summary>
    /// The jobs of the library, through FolderScaner as the example host drives it.
    /// </summary>
    public class FolderScanerTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance; xUnit makes a new instance for each test.
        /// </summary>
        readonly string _dir = Host.TempFolder();
        readonly FolderScaner _scaner = Host.Scaner();

        public void Dispose()
        {
            // Reset comes first so the worker no longer holds files in the folder when it is
            // deleted.
            Host.Reset();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void FolderSettingsTypedAsTextGiveTheirErrors()
        {
            var settings = new FolderSettings { FolderPath = _dir };
            IDataErrorInfo errors = settings;
            settings.PriorityString = "10";
            // Formatted with the current culture, so the test does not fix the decimal separator.
            settings.SoundLevelString = (-6.5).ToString();
            settings.SoundLevelStringBS1770 = "-36";
            settings.DataRateLimitString = "100";
            settings.LimitDataRate = true;
            Assert.True(settings.EnsureIsValid());
            Assert.Equal(10u, settings.Priority);
            Assert.Equal(-6.5, settings.SoundLevel);
            Assert.Equal(100u, settings.DataRateLimit);

            // Each entry makes one field invalid; the key is the property whose error is expected.
            // Out-of-range text reports under the string property, unparsable text ("high",
            // "loud") under the typed one. The valid values above (10, -6.5, -36, 100) sit next to
            // the rejected ones (11, 0.5, -5, 99).
            var bad = new Dictionary<string, Action>
            {
                { "PriorityString", () => settings.PriorityString = "11" },
                { "Priority", () => settings.PriorityString = "high" },
                { "SoundLevelString", () => settings.SoundLevelString = "0.5" },
                { "SoundLevel", () => settings.SoundLevelString = "loud" },
                { "SoundLevelStringBS1770", () => settings.SoundLevelStringBS1770 = "-5" },
                { "DataRateLimitString", () => settings.DataRateLimitString = "99" },
            };
            foreach (var entry in bad)
            {
                // The copy is taken before the change and replaces settings afterwards, so each
                // bad value is tested against otherwise valid settings; errors is pointed at the
                // new object too.
                var copy = new FolderSettings(settings);
                entry.Value();
                Assert.False(settings.IsValid, entry.Key);
                Assert.NotNull(errors[entry.Key]);
                settings = copy;
                errors = settings;
            }
            // An out-of-range rate is expected to be accepted once the limit is switched off.
            settings.DataRateLimitString = "100001";
            settings.LimitDataRate = false;
            Assert.True(settings.IsValid);

            settings.FolderPath = Path.Combine(_dir, "missing");
            Assert.False(settings.EnsureIsValid());
            Assert.Equal("Directory is not found.", errors["FolderPath"]);
        }

        [Fact]
        public void CheckAddTellsNewAlreadyAddedParentAndChildFolders()
        {
            string child = Directory.CreateDirectory(Path.Combine(_dir, "child")).FullName;
            ProcessingFolder conflict;
            Assert.Equal(AddFolderResult.NewFolder, _scaner.CheckAdd(FSPath.CreateFolderPath(child), FolderProcessingMode.Deep, out conflict));
            ProcessingFolder added = Host.Add(child, SoundNormalizationMode.PeakLevel, -6);
            Assert.Contains(added, _scaner.FoldersList);

            Assert.Equal(AddFolderResult.AlreadyExist, _scaner.CheckAdd(FSPath.CreateFolderPath(child), FolderProcessingMode.Flat, out conflict));
            Assert.Same(added, conflict);
            // The existing folder is below this path, and a Deep add of the parent is reported as
            // ChildExist.
            Assert.Equal(AddFolderResult.ChildExist, _scaner.CheckAdd(FSPath.CreateFolderPath(_dir), FolderProcessingMode.Deep, out conflict));
            // The same parent in Flat mode is expected to count as new, so the conflict depends on
            // the mode.
            Assert.Equal(AddFolderResult.NewFolder, _scaner.CheckAdd(FSPath.CreateFolderPath(_dir), FolderProcessingMode.Flat, out conflict));
            // The path below the added folder need not exist; the check works on paths alone.
            Assert.Equal(AddFolderResult.ParentExist, _scaner.CheckAdd(FSPath.CreateFolderPath(Path.Combine(child, "x")), FolderProcessingMode.Flat, out conflict));
            Assert.Same(added, conflict);

            _scaner.RemoveFolder(added);
            Assert.Empty(_scaner.FoldersList);
            Assert.Equal(AddFolderResult.NewFolder, _scaner.CheckAdd(FSPath.CreateFolderPath(child), FolderProcessingMode.Deep, out conflict));
        }

        [Fact]
        public void ProcessingWritesTheGainOfEachFileOnceAndFindsNewFiles()
        {
            string peak = Directory.CreateDirectory(Path.Combine(_dir, "peak")).FullName;
            string rms = Directory.CreateDirectory(Path.Combine(_dir, "rms")).FullName;
            string sub = Directory.CreateDirectory(Path.Combine(peak, "sub")).FullName;
            // Expected gains at a -6 target use each file's peak: -12 gives 6, the stereo -20/-30
            // file gives 14 from its louder channel, -3 gives -3. The Rms folder targets -12: a
            // -12 dB peak sine has an RMS of about -15.01, so its gain is 3.01.
            var expected = new Dictionary<string, string>
            {
                { Sound.Wav(Path.Combine(peak, "a.wav"), -12), "VolumeDB=6" },
                { Sound.Wav(Path.Combine(peak, "b.wav"), new[] { -20.0, -30 }, bits: 24), "VolumeDB=14" },
                { Sound.Wav(Path.Combine(peak, "c.wav"), new[] { -3.0 }, rate: 44100, bits: 32, isFloat: true), "VolumeDB=-3" },
                { Sound.Wav(Path.Combine(sub, "d.wav"), new[] { -10.0 }, bits: 32), "VolumeDB=4" },
                { Sound.Avi(Path.Combine(peak, "e.avi"), new[] { -16.0, -16 }), "VolumeDB=10" },
                { Sound.Wav(Path.Combine(rms, "f.wav"), -12), "VolumeDB=3.01" },
            };
            // A file the normalizer does not take must get no .SLIni.
            File.WriteAllText(Path.Combine(peak, "notes.txt"), "not a sound");
            Host.Add(rms, SoundNormalizationMode.Rms, -12);
            Host.Add(peak, SoundNormalizationMode.PeakLevel, -6);

            _scaner.StartProcessing();
            // The worker runs on its own, so the test polls the files instead of waiting for a
            // call to return.
            Host.WaitFor(() => expected.Keys.All(f => Sound.SLIni(f) != null), "all files processed");
            foreach (var file in expected)
                Assert.Equal(file.Value, Sound.SLIni(file.Key));
            Assert.False(File.Exists(Path.Combine(peak, "notes.SLIni")));

            // Written after the first pass, into the subfolder; -7 at a -6 target gives 1.
            string late = Sound.Wav(Path.Combine(sub, "late.wav"), -7);
            Host.WaitFor(() => Sound.SLIni(late) != null, "new file found");
            Assert.Equal("VolumeDB=1", Sound.SLIni(late));
            // Each file logged exactly once shows that later scans skip files whose .SLIni already
            // exists.
            foreach (string file in expected.Keys)
                Assert.Single(Host.Log.EntriesOf(file));
        }

        [Fact]
        public void ForcedReprocessingProcessesAllFilesOfTheFolderAgain()
        {
            string a = Sound.Wav(Path.Combine(_dir, "a.wav"), -12);
            string b = Sound.Wav(Path.Combine(_dir, "b.wav"), -9);
            ProcessingFolder folder = Host.Add(_dir, SoundNormalizationMode.PeakLevel, -6);
            _scaner.StartProcessing();
            Host.WaitFor(() => Sound.SLIni(a) != null && Sound.SLIni(b) != null, "first pass");
            // The .SLIni is written after the sound file, so a normal scan would skip it; only the
            // forced start below redoes it.
            File.WriteAllText(Path.ChangeExtension(a, "SLIni"), "VolumeDB=99");

            Assert.True(_scaner.StartProcessing(folder));
            // A second log entry for both files shows the whole folder was redone, not just the
            // changed result.
            Host.WaitFor(() => Host.Log.EntriesOf(a).Length == 2 && Host.Log.EntriesOf(b).Length == 2, "second pass");
            Assert.Equal("VolumeDB=6", Sound.SLIni(a));
        }

        [Fact]
        public void UnreadableFileIsLoggedAsErrorAndGetsZeroGainWhenAsked()
        {
            string broken = Path.Combine(_dir, "broken.wav");
            File.WriteAllText(broken, "no sound here");
            Host.Add(_dir, SoundNormalizationMode.PeakLevel, -6);
            _scaner.StartProcessing();
            // Without CreateSLIniOnFail a broken file gets only an error entry and no .SLIni.
            Host.WaitFor(() => Host.Log.EntriesOf(broken).Length > 0, "first try");
            Assert.StartsWith("Error File: ", Host.Log.EntriesOf(broken)[0]);
            Assert.Null(Sound.SLIni(broken));

            // Switched on while the worker is still running; the test expects the earlier broken
            // file to be tried again and then get 0.
            _scaner.CreateSLIniOnFail = true;
            string mpg = Path.Combine(_dir, "broken.mpg");
            File.WriteAllText(mpg, "no mpeg here");
            string cut = Path.Combine(_dir, "cut.wav");
            // The file is first written whole, then cut to its first 30 bytes, shorter than its
            // 44-byte header.
            File.WriteAllBytes(cut, File.ReadAllBytes(Sound.Wav(cut, -6)).Take(30).ToArray());
            Host.WaitFor(() => new[] { broken, mpg, cut }.All(f => Sound.SLIni(f) != null), "failures handled");
            foreach (string file in new[] { broken, mpg, cut })
                Assert.Equal("VolumeDB=0", Sound.SLIni(file));
            Assert.StartsWith("Error File: ", Host.Log.EntriesOf(cut).Last());
            // The mpg failure is logged as a warning, with the text set for "FileNotProcessed" in
            // Host's static constructor.
            Assert.StartsWith("Warning File: ", Host.Log.EntriesOf(mpg).Last());
            Assert.Contains("not processed", Host.Log.EntriesOf(mpg).Last());
        }

        [Fact]
        public void ProgressChangesWhileProcessingAndStopEndsTheWorker()
        {
            string file = Sound.Wav(Path.Combine(_dir, "long.wav"), new[] { -12.0 }, seconds: 9, rate: 8000);
            ProcessingFolder folder = Host.Add(_dir, SoundNormalizationMode.PeakLevel, -6);
            var seen = new List<string>();
            // The handler may run on the worker thread, so the list is locked; each entry is the
            // property name and its current value read through reflection.
            PropertyChangedEventHandler record = (s, e) =>
            {
                lock (seen)
                    seen.Add(e.PropertyName + "=" + s.GetType().GetProperty(e.PropertyName).GetValue(s, null));
            };
            _scaner.PropertyChanged += record;
            folder.PropertyChanged += record;
            try
            {
                _scaner.StartProcessing();
                Host.WaitFor(() => Sound.SLIni(file) != null, "file processed");
                Host.WaitFor(() => folder.CurrentStatus == FolderProcessingStatus.Idle, "folder idle");
                // The scanner stays Active after its folder goes idle, until it is stopped.
                Assert.Equal(ProcessingState.Active, _scaner.ScanProcessState);
                _scaner.StopProcessing();
            }
            finally
            {
                _scaner.PropertyChanged -= record;
            }
            Assert.Equal(ProcessingState.Inactive, _scaner.ScanProcessState);
            Assert.False(_scaner.ProcessingStarted);
            lock (seen)
            {
                Assert.Contains("CurrentFileName=" + file, seen);
                Assert.Contains("ProcessingFileName=long.wav", seen);
                Assert.Contains("FileProcessingProgress=44", seen);
                Assert.Contains("FileProcessingProgress=100", seen);
                Assert.Contains("ProcessedFileCount=1", seen);
                Assert.Contains("CurrentStatus=ProcessingFile", seen);
                // Substring(17) drops "ScanProcessState=", which is 17 characters; the four states
                // must appear in this order and no others.
                Assert.Equal(new[] { "Activating", "Active", "Deactivating", "Inactive" },
                    seen.Where(s => s.StartsWith("ScanProcessState=")).Select(s => s.Substring(17)));
            }

            // A stop in the middle of a file leaves it without a result, to be done at the next start.
            string longer = Sound.Wav(Path.Combine(_dir, "longer.wav"), new[] { -12.0 }, seconds: 120, rate: 8000, bits: 8);
            _scaner.StartProcessing();
            Host.WaitFor(() => folder.FileProcessingProgress > 0, "file in progress");
            _scaner.StopProcessing();
            // Checked right after the call, so StopProcessing is expected to return only once the
            // worker has finished.
            Assert.Equal(ProcessingState.Inactive, _scaner.ScanProcessState);
            Assert.Null(Sound.SLIni(longer));
            Assert.Empty(Host.Log.EntriesOf(longer).Where(e => e.Contains("VolumeDB")));
        }
    }
}
