/*
 * Wraps a COM component that shows the About dialog. The constructor tries to create the component
 * from a fixed CLSID, and the text properties are pushed into it only when Show runs, just before
 * Show calls its dispatch interface with the owner window, module handle, icon id, mode and UI
 * language. A failed creation is swallowed, so the wrapper still exists without a component: Show
 * then returns false and SetAddInfo does nothing. Dispose, or failing that the finalizer, releases
 * the COM reference once.
 */
using Microsoft.Win32;
using System;

using System.Runtime.InteropServices;

namespace BeltaDex
{
	// --------------------------------------------------------------------------------

	// Представляет вызов диалога About.
	// Example:
	//
	//  AboutDlg.Dialog dlg = new AboutDlg.Dialog();
	//	dlg.AboutDlgTitle = "About Dialog";
	//	dlg.ProgramName = "";
	//	dlg.VersionNum = "Version 3.2(build 2401";
	//	dlg.ProgramDescr = "";
	//	dlg.CopyrightStr = "";
	//	dlg.CopyrightCompany = "";
	//	dlg.Show(this.Handle, false);
	//
	public class Dialog : IDisposable
	{
		// Интерфейс полученный из компонента ShowAboutDlg.
		// Если он равен null --- компонент не установлен.
		// При задании свойств ниже, это влияет на возможность 
		// вывода диалогов.
		private object _aboutObj = null;
		#region Конструкторы

		// Представляет вызов диалога About.
		public Dialog()
		{
			// Any exception from the type lookup or the creation is swallowed and _aboutObj stays
			// null, which is how every other member tells that the component is missing.
			try
			{
				_aboutObj = ComRegistry.ClassRegistry.CreateInstance(CLSID);
			}
			catch
			{ }
		}

		#endregion

		#region Достпные для установки свойства, объявление и описание.
		// Заголовок диалога.
		public string AboutDlgTitle { get; set; }

		// "Программа для работы с Интернетом"
		public string ProgramName { get; set; }

		// #VersionNum;
		//"Версия #VersionNum"
		public string VersionNum { get; set; }

		// "Компания предоставляет регулярное бесплатное обновление\n"
		public string ProgramDescr { get; set; }

		// "Защищено законами об авторском праве и международными соглашениями. \nНеправомерное воспроизведение или распространение данной "
		public string CopyrightStr { get; set; }

		// "программы или любой ее части влечет наложение административной \nи уголовной ответственности в соответствии с законодательством."
		public string CopyrightCompany { get; set; }
		#endregion

		// Показывает диалог About.
		// owner's handle. Задает владельца формы.
		public bool Show(IntPtr owner, bool showUserLicense)
		{
			IntPtr hInstance = IntPtr.Zero; // Для компонентов, указываем 0
			try
			{
				// For a COM object the `as` casts query for each interface, so an interface the
				// component lacks yields null instead of an exception.
				IShowAboutDlgDispatch dispSvr = _aboutObj as IShowAboutDlgDispatch;
				if (dispSvr == null)
				{
					return false; // Компонент не установлен.
				}

				// Настроим компонент.
				IBeltaDexSetString setStr = _aboutObj as IBeltaDexSetString;
				// The string interface is optional, and null or empty properties are skipped, so
				// in either case the component keeps its own text for that slot.
				if (setStr != null)
				{
					if (!string.IsNullOrEmpty(AboutDlgTitle)) setStr.SetString((int)SetStrings.SetStr_AboutDlgTitle, AboutDlgTitle);
					if (!string.IsNullOrEmpty(ProgramName)) setStr.SetString((int)SetStrings.SetStr_ProgramName, ProgramName);
					if (!string.IsNullOrEmpty(VersionNum)) setStr.SetString((int)SetStrings.SetStr_VersionNum, VersionNum);
					if (!string.IsNullOrEmpty(ProgramDescr)) setStr.SetString((int)SetStrings.SetStr_ProgramDescr, ProgramDescr);
					if (!string.IsNullOrEmpty(CopyrightStr)) setStr.SetString((int)SetStrings.SetStr_CopyrightStr, CopyrightStr);
					if (!string.IsNullOrEmpty(CopyrightCompany)) setStr.SetString((int)SetStrings.SetStr_CopyrightCompany, CopyrightCompany);
				}

				Type t = this.GetType();
				hInstance = Marshal.GetHINSTANCE(t.Module); // Handle нашего экземпляра.
				// The mode argument is 3 when the user licence should be offered and 2 otherwise,
				// and the LCID of the current UI culture is passed so the dialog can match the
				// application's language.
				dispSvr.ShowAboutDlg2(GetTopLevelWindow(owner).ToInt64(), hInstance.ToInt64(), (int)IconRes.ViewIcon_AppIcon, showUserLicense ? 3 : 2, System.Threading.Thread.CurrentThread.CurrentUICulture.LCID);
			}
			catch
			{
				// A missing component and a component that throws both end in false, so a caller
				// cannot tell the two apart.
				return false; // Ошибка компонента.
			}
			return true;
		}
		// Вызывает SetAddInfo компонента, если он установлен.
		// Подробности см. в IShowAboutDlgDispatch.SetAddInfo
		// Если компонент не установлен, то ничего не происходит.
		public void SetAddInfo(string bstrAddInfo, string bstrButton, string bstrCaption)
		{
			// Unlike Show, this call has no try/catch, so an exception from the component reaches
			// the caller.
			IBeltaDexAddInfo aboutDlgAddInfo = _aboutObj as IBeltaDexAddInfo;
			if (aboutDlgAddInfo != null)
			{
				aboutDlgAddInfo.SetAddInfo(bstrAddInfo, bstrButton, bstrCaption);
			}
		}
		/// <summary>
		/// Получает дескриптор окна формы верхнего уровня, если дескриптор
		/// задан, то возвращает данное значение.
		/// </summary>
		/// <param name="wnd">Дескриптор окна, полученный методом Handle.</param>
		/// <returns></returns>
		private IntPtr GetTopLevelWindow(IntPtr wnd)
		{
			// The handle comes back exactly as given, without walking up to a parent window, so
			// Show passes on the owner the caller supplied.
			IntPtr parent = wnd;
			return parent;
		}
		// CLSID класса.
		private static readonly Guid CLSID = new Guid("92B01CAD-E832-4516-AE94-EB0BD965EDB6");


		#region IDisposable Support
		private bool disposed = false; // To detect redundant calls

		public void Dispose()
		{
			Dispose(true);
			// After an explicit Dispose the finalizer is suppressed, so the release path does not
			// run a second time.
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The flag keeps ReleaseComObject to at most one call even when Dispose is called
			// repeatedly.
			if (!disposed)
			{
				if (_aboutObj != null)
				{
					Marshal.ReleaseComObject(_aboutObj);
					// Clearing the field makes any later Show return false and any later
					// SetAddInfo do nothing, the same as when the component is missing.
					_aboutObj = null;
				}
				disposed = true;
			}
		}
		~Dialog()
		{
			Dispose(false);
		}

		#endregion
	}
}
