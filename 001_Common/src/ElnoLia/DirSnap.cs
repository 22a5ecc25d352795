/*
 * Mirrors a directory tree, holding an AviSnap for each .avi file and a DirSnap for each
 * subdirectory. The tree is saved and restored recursively as name, file count, files, directory
 * count, directories. Check reconciles it with disk and Change rewrites matching video codes, both
 * setting the shared changed flag.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ElnoLia {
  public class DirSnap {
    public string Name;
    public List<AviSnap> Files;
    public List<DirSnap> Dirs;

    public DirSnap() {
      Files=new List<AviSnap>();
      Dirs=new List<DirSnap>();
    }

    public DirSnap(DirectoryInfo di, bool recursive):this() {
      Name=di.Name;
      foreach (FileInfo fi in di.GetFiles("*.avi"))
        Files.Add(new AviSnap(fi));
      if (recursive)
        foreach (DirectoryInfo dir in di.GetDirectories())
          Dirs.Add(new DirSnap(dir, recursive));
    }

    public DirSnap(BinaryReader reader):this() { Read(reader, true); }

    /// <summary>
    /// With name false the stored name is read and discarded, so the caller's own Name is kept.
    /// </summary>
    public void Read(BinaryReader reader, bool name) {
      string fileName=reader.ReadString();
      if (name)
        Name=fileName;

      int fileCount=reader.ReadInt32();
      while (fileCount>0) {
        Files.Add(new AviSnap(reader));
        --fileCount;
      }

      int dirCount=reader.ReadInt32();
      while (dirCount>0) {
        Dirs.Add(new DirSnap(reader));
        --dirCount;
      }

    }

    public void Write(BinaryWriter writer) {
      writer.Write(Name);

      writer.Write(Files.Count);
      foreach (AviSnap file in Files) {
        file.Write(writer);
      }

      writer.Write(Dirs.Count);
      foreach (DirSnap dir in Dirs) {
        dir.Write(writer);
      }
    }

    public void Check(DirectoryInfo di, bool recursive, ref bool changed) {
      // Old snapshots are indexed by name and Files is rebuilt from the current listing, so
      // deleted files drop out; a removal alone does not set changed.
      Dictionary<string, AviSnap> afiles=new Dictionary<string, AviSnap>();
      foreach (AviSnap f in Files)
        afiles.Add(f.Name, f);
      Files.Clear();

      AviSnap file;
      foreach (FileInfo fi in di.GetFiles("*.avi")) {
        if (afiles.TryGetValue(fi.Name, out file))
          file.Check(fi, ref changed);
        else {
          file=new AviSnap(fi);
          changed=true;
        }
        Files.Add(file);
      }

      DirSnap dir;
      // Without recursion Dirs is left as it was.
      if (recursive) {
        Dictionary<string, DirSnap> adirs=new Dictionary<string, DirSnap>();
        foreach (DirSnap d in Dirs)
          adirs.Add(d.Name, d);
        Dirs.Clear();

        foreach (DirectoryInfo di_dir in di.GetDirectories()) {
          if (adirs.TryGetValue(di_dir.Name, out dir))
            dir.Check(di_dir, true, ref changed);
          else {
            dir=new DirSnap(di_dir, true);
            changed=true;
          }
          Dirs.Add(dir);
        }
      }
    }

    public void Change(string path, int[] types, int type, bool recursive, ref bool changed) {
      // path must end with a separator: D:\ with Name video gives D:\video\, and file names are
      // appended to that.
      path+=Name+'\\';
      foreach (AviSnap file in Files)
        file.Change(path, types, type, ref changed);
      if (recursive)
        foreach (DirSnap dir in Dirs)
          dir.Change(path, types, type, true, ref changed);
    }
  } // DirSnap
} // namespace ElnoLia
