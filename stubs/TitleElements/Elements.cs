// Stand-in for the title renderer's text and picture elements (COM servers, not in the repo), created by
// their CLSID. Their properties cover every kind PritaRo's specs handle but Int64; the task of each is a file.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using LogotypeLib;

namespace TitleElements
{
  /// <summary>A line of text; its task (FileName) is a text file whose content becomes the text.</summary>
  [Guid("7B1C4A8E-2F36-4D59-9E0A-C3B5D1F28A64")]
  public class TextElement : TitleElement
  {
    public const int TextIndex = 3, FileNameIndex = 4, FontSizeIndex = 5, ColorIndex = 6, AlignIndex = 7, DurationIndex = 8, OffsetIndex = 9, ShadowIndex = 10;
    const string Filter = "Text files (*.txt)|*.txt";

    public TextElement()
      : base("Text", "Text element", DurationIndex,
        Info("Text", SLTMKnownTypes.SLTM_Type_String, "The text shown", "Text", null, Edit | SLTMPropertyFlags.SLTM_PropFlags_Task),
        Info("FileName", SLTMKnownTypes.SLTM_Type_FileName, "Text file", "", Filter, Edit | SLTMPropertyFlags.SLTM_PropFlags_Task),
        Info("FontSize", SLTMKnownTypes.SLTM_Type_Double, "Font size in points", 24.0, new[] { 1.0, 500.0 }, Edit),
        Info("Color", SLTMKnownTypes.SLTM_Type_Color, "Text colour", unchecked((int)0xFFFFFFFF), null, Edit),
        Info("Align", SLTMKnownTypes.SLTM_Type_Enum, "Alignment", 0, new[] { "Left", "Center", "Right" }, Edit),
        Info("Duration", SLTMKnownTypes.SLTM_Type_Double, "Seconds shown", 5.0, new[] { 0.0, 3600.0 }, Edit | SLTMPropertyFlags.SLTM_PropFlags_Task),
        Info("Offset", SLTMKnownTypes.SLTM_Type_Point, "Text offset in the box", new[] { 0, 0 }, null, Edit),
        Info("Shadow", SLTMKnownTypes.SLTM_Type_Size, "Shadow offset", new[] { 2, 2 }, null, Edit))
    {
    }

    protected override void ApplyTask(string task)
    {
      this[FileNameIndex] = task;
    }

    /// <summary>A text file set as FileName gives the text.</summary>
    protected override void OnPropertyChanged(int index)
    {
      string file = (string)this[FileNameIndex];
      if (index == FileNameIndex && File.Exists(file))
        this[TextIndex] = File.ReadAllText(file).Trim();
    }

    public override string GetFileMask()
    {
      return Filter;
    }

    /// <summary>The text in its font size, colour and alignment, moved by Offset, over its shadow (black, half opaque).</summary>
    protected override void Draw(Graphics g, Rectangle rc)
    {
      int[] offset = (int[])this[OffsetIndex], shadow = (int[])this[ShadowIndex];
      using (Font font = new Font(FontFamily.GenericSansSerif, (float)(double)this[FontSizeIndex], GraphicsUnit.Point))
      using (StringFormat format = new StringFormat { Alignment = (StringAlignment)(int)this[AlignIndex] })
      using (Brush shadowBrush = new SolidBrush(Color.FromArgb(128, Color.Black)))
      using (Brush brush = new SolidBrush(Color.FromArgb((int)this[ColorIndex])))
      {
        string text = (string)this[TextIndex];
        rc.Offset(offset[0], offset[1]);
        if (shadow[0] != 0 || shadow[1] != 0)
          g.DrawString(text, font, shadowBrush, new Rectangle(rc.X + shadow[0], rc.Y + shadow[1], rc.Width, rc.Height), format);
        g.DrawString(text, font, brush, rc, format);
      }
    }
  }

  /// <summary>A picture from a file; its task (FileName) is the picture file.</summary>
  [Guid("C4E2A9B7-5D13-4F8A-B6C0-1E7D3A92F585")]
  public class PictureElement : TitleElement
  {
    public const int FileNameIndex = 3, OpacityIndex = 4, DurationIndex = 5;
    const string Filter = "Pictures (*.png;*.jpg;*.bmp)|*.png;*.jpg;*.bmp";

    public PictureElement()
      : base("Picture", "Picture element", DurationIndex,
        Info("FileName", SLTMKnownTypes.SLTM_Type_FileName, "Picture file", "", Filter, Edit | SLTMPropertyFlags.SLTM_PropFlags_Task),
        Info("Opacity", SLTMKnownTypes.SLTM_Type_Int32, "Opacity 0..255", 255, new[] { 0, 255 }, Edit),
        Info("Duration", SLTMKnownTypes.SLTM_Type_Double, "Seconds shown", 5.0, new[] { 0.0, 3600.0 }, Edit | SLTMPropertyFlags.SLTM_PropFlags_Task))
    {
    }

    protected override void ApplyTask(string task)
    {
      this[FileNameIndex] = task;
    }

    public override string GetFileMask()
    {
      return Filter;
    }

    /// <summary>The picture file stretched over the rectangle at its Opacity; nothing without a file.</summary>
    protected override void Draw(Graphics g, Rectangle rc)
    {
      string file = (string)this[FileNameIndex];
      if (!File.Exists(file)) return;
      using (Image picture = Image.FromFile(file))
      using (ImageAttributes attributes = new ImageAttributes())
      {
        attributes.SetColorMatrix(new ColorMatrix { Matrix33 = (int)this[OpacityIndex] / 255f });
        g.DrawImage(picture, rc, 0, 0, picture.Width, picture.Height, GraphicsUnit.Pixel, attributes);
      }
    }
  }
}
