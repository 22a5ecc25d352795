/*
 * Builds small RIFF AVI files in memory and checks how AviFile reads, lists and rewrites a video
 * stream's compression FourCC. It also checks how DirSnap records the .avi files of a folder tree,
 * how Check rescans it, and how a FoldersSettings list saves those snapshots to a binary file and
 * reads them back by position.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ElnoLia;
using Xunit;

namespace Common.Tests
{
  public class AviScanTests
  {
    /// <summary>
    /// Gives the four ASCII bytes of a FourCC such as "strl".
    /// </summary>
    static byte[] Id(string id) { return Encoding.ASCII.GetBytes(id); }
    /// <summary>
    /// Lays out one RIFF chunk: id, an int32 length of the joined body parts, then the body. It
    /// adds no pad byte, so every body built here has an even length (4, 18, 40 or 56 bytes).
    /// BitConverter uses machine byte order, which is little-endian on x86 and x64, as RIFF needs.
    /// </summary>
    static byte[] Chunk(string id, params byte[][] data)
    {
      byte[] body = data.SelectMany(d => d).ToArray();
      return Id(id).Concat(BitConverter.GetBytes(body.Length)).Concat(body).ToArray();
    }
    /// <summary>
    /// A zero-filled buffer with a FourCC copied in at the given offset; for example, At(40, 16,
    /// "DVSD") puts the biCompression field of a 40-byte BITMAPINFOHEADER.
    /// </summary>
    static byte[] At(int size, int offset, string fcc) { var b = new byte[size]; Id(fcc).CopyTo(b, offset); return b; }

    // RIFF AVI with an audio stream before the video one: strh.fccHandler at 4, strf.biCompression at 16.
    static byte[] Avi(string video)
    {
      // The audio strl comes first, so the reader has to skip a non-video stream to reach "vids".
      // Its 18 zero bytes are the size of a WAVEFORMATEX.
      byte[] audio = Chunk("LIST", Id("strl"), Chunk("strh", At(56, 0, "auds")), Chunk("strf", new byte[18]));
      // fccType is at offset 0 and fccHandler at offset 4 of the 56-byte strh.
      byte[] strh = At(56, 0, "vids"); Id(video).CopyTo(strh, 4);
      byte[] vids = Chunk("LIST", Id("strl"), Chunk("strh", strh), Chunk("strf", At(40, 16, video)));
      byte[] hdrl = Chunk("LIST", Id("hdrl"), Chunk("avih", new byte[56]), audio, vids);
      // An empty movi list is enough, because only the headers are read or rewritten.
      return Chunk("RIFF", Id("AVI "), hdrl, Chunk("LIST", Id("movi")));
    }

    /// <summary>
    /// The "sub" folder lets the recursive scan find a file one level down.
    /// </summary>
    static string NewDir()
    {
      string dir = Path.Combine(Path.GetTempPath(), "CommonTests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Path.Combine(dir, "sub"));
      return dir;
    }

    [Fact]
    public void WriteTypeSetsStrhHandlerAndStrfCompression()
    {
      string dir = NewDir(), file = Path.Combine(dir, "a.avi");
      File.WriteAllBytes(file, Avi("DVSD"));
      // ReadType keeps the case as stored ("DVSD"), while LFcc gives the lower-case form.
      Assert.Equal("DVSD", AviFile.Fcc(AviFile.ReadType(file)));
      Assert.Equal(AviFile.Fcc("dvsd"), AviFile.LFcc(AviFile.ReadType(file)));
      // The comma list parses with the space after the comma ignored, and each name comes out
      // lower-cased.
      Assert.Equal(new[] { AviFile.Fcc("dvsd"), AviFile.Fcc("dv25") }, AviFile.FccList("dvsd, dv25"));

      Assert.True(AviFile.WriteType(file, AviFile.Fcc("sldv")));
      // The whole file must match an AVI built with "sldv", so both the strh and strf fields
      // change and no other byte does.
      Assert.Equal(Avi("sldv"), File.ReadAllBytes(file));
      Directory.Delete(dir, true);
    }

    [Fact]
    public void SnapshotRereadsOnlyChangedFilesAndSurvivesSaving()
    {
      string dir = NewDir();
      File.WriteAllBytes(Path.Combine(dir, "a.avi"), Avi("DVSD"));
      File.WriteAllBytes(Path.Combine(dir, "sub", "b.avi"), Avi("dv25"));
      File.WriteAllText(Path.Combine(dir, "c.txt"), "not a video");

      // c.txt is not listed, only a.avi, and the true argument makes DirSnap descend into "sub".
      var snap = new DirSnap(new DirectoryInfo(dir), true);
      Assert.Equal("a.avi", snap.Files.Single().Name);
      Assert.Equal(AviFile.Fcc("dv25"), snap.Dirs.Single().Files.Single().LType);

      bool changed = false;
      // Nothing has changed on disk since the scan, so changed stays false.
      snap.Check(new DirectoryInfo(dir), true, ref changed);
      Assert.False(changed);

      // The new content has a different FourCC and is 8 bytes longer, so the file differs in both
      // size and content.
      File.WriteAllBytes(Path.Combine(dir, "sub", "b.avi"), Avi("mjpg").Concat(new byte[8]).ToArray());
      snap.Check(new DirectoryInfo(dir), true, ref changed);
      Assert.True(changed);
      // VType keeps the case as written; LType is compared with the lower-case form.
      Assert.Equal("mjpg", AviFile.Fcc(snap.Dirs.Single().Files.Single().VType));

      // A folder as loaded from Settings.xml and never scanned, then a scanned one; read back in list order.
      var folders = new FoldersSettings(null, "Folders");
      // Set up like a folder loaded from XML; its TopDir was never assigned.
      var fresh = new FolderSettings();
      fresh.SetParent(folders, FolderSettings.FName);
      fresh.Path.Val = dir;
      var scanned = new FolderSettings(dir, true);
      scanned.SetParent(folders, FolderSettings.FName);
      scanned.TopDir = snap;
      string bin = Path.Combine(dir, "SnapFolders.bin");
      // Writes both folders' snapshots in list order.
      folders.SaveSnap(bin);
      var loaded = new FoldersSettings(null, "Folders");
      new FolderSettings(dir, true).SetParent(loaded, FolderSettings.FName);
      new FolderSettings(dir, true).SetParent(loaded, FolderSettings.FName);
      // Snapshots are matched to folders by position, not by path, because both entries have the
      // same path.
      loaded.LoadSnap(bin);
      // A folder that was never scanned comes back with an empty snapshot, not null.
      Assert.Empty(loaded[0].TopDir.Files);
      DirSnap top = loaded[1].TopDir;
      Assert.Equal("a.avi", top.Files.Single().Name);
      Assert.Equal(AviFile.Fcc("mjpg"), top.Dirs.Single().Files.Single().LType);
      changed = false;
      // SnapFolders.bin now sits in the scanned folder, yet no change is reported, so a new
      // non-.avi file does not count, and the loaded snapshot matches the disk.
      top.Check(new DirectoryInfo(dir), true, ref changed);
      Assert.False(changed);
      Directory.Delete(dir, true);
    }
  }
}
