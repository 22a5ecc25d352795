using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace PritaRo.TitleProperties
{
	// The property indexes and region kinds that TitlePropertySpecInt32 / TitlePropertySpecString test.
	// A title element lists its name first and its z-order second (PropertyIndex); no element of this engine has the
	// colour-key lists of a box, so those indexes match no property.

	public abstract class TitleControl : TitleRegionBase
	{
		public const int NameSpecIndex = 0;
		public const int ZOrderSpecIndex = 1;

		protected TitleControl(bool designMode, TitleObjectBase parent, XmlTextReader reader)
			: base(designMode, parent, reader)
		{
		}
	}

	public abstract class TitleBox : TitleRegionBase
	{
		public const int BoxRegionColorKeysSpecIndex = -2;
		public const int BoxTextColorKeysSpecIndex = -3;

		protected TitleBox(bool designMode, TitleObjectBase parent, XmlTextReader reader)
			: base(designMode, parent, reader)
		{
		}

		public Size AreaSize { get; set; }
	}

	public static class TitleForm
	{
		public static TitleRegionBase _rootRegion;
	}

	public interface ISLExtProperties
	{
		object this[int index] { get; }
	}

	public struct SLSize
	{
		public int cx;
		public int cy;
	}

	public struct ColorKey
	{
		public int X, Y, Width, Height;
	}

	public static class ColorKeysConverter
	{
		public static List<ColorKey> ConvertFromString(string text)
		{
			throw new NotSupportedException();
		}
	}
}

namespace PritaRo
{
	/// <summary>The indexes of the properties every title element lists first: name, z-order, position (one rectangle).</summary>
	public enum PropertyIndex
	{
		Name = TitleProperties.TitleControl.NameSpecIndex,
		ZOrder = TitleProperties.TitleControl.ZOrderSpecIndex,
		PositionX = 2,
		PositionY = 2
	}

	public enum EntryType
	{
		Error,
		Warning,
		Information
	}
}
