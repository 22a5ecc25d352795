/*
 * Caches one AVI file's name, write time, size and video code, with LType as the lower-case form
 * used for matching. It is built from disk or from a binary stream, written back in the order
 * Name, Time, Size, VType, refreshed when the file changed, and used to rewrite the code.
 */
using System;
using System.IO;

namespace ElnoLia {
  public class AviSnap {
    public string Name;
    public long Time;
    public long Size;
    public int VType;
    public int LType;

    public AviSnap(FileInfo fi) {
      Name=fi.Name;
      Time=fi.LastWriteTimeUtc.Ticks;
      Size=fi.Length;
      VType=AviFile.ReadType(fi.FullName);
      LType=AviFile.LFcc(VType);
    }

    public AviSnap(BinaryReader reader) {
      Name=reader.ReadString();
      Time=reader.ReadInt64();
      Size=reader.ReadInt64();
      VType=reader.ReadInt32();
      LType=AviFile.LFcc(VType);
    }

    public void Write(BinaryWriter writer) {
      writer.Write(Name);
      writer.Write(Time);
      writer.Write(Size);
      writer.Write(VType);
    }

    public void Check(FileInfo fi, ref bool changed) {
      // The header is reread only when write time or size differ from the cached values.
      if (Time!=fi.LastWriteTimeUtc.Ticks || Size!=fi.Length) {
        Time=fi.LastWriteTimeUtc.Ticks;
        Size=fi.Length;
        VType=AviFile.ReadType(fi.FullName);
        LType=AviFile.LFcc(VType);
        changed=true;
      }
    }

    public void Change(string path, int[] types, int type, ref bool changed) {
      foreach (int t in types) {
        if (t==LType && AviFile.WriteType(path+Name, type)) {
          Common.DefaultLog.Write(
            mchange+" '"+AviFile.Fcc(VType)+"'->'"+AviFile.Fcc(type)+"'   "+path+Name);
          VType=type;
          LType=AviFile.LFcc(VType);
          changed=true;
          // Time is refreshed so the file's own rewrite is not reported as a change by the next
          // Check.
          try {
            FileInfo fi=new FileInfo(path+Name);
            Time=fi.LastWriteTimeUtc.Ticks;
          }
          catch (Exception) {}
        }
      }
    }
    private static Common.TransString mchange="Type changed";
  } // AviSnap
} // namespace ElnoLia
