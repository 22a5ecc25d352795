/*
 * One language of TranslationManager: Name is the culture name that its dictionary file is found by
 * ("" for the program's own texts), Native and English name the language for a menu.
 */
using System.Globalization;

namespace Common {
  public class LanguageEntry {
    public bool Current;
    public string Native;
    public string English;
    public string Name;

    public LanguageEntry(string name) {
      Name = name;
      Native = English = name;
      try {
        CultureInfo culture = new CultureInfo(name.Length == 0 ? "en" : name);
        Native = culture.NativeName;
        English = culture.EnglishName;
      }
      catch (CultureNotFoundException) { }
    }
  }
}
