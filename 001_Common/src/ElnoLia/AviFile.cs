/*
 * Opens an existing AVI file and reads or rewrites the compression code of its first video stream.
 * Four-character codes are packed into little-endian integers by Fcc and unpacked by the reverse
 * overload; LFcc and FccList support case-insensitive and comma-separated lists of codes. The
 * instance methods walk the RIFF header chunks with Read4 and Skip, and the static wrappers open
 * and close the file, log errors and report failure through their return value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ElnoLia {
  public class AviFile: FileStream {
    private byte[] b4=(byte[])Array.CreateInstance(typeof(byte), 4);

    /// <summary>
    /// Read access shares the file for reading and writing; write access opens it exclusively.
    /// </summary>
    public AviFile(string name, bool write):
      base(name, FileMode.Open, write?(FileAccess.Read|FileAccess.Write):FileAccess.Read,
      write?FileShare.None:(FileShare.Read|FileShare.Write)) {
    }

    public void Skip(int value) { Seek(value, SeekOrigin.Current); }
    public int Read4() { Read(b4, 0, 4); return BitConverter.ToInt32(b4, 0); }
    public void Write4(int value) { Write(BitConverter.GetBytes(value), 0, 4); }

    /// <summary>
    /// The first character goes into the lowest byte, and missing characters become spaces after
    /// trimming, so "AVI" and "AVI " give the same code. Only the low 8 bits of each character are
    /// kept.
    /// </summary>
    public static int Fcc(string value) {
      value=value.Trim();
      int r=0;
      int m=0x01;
      for (int i=0; i<4; i++) {
        char c=i<value.Length ? value[i] : ' ';
        r+=(((int)(short)c)&0xFF)*m;
        m<<=8;
      }
      return r;
    }

    public static string Fcc(int value) {
      StringBuilder sb=new StringBuilder();
      for (int i=0; i<4; i++) {
        sb.Append((char)(short)(value&0xFF));
        value>>=8;
      }
      return sb.ToString();
    }

    /// <summary>
    /// Lower-casing the code lets callers compare codes regardless of case.
    /// </summary>
    public static int LFcc(int value) {
      return Fcc(Fcc(value).ToLowerInvariant());
    }

    public static int[] FccList(string value) {
      string[] vs=value.Split(',');
      List<int> r=new List<int>();
      foreach (string s in vs)
        r.Add(Fcc(s));
      return r.ToArray();
    }

    public static string FccList(int[] value) {
      StringBuilder sb=new StringBuilder();
      foreach (int t in value) {
        if (sb.Length>0)
          sb.Append(',');
        sb.Append(Fcc(t));
      }
      return sb.ToString();   
    }

    public int ReadType() {
      Seek(0, SeekOrigin.Begin);
//            "RIFF.____.AVI.LIST.____.hdrl.avih.____(____)."                           "LIST.____.strl.strh.____.vids.____.strf.____.____."
      if (Read4()==Fcc("RIFF")) {
        Skip(4);
        if (Read4()==Fcc("AVI ") && Read4()==Fcc("LIST")) {
          // end is the position just past the hdrl list, so the loop scans only header chunks.
          long end=Read4();
          end+=Position;
          if (Read4()==Fcc("hdrl") && Read4()==Fcc("avih")) {
            Skip(Read4());
            while (Position<end) {
              if (Read4()!=Fcc("LIST")) {
                Skip(Read4());
                continue;
              }
              // pos is the end of this LIST, where the scan resumes when it is not a video stream
              // list.
              long pos=Read4();
              pos+=Position;
              if (Read4()==Fcc("strl") && Read4()==Fcc("strh")) {
                int skip=Read4();
                if (Read4()==Fcc("vids")) {
                  // The stream type was already read, so skip-4 bytes remain in the strh chunk.
                  Skip(skip-4);
                  if (Read4()!=Fcc("strf"))
                    break;
                  // Skips the strf size and the first 16 bytes of the bitmap header, landing on
                  // its compression field.
                  Skip(20);
                  return Read4();
                }
              }
              Seek(pos, SeekOrigin.Begin);
            } // while
          } // if avih
        } // if AVI
      } // if RIFF
      // Reached when an expected tag is missing or no video stream is found.
      throw new Exception("Format error "+Name);
    }

    public void WriteType(int type) {
      Seek(0, SeekOrigin.Begin);
      //            "RIFF.____.AVI.LIST.____.hdrl.avih.____(____)."                           "LIST.____.strl.strh.____.vids.____.strf.____.____."
      if (Read4()==Fcc("RIFF")) {
        Skip(4);
        if (Read4()==Fcc("AVI ") && Read4()==Fcc("LIST")) {
          long end=Read4();
          end+=Position;
          if (Read4()==Fcc("hdrl") && Read4()==Fcc("avih")) {
            Skip(Read4());
            while (Position<end) {
              if (Read4()!=Fcc("LIST")) {
                Skip(Read4());
                continue;
              }
              long pos=Read4();
              pos+=Position;
              if (Read4()==Fcc("strl") && Read4()==Fcc("strh")) {
                int skip=Read4();
                if (Read4()==Fcc("vids")) {
                  // Overwrites the handler code right after the stream type, so skip-8 bytes of
                  // strh remain; the strf compression field is then overwritten too.
                  Write4(type);
                  Skip(skip-8);
                  if (Read4()!=Fcc("strf"))
                    break;
                  Skip(20);
                  Write4(type);
                  return;
                }
              }
              Seek(pos, SeekOrigin.Begin);
            } // while
          } // if avih
        } // if AVI
      } // if RIFF
      throw new Exception("Format error "+Name);
    }

    /// <summary>
    /// Returns 0 when the file cannot be opened or parsed, logging the message instead of throwing.
    /// </summary>
    public static int ReadType(string name) {
      int result=0;
      try {
        AviFile av=new AviFile(name, false);
        try {
          result=av.ReadType();
        }
        catch (Exception e) {
          Common.DefaultLog.Write(e.Message);
        }
        av.Close();
      }
      catch (Exception e1) {
        Common.DefaultLog.Write(e1.Message);
      }
      return result;
    }

    /// <summary>
    /// True only when the file opened and both codes were written.
    /// </summary>
    public static bool WriteType(string name, int type) {
      bool result=false;
      try {
        AviFile av=new AviFile(name, true);
        try {
          av.WriteType(type);
          result=true;
        }
        catch (Exception e) {
          Common.DefaultLog.Write(e.Message);
        }
        av.Close();
      }
      catch (Exception e1) {
        Common.DefaultLog.Write(e1.Message);
      }
      return result;
    }
  } // class AviFile
} // namespace ElnoLia
