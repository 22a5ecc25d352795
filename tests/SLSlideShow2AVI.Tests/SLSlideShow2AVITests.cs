// Runs SLSlideShow2AVI.exe as its start command does (mono, MONO_IOMAP=all, a key for its last wait) on slideshows
// made here, and checks the AVI with ffprobe / ffmpeg (Debian's ffmpeg).
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NAudio.Wave;
using Xunit;

namespace SLSlideShow2AVI.Tests
{
    /// <summary>
    /// Builds a temporary folder of pictures, WAV files and in.sshow, and converts in.sshow once in
    /// the constructor. Through IClassFixture one instance serves the whole test class, so out.avi,
    /// Output and the folder's files are shared by every test, and later runs add their own files
    /// beside them.
    /// </summary>
    public class ShowFixture : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "sshow2avi-" + Guid.NewGuid().ToString("N"));
        public readonly byte[] A, B, Expected;
        public readonly string Output;

        public ShowFixture()
        {
            Directory.CreateDirectory(Dir);
            Picture("p1.png", Color.Red, 64);
            Picture("p2.png", Color.Lime, 64);
            Picture("p3.png", Color.Blue, 64);
            // odd.png is 32 pixels wide against 64 for the others, and c.wav runs at 16000 Hz
            // against 8000; these feed the two mismatch error cases.
            Picture("odd.png", Color.White, 32);
            A = Sound("a.wav", 1, 8000);
            B = Sound("b.wav", 2, 8000);
            Sound("c.wav", 3, 16000);
            // 8000 Hz, 16 bit, mono: 16000 bytes a second
            Expected = A.Take(32000).Concat(new byte[16000]).Concat(B.Skip(8000).Take(32000)).ToArray();
            // A SND line reads as mark-in, mark-out and an optional file. a.wav from 0 to 2 s
            // gives its first 32000 bytes, the fileless 0 to 1 gives 16000 zero bytes, and b.wav
            // from 0.5 to 2.5 s skips 8000 bytes and takes 32000. That is 80000 bytes, or 5 s,
            // matching the pictures' 2 + 1.2 + 1.8 = 5 s.
            Write("in.sshow", "PIC 2 p1.png", "PIC 1.2 p2.png", "PIC 1.8 p3.png", "SND 0 2 a.wav", "SND 0 1", "SND 0.5 2.5 b.wav");
            Output = Run("in.sshow", "out", "DX=160", "DY=120", "Q=50");
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }

        private void Picture(string name, Color color, int width)
        {
            using (Bitmap bmp = new Bitmap(width, 48))
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(color);
                bmp.Save(Path.Combine(Dir, name), ImageFormat.Png);
            }
        }

        /// <summary>
        /// Writes 48000 random bytes as 16-bit mono WAV, which is 3 s at 8000 Hz or 1.5 s at 16000
        /// Hz. The fixed seed repeats the bytes on every run, and returning them lets tests compare
        /// the AVI's audio byte for byte.
        /// </summary>
        private byte[] Sound(string name, int seed, int rate)
        {
            byte[] data = new byte[48000];
            new Random(seed).NextBytes(data);
            using (WaveFileWriter w = new WaveFileWriter(Path.Combine(Dir, name), new WaveFormat(rate, 16, 1)))
                w.Write(data, 0, data.Length);
            return data;
        }

        public void Write(string name, params string[] lines)
        {
            File.WriteAllLines(Path.Combine(Dir, name), lines);
        }

        public string PathOf(string name)
        {
            return Path.Combine(Dir, name);
        }

        // the program's console output
        public string Run(params string[] args)
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(ShowFixture).Assembly.Location), "SLSlideShow2AVI.exe");
            // The path is quoted in case it has spaces. The input "x" is the key the program waits
            // for before it exits.
            return Tool("mono", "\"" + exe + "\" " + string.Join(" ", args), "x");
        }

        /// <summary>
        /// Runs in the fixture folder so relative file names resolve there. Input is written and
        /// then closed so a key read never blocks. Output is read to its end before WaitForExit so
        /// a full pipe cannot stall the process.
        /// </summary>
        public string Tool(string file, string args, string input = null)
        {
            ProcessStartInfo psi = new ProcessStartInfo(file, args)
            {
                WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(psi))
            {
                p.StandardInput.Write(input ?? "");
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000), file + " did not end");
                return output;
            }
        }

        // frames, width and height of the video stream
        public string Probe(string avi)
        {
            // Decodes the video stream to count its frames. With csv=p=0 the result reads
            // width,height,frames, as in 160,120,125.
            return Tool("ffprobe", "-v error -count_frames -select_streams v -show_entries stream=nb_read_frames,width,height -of csv=p=0 " + avi).Trim();
        }

        public byte[] Audio(string avi)
        {
            // Copies the audio stream unchanged into audio.raw, overwriting any earlier copy, so
            // the bytes compare directly with the WAV data.
            Tool("ffmpeg", "-v error -y -i " + avi + " -map 0:a -c copy -f s16le audio.raw");
            return File.ReadAllBytes(PathOf("audio.raw"));
        }
    }

    public class SLSlideShow2AVITests : IClassFixture<ShowFixture>
    {
        private readonly ShowFixture show;

        public SLSlideShow2AVITests(ShowFixture show)
        {
            this.show = show;
        }

        [Theory]
        [InlineData("")]
        [InlineData("-Help")]
        public void HelpPrintsTheUsageAndWaitsForAKey(string arg)
        {
            string output = show.Run(arg);
            Assert.StartsWith("Program usage:", output);
            Assert.Contains("Press any key to exit", output);
        }

        /// <summary>
        /// Main runs in-process because "?" shows a window and returns only once that window
        /// closes. The timer ticks on the window's message loop and does nothing until a form is
        /// open. It then reads the first control's text and closes the form so Invoke returns.
        /// </summary>
        [Fact]
        public void QuestionMarkOpensTheHelpWindow()
        {
            string text = null;
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                if (Application.OpenForms.Count == 0) return;
                timer.Stop();
                text = ((TextBox)Application.OpenForms[0].Controls[0]).Text;
                Application.OpenForms[0].Close();
            };
            timer.Start();
            Type program = Type.GetType("SLSlideShow2AVI.Program, SLSlideShow2AVI");
            program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { "?" } });
            Assert.Contains("input_file.sshow - SSHOW file", text);
        }

        [Fact]
        public void ConvertsPicturesAndSoundsAtTheGivenSize()
        {
            Assert.Contains("Press any key to exit", show.Output);
            // 125 frames over the 5 s of pictures is 25 frames a second.
            Assert.Equal("160,120,125", show.Probe("out.avi"));
            Assert.Equal(show.Expected, show.Audio("out.avi"));
            // At 25 frames a second, frames 0, 60 and 100 fall in p1 (frames 0–49), p2 (50–79) and
            // p3 (80–124). Each is scaled to one RGB pixel, and passthrough keeps only the
            // selected frames.
            show.Tool("ffmpeg", "-v error -y -i out.avi -vf select='eq(n\\,0)+eq(n\\,60)+eq(n\\,100)',scale=1:1 -fps_mode passthrough -f rawvideo -pix_fmt rgb24 pixels.raw");
            byte[] red = { 255, 0, 0 }, green = { 0, 255, 0 }, blue = { 0, 0, 255 };
            // Thresholding at 127 removes colour drift from encoding, so the pixels must come out
            // pure red, green, then blue.
            Assert.Equal(red.Concat(green).Concat(blue), File.ReadAllBytes(show.PathOf("pixels.raw")).Select(b => (byte)(b > 127 ? 255 : 0)));
        }

        [Fact]
        public void OutputWithoutANameTakesTheInputsNameAndTheDefaultSize()
        {
            show.Run("in.sshow");
            Assert.Equal("720,576,125", show.Probe("in.avi"));
            // An input without an extension gets .avi added.
            File.Copy(show.PathOf("in.sshow"), show.PathOf("plain"), true);
            show.Run("plain");
            Assert.Equal("720,576,125", show.Probe("plain.avi"));
        }

        [Fact]
        public void SoundFromAnAviSkipsWholeChunksUpToItsMarkIn()
        {
            // Mark-in 2.5 s and mark-out 4 s of out.avi's 8000 Hz track are bytes 40000 to 64000
            // of Expected. That is 24000 bytes, or 1.5 s, the length of the one picture.
            show.Write("avisound.sshow", "PIC 1.5 p1.png", "SND 2.5 4 out.avi");
            show.Run("avisound.sshow", "DX=32", "DY=24");
            Assert.Equal(show.Expected.Skip(40000).Take(24000), show.Audio("avisound.avi"));
        }

        [Theory]
        [InlineData("past", "PIC 2 p1.png|PIC 1.2 p2.png|SND 0 2 a.wav")]
        [InlineData("nosound", "PIC 2 p1.png|PIC 1.2 p2.png")]
        public void PicturesThatRunPastTheSoundsAreAllWritten(string name, string lines)
        {
            show.Write(name + ".sshow", lines.Split('|'));
            show.Run(name + ".sshow", "DX=32", "DY=24");
            // The pictures last 2 + 1.2 = 3.2 s, which at 25 frames a second is 80 frames. That
            // runs past the 2 s of sound in one case and stands with no sound in the other.
            Assert.Equal("32,24,80", show.Probe(name + ".avi"));
        }

        [Theory]
        [InlineData("nofile", null, "file nofile.sshow not found")]
        [InlineData("sizes", "PIC 1 p1.png|PIC 1 odd.png|SND 0 2 a.wav", "Image sizes is not equal")]
        [InlineData("formats", "PIC 2 p1.png|SND 0 1 a.wav|SND 0 1|SND 0 1 c.wav", "Audio formats is not equal")]
        [InlineData("missing", "PIC 1 p1.png|PIC 1 gone.png|SND 0 2 a.wav", "Error in image file ")]
        public void ErrorsWriteTheirMessageBesideTheInputAndDeleteTheOutput(string name, string lines, string message)
        {
            // With no lines, nofile.sshow is never written. The program still waits for its key
            // after any error.
            if (lines != null) show.Write(name + ".sshow", lines.Split('|'));
            Assert.Contains("Press any key to exit", show.Run(name + ".sshow"));
            Assert.Contains(message, File.ReadAllText(show.PathOf("ERROR_" + name + ".txt")));
            Assert.False(File.Exists(show.PathOf(name + ".avi")));
        }
    }
}
