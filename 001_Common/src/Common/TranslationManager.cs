/*
 * Finds the dictionary files of a program and switches Translation between them. For the file
 * "Program.xml" beside the program a language "ru" is read from "Program.ru.xml" beside it, or, with
 * subfolders, from "ru\Program.xml". Translations[0] is the program's own (English) texts, named "";
 * the translation "*" picks the language of the user's interface when a dictionary for it is there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Common {
  public class TranslationManager {
    string Folder, FileName;
    bool Subfolders;

    public LanguageEntry DefaultLanguageEntry;
    public List<LanguageEntry> Translations;
    public string CurrentTranslation = "";

    public TranslationManager(string file, bool subfolders, string translation) {
      file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
      Folder = Path.GetDirectoryName(file);
      FileName = Path.GetFileName(file);
      Subfolders = subfolders;
      DefaultLanguageEntry = new LanguageEntry("");
      BuildTranslations();
      if (translation == "*") {
        CultureInfo ui = CultureInfo.CurrentUICulture;
        translation = "";
        foreach (LanguageEntry le in Translations)
          if (le.Name.Length > 0 && (le.Name == ui.Name || le.Name == ui.TwoLetterISOLanguageName))
            translation = le.Name;
      }
      SetTranslation(translation);
    }

    string DictionaryFile(string name) {
      if (Subfolders)
        return Path.Combine(Path.Combine(Folder, name), FileName);
      return Path.Combine(Folder, Path.GetFileNameWithoutExtension(FileName) + "." + name + Path.GetExtension(FileName));
    }

    public void BuildTranslations() {
      Translations = new List<LanguageEntry>();
      Translations.Add(DefaultLanguageEntry);
      if (Subfolders) {
        foreach (string dir in Directory.GetDirectories(Folder))
          if (File.Exists(Path.Combine(dir, FileName)))
            Translations.Add(new LanguageEntry(Path.GetFileName(dir)));
      }
      else {
        string first = Path.GetFileNameWithoutExtension(FileName) + ".", last = Path.GetExtension(FileName);
        foreach (string file in Directory.GetFiles(Folder, first + "*" + last)) {
          string name = Path.GetFileName(file);
          if (name.Length > first.Length + last.Length && name.EndsWith(last, StringComparison.OrdinalIgnoreCase))
            Translations.Add(new LanguageEntry(name.Substring(first.Length, name.Length - first.Length - last.Length)));
        }
      }
      foreach (LanguageEntry le in Translations)
        le.Current = le.Name == CurrentTranslation;
    }

    /// <summary>
    /// "" or a null name brings back the program's own texts; a dictionary that can't be read does too.
    /// </summary>
    public void SetTranslation(string name) {
      Exception error = null;
      if (name.IsEmpty() || !Translation.ReadFromXml(DictionaryFile(name), out error)) {
        name = "";
        Translation.Reset();
      }
      CurrentTranslation = name;
      foreach (LanguageEntry le in Translations)
        le.Current = le.Name == CurrentTranslation;
    }
  }
}
