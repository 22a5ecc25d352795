/*
 * Checks that TranslationManager picks a dictionary, either from the UI culture or by name, and
 * that program texts such as FolderSettings.ShowRecursive follow the current translation. It
 * covers both a dictionary beside the program file and dictionaries in per-language subfolders,
 * including one that can't be read.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using ElnoLia;
using Xunit;

namespace Common.Tests
{
  public class TranslationTests
  {
    [Fact]
    public void LanguageFromTheMenuReadsItsDictionaryAndChangesTheTexts()
    {
      // ElnoLia.ru.xml ships beside ElnoLia.exe, and so beside this test.
      string file = Path.Combine(Path.GetDirectoryName(typeof(TranslationTests).Assembly.Location), "ElnoLia.xml");
      // The folder is created before the manager, and its text still follows later translation
      // changes.
      var folder = new FolderSettings("/videos", true);
      CultureInfo ui = Thread.CurrentThread.CurrentUICulture;
      // The "*" argument takes the language from the UI culture, which is restored at once so
      // other tests are unaffected.
      Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-RU");
      var manager = new TranslationManager(file, false, "*");
      Thread.CurrentThread.CurrentUICulture = ui;

      Assert.Equal("ru", manager.CurrentTranslation);
      // The default language, with an empty name, is listed first, then each dictionary found.
      Assert.Equal(new[] { "", "ru" }, manager.Translations.ConvertAll(le => le.Name));
      Assert.True(manager.Translations[1].Current);
      Assert.False(manager.DefaultLanguageEntry.Current);
      Assert.Equal("Да", folder.ShowRecursive);

      manager.SetTranslation("");
      Assert.Equal("Yes", folder.ShowRecursive);
      Assert.True(manager.DefaultLanguageEntry.Current);

      // With subfolders: ru\Program.xml; a dictionary that can't be read leaves the program's texts.
      string dir = Path.Combine(Path.GetTempPath(), "CommonTests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Path.Combine(dir, "de"));
      Directory.CreateDirectory(Path.Combine(dir, "xx"));
      File.WriteAllText(Path.Combine(dir, "de", "Program.xml"), "<Dictionary><Entry Default='Yes' Translation='Ja'/></Dictionary>");
      File.WriteAllText(Path.Combine(dir, "xx", "Program.xml"), "not xml");
      var sub = new TranslationManager(Path.Combine(dir, "Program.xml"), true, "de");
      Assert.Equal("Ja", folder.ShowRecursive);
      // There are three entries, default, de and xx: the unreadable xx is still listed.
      Assert.Equal(3, sub.Translations.Count);
      sub.SetTranslation("xx");
      // Choosing xx falls back to the default language and its English texts.
      Assert.Equal("", sub.CurrentTranslation);
      Assert.Equal("Yes", folder.ShowRecursive);
      Directory.Delete(dir, true);
    }
  }
}
