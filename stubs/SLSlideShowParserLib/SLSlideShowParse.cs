// Stand-in for the COM library SLSlideShowParserLib (the maker's parser of .sshow slideshow files), not in the repo.
// Only the members that SLSlideShow2AVI calls. The maker's file format is unknown: this reads a plain text file,
// one line per entry, numbers in seconds with '.' as the decimal point, files relative to the slideshow's folder:
//   PIC <seconds> <picture file>
//   SND <mark in> <mark out> [<sound file>]     (no file: a silent block)
// The duration is the sum of the pictures' seconds; where the pictures run past the sounds, a silent block is added
// for that time. Generate fails (rc 1) on a bad line or a missing file,
// and GetLastError tells which (type 0 picture, 1 sound), the block's index and the file (or the line).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SLSlideShowParserLib
{
    public interface SLSlideShowParse
    {
        void Open(string fileName);
        void Generate(ref int rc);
        void GetGeneratedDuration(ref double duration);
        void GetGeneratedPicCount(out int count);
        void GetGeneratedPicParam(int index, ref string fileName, ref double seconds);
        void GetGeneratedSoundCount(ref int count);
        void GetGeneratedSoundParam(int index, ref string fileName, ref double markIn, ref double markOut);
        void GetLastError(out int type, out int block, out string fileName);
    }

    public class SLSlideShowParseClass : SLSlideShowParse
    {
        private class Entry
        {
            public string File;
            public double A, B;
        }
        private readonly List<Entry> pics = new List<Entry>(), sounds = new List<Entry>();
        private string path, errFile = "";
        private int errType, errBlock;

        public void Open(string fileName)
        {
            path = Path.GetFullPath(fileName);
            errFile = path;
        }

        public void Generate(ref int rc)
        {
            rc = 1;
            pics.Clear();
            sounds.Clear();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] p = line.Trim().Split(new[] { ' ' }, line.Trim().StartsWith("PIC") ? 3 : 4);
                if (p[0] == "") continue;
                bool isPic = p[0] == "PIC";
                errType = isPic ? 0 : 1;
                errBlock = isPic ? pics.Count : sounds.Count;
                errFile = line;
                if (!isPic && p[0] != "SND" || p.Length < 3) return;
                Entry e = new Entry { A = Seconds(p[1]), B = isPic ? 0 : Seconds(p[2]) };
                e.File = p.Length > (isPic ? 2 : 3) ? Path.Combine(Path.GetDirectoryName(path), p[p.Length - 1].Trim()) : "";
                if (e.File != "")
                {
                    errFile = e.File;
                    if (!File.Exists(e.File)) return;
                }
                (isPic ? pics : sounds).Add(e);
            }
            double past = pics.Sum(e => e.A) - sounds.Sum(e => e.B - e.A);
            if (past > 0) sounds.Add(new Entry { A = 0, B = past, File = "" });
            rc = 0;
        }

        private static double Seconds(string s)
        {
            return double.Parse(s, CultureInfo.InvariantCulture);
        }

        public void GetGeneratedDuration(ref double duration)
        {
            duration = pics.Sum(e => e.A);
        }

        public void GetGeneratedPicCount(out int count)
        {
            count = pics.Count;
        }

        public void GetGeneratedPicParam(int index, ref string fileName, ref double seconds)
        {
            fileName = pics[index].File;
            seconds = pics[index].A;
        }

        public void GetGeneratedSoundCount(ref int count)
        {
            count = sounds.Count;
        }

        public void GetGeneratedSoundParam(int index, ref string fileName, ref double markIn, ref double markOut)
        {
            fileName = sounds[index].File;
            markIn = sounds[index].A;
            markOut = sounds[index].B;
        }

        public void GetLastError(out int type, out int block, out string fileName)
        {
            type = errType;
            block = errBlock;
            fileName = errFile;
        }
    }
}
