/*
 * The normalizer's work on one file (IFileContentProcessor, IFileContentProcessor2): Start opens the
 * file and takes the static Mode and CurrentLevel; each GetProgress measures the next two seconds of
 * sound; Close writes <name>.SLIni with VolumeDB=<gain>, the gain in dB that brings the measured level
 * to the target, and the result line to the log.
 */
using System;
using System.Globalization;
using System.IO;
using SLFCProcessor;

namespace SLFolderScaner.Audio
{
    public partial class SoundLevelNormalizer
    {
        /// <summary>
        /// Error code of the FileProcessingException for a file whose sound can't be decoded.
        /// </summary>
        public const int ErrorFileNotProcessed = 1;

        /// *********************************************************************
        /// Контекст обработки одного файла
        /// *********************************************************************
        sealed class Context
        {
            public string FilePath;
            public NormalizationMode Mode;
            public double TargetLevel;
            public AudioReader Reader;
            public LevelMeter Meter;
            public float[] Buffer;
            public bool Finished;

            /// <summary>
            /// Closes the file once; Stop and Close both call it.
            /// </summary>
            public void Release()
            {
                if (Reader != null)
                    Reader.Dispose();
                Reader = null;
            }

            public double Gain
            {
                get
                {
                    double level = Meter.Level;
                    return double.IsInfinity(level) ? 0 : TargetLevel - level;
                }
            }
        }

        public bool IsFileSuitable(TextWriter logWriter, string fullPath, string fileExtension, ILogger logger, string sourceFilePath)
        {
            return AudioReader.IsKnownExtension(fileExtension);
        }

        public bool IsFileSuitableEx(TextWriter logWriter, string fullPath, string fileExtension, ILogger logger, string sourceFilePath, bool bUseWAVWithOutAVI)
        {
            if (bUseWAVWithOutAVI && string.Equals(fileExtension, ".mpg", StringComparison.OrdinalIgnoreCase))
                return false;
            return IsFileSuitable(logWriter, fullPath, fileExtension, logger, sourceFilePath);
        }

        /// <summary>
        /// True while no .SLIni at least as new as the file lies beside it.
        /// </summary>
        public bool CheckFileForProcessing(TextWriter logWriter, string fullPath, string fileExtension, ILogger logger, string sourceFilePath)
        {
            if (!IsFileSuitable(logWriter, fullPath, fileExtension, logger, sourceFilePath))
                return false;
            FileInfo slIni = new FileInfo(makeSLIniFilePath(fullPath));
            return !slIni.Exists || slIni.LastWriteTimeUtc < File.GetLastWriteTimeUtc(fullPath);
        }

        public object Start(TextWriter logWriter, string fullPath, ILogger logger, string sourceFilePath)
        {
            Context context = new Context { FilePath = fullPath, Mode = Mode, TargetLevel = CurrentLevel };
            try
            {
                context.Reader = AudioReader.Open(fullPath);
            }
            catch (Exception e) when (string.Equals(Path.GetExtension(fullPath), ".mpg", StringComparison.OrdinalIgnoreCase))
            {
                throw new FileProcessingException(ErrorFileNotProcessed, "FileNotProcessed", e);
            }
            context.Meter = new LevelMeter(context.Mode, context.Reader.Channels, context.Reader.SampleRate);
            context.Buffer = new float[Math.Max(1, context.Reader.SampleRate) * 2 * context.Reader.Channels];
            logWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}, {1} Hz, {2} ch, {3}: {4} dB",
                Path.GetFileName(fullPath), context.Reader.SampleRate, context.Reader.Channels, context.Mode, context.TargetLevel));
            return context;
        }

        /// <summary>
        /// Measures the next block; false once the whole sound was measured. A read error comes back
        /// as errorMessage.
        /// </summary>
        public bool GetProgress(TextWriter logWriter, object context, out byte percentage, out string errorMessage, ILogger logger, string sourceFilePath)
        {
            Context c = (Context)context;
            errorMessage = null;
            percentage = 0;
            try
            {
                int count = c.Reader.Read(c.Buffer);
                c.Meter.Add(c.Buffer, count);
                percentage = c.Reader.Percentage;
                c.Finished = count == 0;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
            }
            return !c.Finished;
        }

        public void Stop(TextWriter logWriter, object context, ILogger logger, string sourceFilePath)
        {
            Context c = context as Context;
            if (c != null)
                c.Release();
        }

        /// <summary>
        /// Writes the result of a finished file: the .SLIni, the line for the context log and, unless
        /// only that is asked for, the trace line of the logger.
        /// </summary>
        public void Close(TextWriter logWriter, object context, WriteLogMode logMode, ILogger logger, string sourceFilePath)
        {
            Context c = context as Context;
            if (c == null)
                return;
            c.Release();
            if (!c.Finished || logMode == WriteLogMode.None)
                return;

            string gain = c.Gain.ToString("0.##", CultureInfo.InvariantCulture);
            File.WriteAllText(makeSLIniFilePath(c.FilePath), "VolumeDB=" + gain + Environment.NewLine);

            string line = string.Format(CultureInfo.InvariantCulture, "{0}: {1:0.##} dB, VolumeDB={2}", c.Mode, c.Meter.Level, gain);
            logWriter.WriteLine(line);
            if (logMode != WriteLogMode.ProcessingContextOnly)
                logger.LogWriteTrace(sourceFilePath, line);
        }
    }
}
