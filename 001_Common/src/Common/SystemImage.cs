/*
 * Supplies the Windows stock icons as WPF BitmapSources. Each icon is converted the first time it
 * is requested and the result is reused after that. Every named property goes through GetIcon with
 * its own cache field, and Icon maps a SystemIcon value to the matching property.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using FormsIcon = System.Drawing.Icon;
using WFIcons = System.Drawing.SystemIcons;

namespace Common
{
public static class SystemImage {

	private static BitmapSource _Application, _Asterisk, _Error, _Exclamation, _Hand, _Information, _Question, _Shield, _Warning, _WinLogo;

	public static BitmapSource Application { get { return GetIcon(ref _Application, WFIcons.Application); } }
	public static BitmapSource Asterisk { get { return GetIcon(ref _Asterisk, WFIcons.Asterisk); } }
	public static BitmapSource Error { get { return GetIcon(ref _Error, WFIcons.Error); } }
	public static BitmapSource Exclamation { get { return GetIcon(ref _Exclamation, WFIcons.Exclamation); } }
	public static BitmapSource Hand { get { return GetIcon(ref _Hand, WFIcons.Hand); } }
	public static BitmapSource Information { get { return GetIcon(ref _Information, WFIcons.Information); } }
	public static BitmapSource Question { get { return GetIcon(ref _Question, WFIcons.Question); } }
	public static BitmapSource Shield { get { return GetIcon(ref _Shield, WFIcons.Shield); } }
	public static BitmapSource Warning { get { return GetIcon(ref _Warning, WFIcons.Warning); } }
	public static BitmapSource WinLogo { get { return GetIcon(ref _WinLogo, WFIcons.WinLogo); } }

	/// <summary>
	/// Any value not listed in the switch returns null.
	/// </summary>
	public static BitmapSource Icon (SystemIcon id) {
		switch(id) {
			case SystemIcon.Application: return Application;
			case SystemIcon.Asterisk: return Asterisk;
			case SystemIcon.Error: return Error;
			case SystemIcon.Exclamation: return Exclamation;
			case SystemIcon.Hand: return Hand;
			case SystemIcon.Information: return Information;
			case SystemIcon.Question: return Question;
			case SystemIcon.Shield: return Shield;
			case SystemIcon.Warning: return Warning;
			case SystemIcon.WinLogo: return WinLogo;
		}
		return null;
	}

	/// <summary>
	/// Converts only while the cache field is null and stores the result through the ref, so later
	/// calls return the same object.
	/// </summary>
	private static BitmapSource GetIcon (ref BitmapSource save, FormsIcon icon) { if(save==null) save = GetBitmapSourceFromIcon(icon); return save; }

	public static BitmapSource GetBitmapSourceFromIcon (FormsIcon icon) {
		// Int32Rect.Empty takes the whole icon, and the default size options keep the icon at its
		// own size.
		return Imaging.CreateBitmapSourceFromHIcon(icon.Handle,Int32Rect.Empty,BitmapSizeOptions.FromEmptyOptions());
	}

}
}
