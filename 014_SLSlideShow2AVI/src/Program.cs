/*
 * Converts a slideshow project into an AVI file. Main reads the command line and makes sure the
 * output file can be created. ParseFile then fills the shared static InData with picture and sound
 * entries. Main walks the sounds in order and, for each audio chunk, asks WriteNextVideo for the
 * number of 25 fps frames that the chunk spans. When no sound names a file, frames are written
 * from the sound durations alone. Errors go through ShowStatus to a lazily created log and set
 * NeedToAbort, which Main checks after each write. Exit closes the writer and deletes the output
 * whenever it is called with an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SLSlideShow2AVI.Properties;
using ICONVERTIMAGELib;
using GETAVIINFOLib;
using WRITEAVIFILELib;
using SLVfWCompressorLib;
using SLSlideShowParserLib;

namespace SLSlideShow2AVI
{
    partial class Program
    {
        private static ddiipt32wLib.IDDImageImport iddii;
        #region classes & strucs
        /// <summary>
        /// Values match the Win32 BI_* compression constants; stPic.Prepare only ever sets BI_RGB.
        /// </summary>
        public enum BitmapCompressionMode : uint
        {
            BI_RGB = 0x0000,
            BI_RLE8 = 0x0001,
            BI_RLE4 = 0x0002,
            BI_BITFIELDS = 0x0003,
            BI_JPEG = 0x0004,
            BI_PNG = 0x0005
        }
        /// <summary>
        /// With Pack = 2 and these field sizes the struct is 40 bytes, the value Prepare stores in
        /// biSize through Marshal.SizeOf.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct BITMAPINFOHEADER
        {
            public uint biSize;
            public Int32 biWidth;
            public Int32 biHeight;
            public UInt16 biPlanes;
            public UInt16 biBitCount;
            public BitmapCompressionMode biCompression;
            public uint biSizeImage;
            public Int32 biXPelsPerMeter;
            public Int32 biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
        }
        /// <summary>
        /// Pack = 2 keeps this at 18 bytes, because the two 32-bit fields already start on even
        /// offsets (4 and 8) and no padding is added anywhere.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct WAVEFORMATEX
        {
            public UInt16 wFormatTag;
            public UInt16 nChannels;
            public UInt32 nSamplesPerSec;
            public UInt32 nAvgBytesPerSec;
            public UInt16 nBlockAlign;
            public UInt16 wBitsPerSample;
            public UInt16 cbSize;
        }
        #endregion
        #region global
        private static GetAVIInfo avii = new GetAVIInfoClass();
        private static stInData InData = new stInData();
        private static SLVfWCompress compress = new SLVfWCompressClass();
        private static StretchImage scale = new StretchImageClass();
        private static FileInfo fi_InFile = null;
        /// <summary>
        /// Defaults are 720x576 at quality 80, overwritten by the DX=, DY= and Q= arguments in
        /// Main. clBuf reads DesiredDX and DesiredDY when it is constructed, so scale buffers keep
        /// the size that was current at allocation.
        /// </summary>
        static int DesiredDX = 720, DesiredDY = 576, DesiredQ = 80;
        static stPic LastPic = null;
        /// <summary>
        /// Set by error messages in ShowStatus, by a failed log creation in GetFS_Err and by
        /// AskForContinue. Main checks it after every WriteNextVideo call and passes it to the
        /// final Exit, so a set flag deletes the output.
        /// </summary>
        static bool NeedToAbort = false;
        /// <summary>
        /// Stays null until the first error message; GetFS_Err creates it and Exit closes it.
        /// </summary>
        static StreamWriter sw_err = null;
        /// <summary>
        /// Only five fields are compared, so two formats that differ only in nAvgBytesPerSec or
        /// cbSize count as equal here.
        /// </summary>
        public static bool IsWFEsEqual(WAVEFORMATEX wf1, WAVEFORMATEX wf2)
        {
            if (wf1.nBlockAlign != wf2.nBlockAlign ||
                wf1.nChannels != wf2.nChannels ||
                wf1.nSamplesPerSec != wf2.nSamplesPerSec ||
                wf1.wBitsPerSample != wf2.wBitsPerSample ||
                wf1.wFormatTag != wf2.wFormatTag)
                return false;

            return true;
        }
        /// <summary>
        /// Characters are packed with the first one in the lowest byte: "ABCD" becomes dw =
        /// {'D','C','B','A'} and then 0x44434241. The string needs at least four characters, or
        /// indexing throws.
        /// </summary>
        private static uint MakeFourCC(string sFourCC)
        {
            byte[] dw;
            int ret = 0;
            {
                dw = new byte[] {(byte)sFourCC[3],(byte)sFourCC[2],(byte)sFourCC[1],(byte)sFourCC[0]};
            }
            {
                ret = (dw[0] << 24) + (dw[1] << 16) + (dw[2] << 8) + (dw[3]);
            }
            return (uint)ret;
        }

        /// <summary>
        /// A raw byte block of audio, either read from a sound file or generated as silence.
        /// </summary>
        private class stChunk
        {
            public byte[] Buf;
            /// <summary>
            /// The setter allocates a fresh zero-filled array of the given size rather than
            /// resizing; the getter reports -1 when no buffer exists yet.
            /// </summary>
            public long Len { get { return Buf == null ? -1 : Buf.Length; } set { Buf = new byte[value]; } }
        }
        /// <summary>
        /// One sound entry from the parsed project, cut to the MarkIn..MarkOut range in seconds; an
        /// entry with an empty file name stands for silence of that length.
        /// </summary>
        private class stSound
        {
            public string sFileName = "";
            public double MarkIn = 0;
            public double MarkOut = 0;
            public double Duration { get { return MarkOut - MarkIn; } }
            public WAVEFORMATEX WFe = new WAVEFORMATEX();
            public List<stChunk> Chunks = new List<stChunk>();
            public bool IsEmpty { get { return sFileName == ""; } }
            public bool IsLoaded = false;
            /// <summary>
            /// Builds silence covering Duration as one-second chunks plus a shorter tail. For 8-bit
            /// mono at 8000 Hz, BytesPerSecond is 8000, and a 2.5 s duration gives iLen 20000 and
            /// chunks of 8000, 8000 and 4000 bytes.
            /// </summary>
            internal void MakeBlankChunks()
            {
                Chunks.Clear();
                byte v = (WFe.wBitsPerSample == 8) ? (byte)128 : (byte)0; //for 8 bit sound need 128, not 0;
                int BytesPerSecond = (int)(WFe.nChannels * WFe.nSamplesPerSec * WFe.wBitsPerSample) / 8;
                // The product is truncated toward zero, so a fractional byte count is dropped. A
                // zero or negative duration produces no chunks.
                int iLen = (int)(BytesPerSecond * Duration);    //full duration in bytes
                int i = 0;
                while (i < iLen)
                {
                    int ichl;
                    if (i + BytesPerSecond > iLen) 
                        ichl = iLen - i;
                    else
                        ichl = BytesPerSecond;
                    stChunk t = new stChunk() { Len = ichl };
                    for (int j = 0; j < ichl; j++)
                        t.Buf[j] = v;
                    Chunks.Add(t);
                    i += ichl;
                }
            }
        }
        /// <summary>
        /// One picture entry with its display time. FramesWritten counts the 25 fps frames already
        /// emitted for it.
        /// </summary>
        private class stPic
        {
            public double ImageDuration;//in seconds
            public int FramesWritten = 0;
            public string sFileName;
            public bool IsFirst;
            /// <summary>
            /// Becomes true once enough frames cover ImageDuration at 25 fps. For 2.0 s, 49 written
            /// gives 50/25 = 2.0, not greater, so it stays false; 50 written gives 2.04, so it
            /// turns true.
            /// </summary>
            public bool IsWritten { get { return (FramesWritten + 1) / 25.0 > ImageDuration; } }
            public BITMAPINFOHEADER BIH = new BITMAPINFOHEADER();
            public WAVEFORMATEX WFex = new WAVEFORMATEX();
            public stPic() { }
            public stPic(double _ImageDuration) : this() { ImageDuration = _ImageDuration; }
            /// <summary>
            /// With no argument, the existing width and height are kept; in both cases the header
            /// is reset to 32-bit uncompressed RGB with size fields derived from the dimensions.
            /// </summary>
            internal void Prepare(BITMAPINFOHEADER? InBIH=null)
            {
                if (InBIH.HasValue)
                {
                    BIH.biWidth = InBIH.Value.biWidth;
                    BIH.biHeight = InBIH.Value.biHeight;
                }
                // Four bytes per pixel: 720x576 gives 1,658,880.
                BIH.biSizeImage = (uint)(BIH.biWidth * BIH.biHeight * 4);
                BIH.biSize = (uint)Marshal.SizeOf(BIH);
                BIH.biPlanes = 1;
                BIH.biBitCount = 32;
                BIH.biCompression = BitmapCompressionMode.BI_RGB;
            }
        }
        /// <summary>
        /// Holds all parsed project data plus the unmanaged frame buffers and the AVI writer,
        /// shared by every static method through InData.
        /// </summary>
        private class stInData
        {
            /// <summary>
            /// Three CoTaskMem buffers for one input size. The input buffer is sized to W x H; the
            /// compressed and scaled buffers are sized to the output frame.
            /// </summary>
            private class clBuf
            {
                public IntPtr ipUncompressedBuf, ipCompressedBuf, ipScaledBuf;
                public int W, H;
                public int InBufSize, ScaleBufSize;
                public clBuf(int w,int h)
                {
                    W = w;
                    H = h;
                    InBufSize = W*H*4;
                    ipUncompressedBuf = Marshal.AllocCoTaskMem(InBufSize);

                    // 720x576 gives 1,658,880 bytes for both the compressed and the scaled buffer,
                    // whatever the input size is.
                    ScaleBufSize = DesiredDX * DesiredDY * 4;
                    ipCompressedBuf = Marshal.AllocCoTaskMem(ScaleBufSize);
                    ipScaledBuf = Marshal.AllocCoTaskMem(ScaleBufSize);
                }
            }
            private clBuf _CurBuf;
            public double BlockDuration;
            public int W, H;
            public string sOutAVI;
            List<clBuf> Bufs = new List<clBuf>();
            public List<stPic> Pics = new List<stPic>();
            public List<stSound> Sounds = new List<stSound>();
            public double FramesCount;
            /// <summary>
            /// Finds the cached buffer set whose size matches the current W and H, so repeated
            /// image sizes reuse memory instead of allocating again.
            /// </summary>
            private clBuf CurBuf
            {
                get
                {
                    foreach (clBuf clB in Bufs)
                        if (clB.W == W && clB.H == H) return clB;
                    return null;
                }
            }

            /// <summary>
            /// These accessors dereference _CurBuf, so InitBufs must have run since the last
            /// FreeBuf or they throw NullReferenceException.
            /// </summary>
            public IntPtr ipUncompressedBuf { get { return _CurBuf.ipUncompressedBuf; } }
            public IntPtr ipCompressedBuf { get { return _CurBuf.ipCompressedBuf; } }
            public IntPtr ipScaledBuf { get { return _CurBuf.ipScaledBuf; } }
            public int InBufSize { get { return _CurBuf.InBufSize; } }
            public int ScaleBufSize { get { return _CurBuf.ScaleBufSize; } }
            /// <summary>
            /// Makes the buffer set for w x h current, allocating and caching a new one only when
            /// no set of that size exists.
            /// </summary>
            public void InitBufs(int w, int h)
            {
                W = w;
                H = h;
                _CurBuf = CurBuf;
                if (_CurBuf != null)
                    return;
                _CurBuf = new clBuf(W, H);
                Bufs.Add(_CurBuf);
            }
            /// <summary>
            /// Releases every cached buffer set and clears the current one; any exception during
            /// release is swallowed.
            /// </summary>
            public void FreeBuf()
            {
                try {
                    foreach (clBuf clB in Bufs)
                    {
                        Marshal.FreeCoTaskMem(clB.ipUncompressedBuf);
                        Marshal.FreeCoTaskMem(clB.ipCompressedBuf);
                        Marshal.FreeCoTaskMem(clB.ipScaledBuf);
                    }
                    Bufs.Clear();
                    _CurBuf = null;
                }
                catch { };
            }
            /// <summary>
            /// Returns the picture flagged by ParseFile as first (the entry at index 0), or null
            /// when there are no pictures.
            /// </summary>
            public stPic FirstPic
            {
                get
                {
                    foreach (stPic spTmp in Pics)
                        if (spTmp.IsFirst)
                            return spTmp;
                    return null;
                }
            }

            /// <summary>
            /// Matches by exact file name among sounds already flagged IsLoaded, returning the
            /// first match or null.
            /// </summary>
            public stSound GetLoadedSound(string sSndFName)
            {
                foreach(stSound sndTmp in Sounds)
                {
                    if (sndTmp.IsLoaded && sndTmp.sFileName == sSndFName)
                        return sndTmp;
                }
                return null;
            }
            public stSound FirstSound = null;
            /// <summary>
            /// Picks the first sound with a non-empty file name as the reference format and fills
            /// its WFe. It returns false, leaving FirstSound null, when every entry is silence.
            /// </summary>
            public bool FindFirstSound()
            {
                FirstSound = null;
                foreach (stSound t in Sounds)
                {
                    if (t.sFileName != "") { FirstSound = t; FillSoundWFe(t); break; }
                }
                if (FirstSound == null) return false;
                return true;
            }
            private class MyException : System.Exception
            {
                public int HResult { get; set; }
            }
            public WriteAVIClass WriteAvi = new WriteAVIClass();
        }
        #endregion        

        /// <summary>
        /// Argument parsing runs first, because each option must be known before the input and
        /// output files are processed; any bad value ends the program through Exit.
        /// </summary>
        static void Main(string[] Args)
        {
            if (Args.Count() == 0)
            {
                ShowHelp();
                Exit(false);
                return;
            }
            // Only when the second argument is not an option is it taken as the output path.
            bool SecondArgIsOption = false;
            for (int i=0;i<Args.Count();i++)
            {
                string Arg = Args[i];
                if (Arg == "/?" || Arg.ToUpper() == "-H" || Arg.ToUpper() == "-HELP")
                {
                    ShowHelp();
                    Exit(false);
                    return;
                }
                if (Arg == "?")
                {
                    ShowForm();
                    return;
                }
                string ParVal = "";
                // Options are matched case-insensitively by prefix, and the text after "=" must
                // parse as an int, or the program exits with an error.
                if (Arg.ToUpper().IndexOf("DX=") == 0)
                {
                    if (i == 1) SecondArgIsOption = true;
                    ParVal = Arg.Substring(3);
                    if (!int.TryParse(ParVal, out DesiredDX))
                    {
                        ShowStatus("DX value is not correct", true, true);
                        Exit(false);
                        return;
                    }
                }
                if (Arg.ToUpper().IndexOf("DY=") == 0)
                {
                    if (i == 1) SecondArgIsOption = true;
                    ParVal = Arg.Substring(3);
                    if (!int.TryParse(ParVal, out DesiredDY))
                    {
                        ShowStatus("DY value is not correct", true, true);
                        Exit(false);
                        return;
                    }
                }
                if (Arg.ToUpper().IndexOf("Q=") == 0)
                {
                    if (i == 1) SecondArgIsOption = true;
                    ParVal = Arg.Substring(2);
                    if (!int.TryParse(ParVal, out DesiredQ))
                    {
                        ShowStatus("Q value is not correct", true, true);
                        Exit(false);
                        return;
                    }
                }
                // The first argument is always treated as the input path; a path that cannot be
                // parsed or does not exist ends the run.
                if (i == 0)
                {
                    try
                    {
                        fi_InFile = new FileInfo(Arg);
                    }
                    catch { };
                    if (fi_InFile == null || !fi_InFile.Exists)
                    {
                        ShowStatus("file " + Arg + " not found", true, true);
                        Exit(true);
                        return;
                    }
                }
            }
            FileInfo _fi_OutFile;
            // A second argument without an extension gets ".avi": "out" becomes "out.avi". Without
            // a second path, the input name with ".avi" is used in the same folder.
            if (Args.Count() > 1 && !SecondArgIsOption) 
            { 
                _fi_OutFile = new FileInfo(Args[1]);
                if (_fi_OutFile.Extension == "") _fi_OutFile = new FileInfo(Args[1]+".avi");
            }
            else
                _fi_OutFile = new FileInfo(Path.ChangeExtension(fi_InFile.FullName, ".avi"));
            //try to create output file to use it later
            try
            {
                // Creating or truncating the file up front proves the path is writable before any
                // parsing work; Exit(true) later deletes it on failure.
                FileStream fsTmp = new FileStream(_fi_OutFile.FullName, FileMode.Create);
                fsTmp.Close();
            }
            catch (Exception e)
            {
                ShowStatus("file " + _fi_OutFile.FullName + " cannot be created", true, true);
                Exit(true);
                return;
            }
            InData.sOutAVI = _fi_OutFile.FullName;
            // ParseFile reports its own errors, so Main only exits here.
            if (!ParseFile(fi_InFile))
            {
                Exit(true);
                return;
            }

            // Prints an empty line so that the progress output written with "\r" starts on a fresh
            // line.
            ShowStatus("\n", false, true);//выводим символ перевода строки для вывода прогресса
            InData.FramesCount = 0;
            
            //ищем первый непустой звук
            InData.FindFirstSound();
            //Добавляем звуки в AVI
            for (int iSound = 0; iSound < InData.Sounds.Count; iSound++)
            {
                stSound spTmp = InData.Sounds[iSound];
                // The first occurrence of each file name announces reading and is flagged loaded;
                // later entries with the same name find it through GetLoadedSound and skip the
                // message.
                if (InData.FirstSound != null && (!spTmp.IsEmpty) && (InData.GetLoadedSound(spTmp.sFileName) == null))
                {
                    FileInfo fiTmp = new FileInfo(spTmp.sFileName);
                    ShowStatus("Reading sound: " + fiTmp.Name + '\n', false, true);
                    spTmp.IsLoaded = true;
                }
                FillSoundWFe(spTmp);
                // Every sound, silent entries included, must match the first real sound's format,
                // because all chunks go into one audio stream.
                if (InData.FirstSound != null && (!IsWFEsEqual(InData.FirstSound.WFe, spTmp.WFe)))
                {
                    ShowStatus("Audio formats is not equal: "+InData.FirstSound.sFileName+" and "+spTmp.sFileName, true, true);
                    Exit(true);
                    return;
                }
                // With no real audio anywhere, each entry's duration alone drives video output.
                if (InData.FirstSound == null) /*if no first sound */
                {
                    // A 4 s entry gives 100 frames. The loop keeps requesting the remaining
                    // difference until TotalWrittenFrames reaches that count or an abort is
                    // flagged.
                    double dPicDur = spTmp.Duration * 25;
                    while (dPicDur > TotalWrittenFrames)
                    {
                        WriteNextVideo((int)(Math.Round(dPicDur - TotalWrittenFrames)), null);
                        if (NeedToAbort)
                        {
                            Exit(true);
                            return;
                        }
                    }
                    InData.FramesCount += dPicDur;
                }
                else
                {
                    // Byte length and start offset come from the average byte rate. At 176400
                    // bytes/s, MarkIn 1.5 s gives 264600 and Duration 2.0 s gives 352800.
                    int iLen = (int)(spTmp.WFe.nAvgBytesPerSec * spTmp.Duration);
                    int iMarkIn = (int)(spTmp.WFe.nAvgBytesPerSec * spTmp.MarkIn);
                    // Both values are aligned to whole sample blocks so that reads never split a
                    // sample frame.
                    AlignValue(ref iLen, spTmp.WFe.nBlockAlign);
                    AlignValue(ref iMarkIn, spTmp.WFe.nBlockAlign);
                    int iLenOld = iLen;

                    int iChunks; string sLastOp="";
                    FileStream fs = null;
                    try
                    {
                        // Silent entries use generated chunks; real files take their chunk count
                        // from avii and read the bytes straight from the file.
                        if (spTmp.IsEmpty)
                        {
                            spTmp.MakeBlankChunks();
                            iChunks = spTmp.Chunks.Count;
                        }
                        else
                        {
                            sLastOp = "GetAudioChunkNumber";
                            avii.GetAudioChunkNumber(0, out iChunks);
                            sLastOp = "OpenRead";
                            fs = File.OpenRead(spTmp.sFileName);
                        }

                        int iChunk = 0;

                        // Stops when the requested byte length is used up or the chunk table runs
                        // out, whichever comes first.
                        while ((iLen > 0) && (iChunk < iChunks))
                        {
                            int offsetHigh; uint offsetLow; uint lenBytes;
                            stChunk tChunk;
                            if (spTmp.IsEmpty)
                            {
                                tChunk = spTmp.Chunks[iChunk++];
                            }
                            else //read sound for AVI
                            {
                                sLastOp = "GetAudioChunkInfo";
                                avii.GetAudioChunkInfo(0, iChunk++, out offsetHigh, out offsetLow, out lenBytes);
                                // The chunk's 64-bit file offset is rebuilt from the high and low
                                // 32-bit halves.
                                long offset = ((long)offsetHigh << 32) + offsetLow;
                                // Chunks lying wholly before the mark-in are skipped by
                                // subtracting their length. The chunk that contains the mark-in is
                                // trimmed from its front, and later chunks are taken whole.
                                if (iMarkIn != 0)
                                {
                                    if (iMarkIn >= (long)(ulong)lenBytes)
                                    {
                                        iMarkIn -= (int)(lenBytes);
                                        continue;
                                    }
                                    lenBytes -= (uint)(iMarkIn);
                                    offset += iMarkIn;
                                    iMarkIn = 0;
                                }
                                // The last chunk is cut so that the total never exceeds iLen.
                                if ((long)(ulong)lenBytes > iLen)
                                    lenBytes = (uint)iLen;
                                iLen -= (int)lenBytes;
                                tChunk = new stChunk() { Len = lenBytes };
                                sLastOp = "Seek";
                                fs.Seek(offset, SeekOrigin.Begin);
                                sLastOp = "Read";
                                fs.Read(tChunk.Buf, 0, (int)lenBytes);
                            }

                            // Frames covered by this chunk at 25 fps: 176400 bytes at 176400
                            // bytes/s gives 25.0, and 7056 bytes gives 1.0.
                            double dPicDur = (tChunk.Len * 25.0) / spTmp.WFe.nAvgBytesPerSec;
                            sLastOp="WriteNextVideo";
                            WriteNextVideo((int)(Math.Round(dPicDur)), tChunk);
                            if (NeedToAbort)
                            {
                                Exit(true);
                                return;
                            }
                            // Adds the unrounded frame count, while each write used a rounded
                            // count; the padding step after the loop makes up the difference.
                            InData.FramesCount += dPicDur;
                        }
                    }
                    catch (Exception e)
                    {
                        ShowStatus(string.Format("Main().{0}: {1}", sLastOp, e.Message), true, true);
                        Exit(true);
                        return;
                    }
                    finally
                    {
                        if (fs != null) fs.Close();
                    }
                }
            }
            //add images if longer
            if (InData.FramesCount > TotalWrittenFrames)
            {
                // If the rounded writes fell short of the accumulated frame count, the remaining
                // frames are written without audio.
                try
                {
                    WriteNextVideo((int)(InData.FramesCount - TotalWrittenFrames), null);
                }
                catch (Exception e)
                {
                    ShowStatus(string.Format("Main().if (InData.FramesCount > TotalWrittenFrames) => WriteNextVideo({0}) : {1}", (int)InData.FramesCount - TotalWrittenFrames, e.Message), true, true);
                    Exit(true);
                    return;
                }
            }
            // Releases all unmanaged frame buffers before Exit closes the writer.
            InData.FreeBuf();
            Exit(NeedToAbort);
        }

        /// <summary>
        /// Shows the same usage text as ShowHelp in a modal window; Select(0, 0) puts the caret at
        /// the start with nothing selected.
        /// </summary>
        private static void ShowForm()
        {
            SLSlideShow2AVI.Properties.Form1 form = new SLSlideShow2AVI.Properties.Form1();
            form.textBox1.Text = "\r\nProgram usage:\r\n\r\n\tSLSlideShow2AVI.exe input_file.sshow [output_file.avi]\r\n\r\n\tWhere: \r\n\tinput_file.sshow - SSHOW file created in SLSlideShow.exe program \r\n\t\tby BelnoTia.\r\n\t\tAll image files used in SSHOW file must have the same \r\n\t\twidth and height\r\n\toutput_file.avi - AVI file to create. If this argument is missing, \r\n\t\toutput file will be created with the same name as input_file \r\n\t\tand in the same folder.\r\n\t\tIf some error is occured, output file will be deleted.";
            form.textBox1.Select(0, 0);
            form.ShowDialog();
            return;
        }

        /// <summary>
        /// Values below one block round up and larger values round down to a multiple of par. With
        /// par 4: 3 becomes 4, 10 becomes 8, and 0 stays 0.
        /// </summary>
        private static void AlignValue(ref int WfeChunkSize, int par)
        {
            if (WfeChunkSize <= par - 1)
            {
                while (WfeChunkSize % par != 0) { WfeChunkSize++; }
                return;
            }
            while (WfeChunkSize % par != 0) { WfeChunkSize--; }
        }
        /// <summary>
        /// Sums FramesWritten over pictures in list order and stops at the first picture with none
        /// written.
        /// </summary>
        private static int TotalWrittenFrames
        {
            get
            {
                int iTmp = 0;
                for (int i = 0; i < InData.Pics.Count; i++)
                {
                    if (InData.Pics[i].FramesWritten == 0) break;
                    iTmp += InData.Pics[i].FramesWritten;
                }
                return iTmp;
            }
        }

        /// <summary>
        /// Any failure while closing or deleting is swallowed, so the wait for a key always
        /// happens. WithError true removes the output file.
        /// </summary>
        private static void Exit(bool WithError = true) 
        {
            try
            {
                InData.WriteAvi.Close();
                if(sw_err != null) sw_err.Close();
                if (WithError) File.Delete(InData.sOutAVI);
            }
            catch { };
            WaitForExit();
        }
        /// <summary>
        /// Always flags an abort and answers no.
        /// </summary>
        static bool AskForContinue()
        {
            NeedToAbort = true;
            return false;
        }
        /// <summary>
        /// Keeps the console window open until a key is pressed.
        /// </summary>
        private static void WaitForExit() 
        {
            Console.Write("\nPress any key to exit");
            Console.ReadKey(true);
            Console.WriteLine();
        }

        /// <summary>
        /// The parser must open the file and return code 0 from Generate; otherwise its last error
        /// is reported and false is returned. On success, pictures and sounds are copied into
        /// InData in parser order.
        /// </summary>
        private static bool ParseFile(FileInfo fi_InFile)
        {
            SLSlideShowParse slParse = new SLSlideShowParseClass();
            int iRetCode = -1;
            try
            {
                ShowStatus("Opening SSHOW file...");
                slParse.Open(fi_InFile.FullName);
                slParse.Generate(ref iRetCode);
            }
            catch (Exception) { GenerateSLParseErrMsg(slParse); return false; }
            if (iRetCode != 0) { GenerateSLParseErrMsg(slParse); return false; }

            slParse.GetGeneratedDuration(ref InData.BlockDuration);
            int iPCount;
            slParse.GetGeneratedPicCount(out iPCount);
            for (int i = 0; i < iPCount; i++)
            {
                stPic spTmp = new stPic();
                slParse.GetGeneratedPicParam(i, ref spTmp.sFileName, ref spTmp.ImageDuration);
                InData.Pics.Add(spTmp);
                // Only the picture at index 0 is marked first.
                if (i == 0) spTmp.IsFirst = true;
            }
            int iSCount = 0;
            slParse.GetGeneratedSoundCount(ref iSCount);
            for (int i = 0; i < iSCount; i++)
            {
                stSound spTmp = new stSound();
                slParse.GetGeneratedSoundParam(i, ref spTmp.sFileName, ref spTmp.MarkIn, ref spTmp.MarkOut);
                InData.Sounds.Add(spTmp);
            }

            return true;
        }
        /// <summary>
        /// Error type 0 is reported as an image and any other value as a sound. The block index is
        /// shown 1-based, so block 0 prints as 1.
        /// </summary>
        private static void GenerateSLParseErrMsg(SLSlideShowParse slParse)
        {
            int ipErrorType=0,ipErrorBlock=0;
            string sStr="";
            string sErrType = "sound";

            slParse.GetLastError(out ipErrorType, out ipErrorBlock, out sStr);
            if (ipErrorType == 0) sErrType = "image";
            string sErr = string.Format("Error in {0} file {1}, block {2}", sErrType, sStr, ipErrorBlock+1);
            ShowStatus(sErr, true);
        }
        /// <summary>
        /// The log sits next to the input: "trip.sshow" gives "ERROR_trip.txt", and a name without
        /// ".SSHOW" keeps its full name, so "trip.dat" gives "ERROR_trip.dat.txt". On failure it
        /// prints a notice, flags an abort and returns null.
        /// </summary>
        static StreamWriter GetFS_Err()
        {
            if (sw_err != null)
                return sw_err;
            string sFN = "";
            try
            {
                if (fi_InFile == null)
                    throw new FileNotFoundException();
                sFN = fi_InFile.Directory+"\\ERROR_";
                if (fi_InFile.Name.ToUpper().IndexOf(".SSHOW") != -1) sFN += fi_InFile.Name.Substring(0, fi_InFile.Name.LastIndexOf('.'));
                else sFN += fi_InFile.Name;
                sFN += ".txt";
                sw_err = new StreamWriter(sFN, false);
            }
            catch
            {
                Console.WriteLine("\nError occured: cannot create message file " + sFN);
                NeedToAbort = true;
                return null;
            }
            Console.WriteLine("\nSome error(s) occured. Created message file "+sFN);
            return sw_err;
        }
        /// <summary>
        /// Errors go to the log, which is created on first use, and set NeedToAbort. If the log
        /// cannot be created, the error is printed to the console instead.
        /// </summary>
        static void ShowStatus(string sMsg, bool IsError = false, bool InsertErrOccured = true)
        {
            if (IsError)
            {
                if (InsertErrOccured)
                    sMsg = "\nError occured: " + sMsg;
                if (sw_err == null)
                    if (GetFS_Err() == null)
                    {
                        Console.WriteLine(sMsg);
                        return;
                    }
                sw_err.WriteLine(sMsg);
                NeedToAbort = true;
                return;
            }
            // A message ending in "\n" is printed as a full line without that character; "\n"
            // alone prints an empty line.
            if (sMsg[sMsg.Length - 1] == '\n')
            {
                Console.WriteLine(sMsg.Remove(sMsg.Length - 1));
                return;
            }
            // Other messages start with a carriage return, so each one overwrites the current
            // console line.
            Console.Write("\r" + sMsg);
        }
        /// <summary>
        /// A non-empty message is logged as an error with a trailing newline and no error prefix,
        /// and no usage text is printed.
        /// </summary>
        static void ShowHelp(string sErrMsg="")
        {
            if (sErrMsg != "") { ShowStatus(sErrMsg + "\n",true, false); return; }
            Console.WriteLine("Program usage:\n");
            Console.WriteLine("\tSLSlideShow2AVI.exe input_file.sshow [output_file.avi]\n");
            Console.WriteLine("\tWhere: ");
            Console.WriteLine("\tinput_file.sshow - SSHOW file created in SLSlideShow.exe program \n\t\tby BelnoTia.");
            Console.WriteLine("\t\tAll image files used in SSHOW file must have the same \n\t\twidth and height");
            Console.WriteLine("\toutput_file.avi - AVI file to create. If this argument is missing, \n\t\toutput file will be created with the same name as input_file \n\t\tand in the same folder.");
            Console.WriteLine("\t\tIf some error is occured, output file will be deleted.");
        }
    }
}
