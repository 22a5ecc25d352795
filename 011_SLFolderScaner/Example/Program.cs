// Example host of SLFolderScaner.dll: logs to the console, adds the folders named on the command line,
// normalizes the sound files in them until Enter (or /time), then stops.
using System;
using System.ComponentModel;
using System.Threading;
using SLFolderScaner;
using SLFolderScaner.Audio;

namespace SLFolderScanerExample
{
    /// <summary>
    /// Writes every ILogger entry to standard output with a bracketed tag. When an exception is
    /// given, its type name and message are appended straight after the message text, with no
    /// separator in between.
    /// </summary>
    class ConsoleLogger : ILogger
    {
        public void WriteEntry(LogEventType eventType, string message, Exception exception)
        {
            Console.WriteLine("[{0}] {1}{2}", eventType, message, exception == null ? "" : exception.GetType().Name + ": " + exception.Message);
        }

        public void WriteEntry(LogEventType eventType, string message)
        {
            // Passing null makes the three-argument overload print an empty suffix.
            WriteEntry(eventType, message, null);
        }

        public void LogOperation(string text)
        {
            Console.WriteLine("[oper] " + text);
        }

        public void LogWriteError(string sourceFilePath, string text)
        {
            Console.WriteLine("[error] {0}: {1}", sourceFilePath, text);
        }

        public void LogWriteTrace(string sourceFilePath, string text)
        {
            Console.WriteLine("[trace] {0}: {1}", sourceFilePath, text);
        }
    }

    static class Program
    {
        const string Usage = "SLFolderScanerExample.exe [-time:SECONDS] [-rescan:SECONDS] [-wait:SECONDS] [-failini] [-wav]\n"
            + "    FOLDER LEVEL MODE [FOLDER LEVEL MODE ...]\n"
            + "MODE: PeakLevel, TrackPeakLevel, Rms or BS1770 (LEVEL in LUFS). Without /time it runs until an\n"
            + "empty line; a line \"r\" processes all files of all folders again.";

        static int Main(string[] args)
        {
            // The logger and the texts are set before any folder is added or processing starts.
            // Only the last key is given as a literal rather than a FolderScaner constant.
            FolderScaner.Logger = new ConsoleLogger();
            FolderScaner.AddStringSubstitution(FolderScaner.key_StartingMonitor, "Starting the folder monitor.");
            FolderScaner.AddStringSubstitution(FolderScaner.key_StartingMonitorFailure, "The folder monitor failed to start.");
            FolderScaner.AddStringSubstitution(FolderScaner.key_MonitorStarted, "The folder monitor started.");
            FolderScaner.AddStringSubstitution(FolderScaner.key_MonitorFinished, "The folder monitor finished.");
            FolderScaner.AddStringSubstitution(FolderScaner.key_ElapsedTime, "Elapsed time");
            FolderScaner.AddStringSubstitution("FileNotProcessed", "The sound of this file can't be decoded: not processed.");

            FolderScaner scaner = FolderScaner.Instance;
            // i is shared by both loops: after the options loop it indexes the first FOLDER
            // argument, and the folder loop continues from there.
            int seconds = 0, i = 0;
            // An argument counts as an option only while it is '-' followed by a letter. The first
            // argument that is not one ends the options, and everything from there on is read as
            // FOLDER LEVEL MODE triples.
            for (; i < args.Length && args[i].Length > 1 && args[i][0] == '-' && char.IsLetter(args[i][1]); i++)
            {
                // The split makes at most two parts, so "-time:30" gives value 30 and an option
                // with no colon gets 0. A value that is not an integer makes int.Parse throw, and
                // nothing in Main catches it.
                string[] option = args[i].Split(new[] { ':' }, 2);
                int value = option.Length > 1 ? int.Parse(option[1]) : 0;
                // Names are lowercased, so "-TIME:5" also matches. -failini and -wav ignore any
                // value. An unknown name prints the usage and exits with 1.
                switch (option[0].ToLowerInvariant())
                {
                    case "-time": seconds = value; break;
                    case "-rescan": scaner.ScanStepTimeout = TimeSpan.FromSeconds(value); break;
                    case "-wait": scaner.FileProcessingTimeout = TimeSpan.FromSeconds(value); break;
                    case "-failini": scaner.CreateSLIniOnFail = true; break;
                    case "-wav": scaner.NormalizeWAVWithoutAVI = true; break;
                    default: Console.WriteLine(Usage); return 1;
                }
            }
            // At least one triple is needed, and the remaining count must be a multiple of 3. For
            // example, 7 arguments with 1 option leave 6, which makes two folders; 5 left over
            // would print the usage.
            if (i >= args.Length || (args.Length - i) % 3 != 0)
            {
                Console.WriteLine(Usage);
                return 1;
            }

            // FinalizeProcessor is in the finally block, so it runs even when adding folders or
            // processing throws after initialization.
            SoundLevelNormalizer.InitializeProcessor();
            try
            {
                // Prints each property change by reading the named property's current value from
                // the sender through reflection.
                PropertyChangedEventHandler show = (s, e) =>
                    Console.WriteLine("  {0}.{1} = {2}", s.GetType().Name, e.PropertyName, s.GetType().GetProperty(e.PropertyName).GetValue(s, null));
                // Subscribed before any folder is added, so changes made while adding are shown
                // too. addFolder hooks the same handler to each new folder.
                scaner.PropertyChanged += show;
                for (; i < args.Length; i += 3)
                    addFolder(scaner, args[i], args[i + 1], args[i + 2], show);

                // With seconds > 0 the program only sleeps and reads no input. Otherwise a line
                // "r" restarts every folder in FoldersList, while any other line, an empty one, or
                // the end of input (ReadLine returns null) leaves the loop.
                scaner.StartProcessing();
                if (seconds > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                else
                    while (Console.ReadLine() == "r")
                        foreach (ProcessingFolder folder in scaner.FoldersList)
                            scaner.StartProcessing(folder);
                // Reached only when nothing above threw.
                scaner.StopProcessing();
            }
            finally
            {
                SoundLevelNormalizer.FinalizeProcessor();
            }
            // Returns 0 even when addFolder skipped a folder; 1 is returned only for bad options
            // or a bad argument count.
            return 0;
        }

        /// <summary>
        /// Checks the typed settings and the place of the folder among those already watched; a new
        /// folder above watched ones takes their place.
        /// </summary>
        static void addFolder(FolderScaner scaner, string path, string level, string mode, PropertyChangedEventHandler show)
        {
            FolderSettings settings = new FolderSettings();
            settings.FolderPath = path;
            SoundNormalizationMode normalizationMode;
            // The match ignores case, so "rms" gives Rms. A bad mode skips only this folder, and
            // Main goes on with the next triple.
            if (!Enum.TryParse(mode, true, out normalizationMode))
            {
                Console.WriteLine("{0}: unknown mode {1}", path, mode);
                return;
            }
            settings.SoundNormalizationMode = normalizationMode;
            // A BS1770 level is stored in its own string property (LUFS); every other mode uses
            // SoundLevelString.
            if (normalizationMode == SoundNormalizationMode.BS1770)
                settings.SoundLevelStringBS1770 = level;
            else
                settings.SoundLevelString = level;
            // Each of the three properties is asked through the IDataErrorInfo indexer, and a null
            // answer means that property has no error.
            if (!settings.EnsureIsValid())
            {
                IDataErrorInfo errors = settings;
                foreach (string name in new[] { "FolderPath", "SoundLevelString", "SoundLevelStringBS1770" })
                    if (errors[name] != null)
                        Console.WriteLine("{0}: {1}: {2}", path, name, errors[name]);
                return;
            }

            ProcessingFolder conflict;
            AddFolderResult result;
            // As long as CheckAdd answers ChildExist, the reported folder is removed and the check
            // is repeated. Watched folders are therefore removed one at a time until another
            // result comes back, and conflict holds the latest answer.
            while ((result = scaner.CheckAdd(FSPath.CreateFolderPath(path), settings.ProcessingMode, out conflict)) == AddFolderResult.ChildExist)
            {
                Console.WriteLine("{0}: {1} {2}, removed", path, result, conflict.FullName);
                scaner.RemoveFolder(conflict);
            }
            // Any result other than NewFolder leaves the folder unadded. AddNewFolder returns the
            // new folder, and its own property changes are also sent to show.
            Console.WriteLine("{0}: {1}{2}", path, result, conflict == null ? "" : " " + conflict.FullName);
            if (result == AddFolderResult.NewFolder)
                scaner.AddNewFolder(settings).PropertyChanged += show;
        }
    }
}
