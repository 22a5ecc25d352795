/*
 * Builds an MJPG AVI from pictures and sounds. FillSoundWFe reads a sound's wave format. LoadPic
 * decodes a picture, scales it to DesiredDX×DesiredDY and compresses it into InData's compressed
 * buffer. WriteNextVideo opens the output on its first call, writes the audio chunk, then repeats
 * the current compressed picture as frames. LastPic and CompressedLen are the shared state: a null
 * LastPic means the output is not open yet.
 */
using System;
using System.Runtime.InteropServices;

namespace SLSlideShow2AVI
{
    partial class Program
    {
        /// <summary>
        /// Byte length of the picture LoadPic compressed last; every frame written reuses it.
        /// </summary>
        static int CompressedLen = 0;

        //reads the format of a sound; an empty sound takes the format of the first sound
        private static void FillSoundWFe(stSound snd)
        {
            if (snd.IsEmpty)
            {
                // Without a first sound, an empty sound's WFe stays unchanged.
                if (InData.FirstSound != null) snd.WFe = InData.FirstSound.WFe;
                return;
            }
            try
            {
                int iSize = Marshal.SizeOf(typeof(WAVEFORMATEX));
                IntPtr ipWFe = Marshal.AllocCoTaskMem(iSize);
                // An empty WAVEFORMATEX is copied into the buffer before the format is read into
                // it, and the result is copied back into snd.WFe before the buffer is freed.
                Marshal.StructureToPtr(new WAVEFORMATEX(), ipWFe, false);
                avii.Open(snd.sFileName);
                avii.GetAudioFormat(0, ipWFe, iSize);
                snd.WFe = (WAVEFORMATEX)Marshal.PtrToStructure(ipWFe, typeof(WAVEFORMATEX));
                Marshal.FreeCoTaskMem(ipWFe);
            }
            catch (Exception e)
            {
                // On failure the message is shown and snd.WFe keeps its earlier value.
                ShowStatus("sound " + snd.sFileName + " cannot be read: " + e.Message, true, true);
            }
        }

        //writes the audio chunk and the next frames of the pictures, scaled to DesiredDX x DesiredDY and compressed
        private static void WriteNextVideo(int frames, stChunk audio)
        {
            try
            {
                if (LastPic == null)
                {
                    int iSize = Marshal.SizeOf(typeof(WAVEFORMATEX));
                    IntPtr ipWFe = Marshal.AllocCoTaskMem(iSize);
                    if (InData.FirstSound != null) Marshal.StructureToPtr(InData.FirstSound.WFe, ipWFe, false);
                    // The audio format size is 0 when there is no first sound. The 25 frames per
                    // second here matches the BlockDuration * 25 in the status line.
                    InData.WriteAvi.Open(InData.sOutAVI, MakeFourCC("MJPG"), DesiredDX, DesiredDY, 25, ipWFe, InData.FirstSound == null ? 0 : iSize);
                    Marshal.FreeCoTaskMem(ipWFe);
                    LoadPic(InData.FirstPic);
                }
                if (audio != null)
                    InData.WriteAvi.WriteAudio(audio.Buf, (int)audio.Len);
                for (int i = 0; i < frames; i++)
                {
                    // The next picture is loaded only once the current one reports IsWritten, so
                    // the last picture repeats for any remaining frames.
                    int iNext = InData.Pics.IndexOf(LastPic) + 1;
                    if (LastPic.IsWritten && iNext < InData.Pics.Count)
                        LoadPic(InData.Pics[iNext]);
                    InData.WriteAvi.WriteVideoFrame(InData.ipCompressedBuf, CompressedLen, true);
                    LastPic.FramesWritten++;
                }
                ShowStatus(string.Format("Frames written: {0} of {1}", TotalWrittenFrames, Math.Round(InData.BlockDuration * 25)));
            }
            catch (Exception e)
            {
                ShowStatus("WriteNextVideo: " + e.Message, true, true);
                AskForContinue();
            }
        }

        private static void LoadPic(stPic pic)
        {
            int w, h;
            if (iddii == null) iddii = new ddiipt32wLib.DDImageImportClass();
            iddii.Open(pic.sFileName, out w, out h);
            pic.Prepare(new BITMAPINFOHEADER() { biWidth = w, biHeight = h });
            // Every picture must have the first one's width and height.
            if (!pic.IsFirst && (w != InData.FirstPic.BIH.biWidth || h != InData.FirstPic.BIH.biHeight))
                throw new Exception("Image sizes is not equal: " + InData.FirstPic.sFileName + " and " + pic.sFileName);
            InData.InitBufs(w, h);
            iddii.GetImage(InData.ipUncompressedBuf, w * 4);
            // Rows are w*4 and DesiredDX*4 bytes, which is four bytes per pixel.
            scale.StretchImage(InData.ipScaledBuf, InData.ipUncompressedBuf, (uint)DesiredDX, (uint)DesiredDY, (uint)w, (uint)h, DesiredDX * 4, w * 4, 8 /*FORMAT_BGRA*/);
            compress.Compress(MakeFourCC("MJPG"), InData.ipScaledBuf, DesiredDX, DesiredDY, DesiredQ, InData.ipCompressedBuf, InData.ScaleBufSize, out CompressedLen);
            LastPic = pic;
        }
    }
}
