/*
 * Keeps one shared dictionary of interface strings keyed by their default text. Each Entry holds
 * the current translation and every registered TransString using that text, so one change reaches
 * all of them through UpdateTranslation. Translations are loaded from or saved to XML files, or
 * copied to the clipboard, and Reset and ReadFromXml raise Changed afterwards so listeners can
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;

namespace Common {
  public static class Translation {
    public delegate void ChangedDelegate();
    /// <summary>
    /// Handlers are added and removed with a compare-and-swap loop: the combined delegate is stored
    /// only if _changed still holds the value it was built from, otherwise the loop retries with
    /// the newer value.
    /// </summary>
    public static event ChangedDelegate Changed {
    add {
      ChangedDelegate observed=_changed;
      ChangedDelegate expected;
      do {
        expected=observed;
        ChangedDelegate updated=(ChangedDelegate)Delegate.Combine(expected, value);
        observed=System.Threading.Interlocked.CompareExchange<ChangedDelegate>(ref _changed, updated, expected);
      } while (observed!=expected);
    }
    remove {
      ChangedDelegate observed=_changed;
      ChangedDelegate expected;
      do {
        expected=observed;
        ChangedDelegate updated=(ChangedDelegate)Delegate.Remove(expected, value);
        observed=System.Threading.Interlocked.CompareExchange<ChangedDelegate>(ref _changed, updated, expected);
      } while (observed!=expected);
    }
    }

    /// <summary>
    /// Starts with the no-op Nothing so Reset and ReadFromXml can call it directly without a null
    /// check.
    /// </summary>
    private static ChangedDelegate _changed=new ChangedDelegate(Nothing);

    public static Dictionary<string, Entry> Index=new Dictionary<string, Entry>();

    private static XName nroot="Dictionary";
    private static XName nentry="Entry";
    private static XName ndef="Default";
    private static XName ntra="Translation";
    private static XName nuse="Use";

    public class Entry {
      public string Key;
      public string Translation;
      public List<TransString> Strings;
      public Entry(string key) {
        Key=key;
        Translation=key;
        Strings=new List<TransString>();
      }
      /// <summary>
      /// With init the string at once takes the entry's current translation; without it the string
      /// keeps its value until the next UpdateTranslation.
      /// </summary>
      public void Add(TransString ts, bool init) {
        Strings.Add(ts);
        if (init)
          ts.Translation=Translation;
      }
      public void Remove(TransString ts) { Strings.Remove(ts); }
      public void UpdateTranslation() {
        foreach (TransString ts in Strings)
          ts.Translation=Translation;
      }
    }

    public static void Nothing() {}

    /// <summary>
    /// Strings with a null or empty default are not registered; strings sharing the same default
    /// text share one Entry.
    /// </summary>
    public static void Add(TransString ts, bool init) {
      if (ts.Default==null || ts.Default.Length==0)
        return;
      if (ts.Default=="Yes") // Yes to all and yes to one
        ts.Translation=ts.Default;
      Entry e;
      if (!Index.TryGetValue(ts.Default, out e)) {
        e=new Entry(ts.Default);
        Index.Add(e.Key, e);
      }
      e.Add(ts, init);
    }

    public static void Remove(TransString ts) {
      if (ts.Default==null || ts.Default.Length==0)
        return;
      Entry e;
      if (Index.TryGetValue(ts.Default, out e))
        e.Remove(ts);
    }

    /// <summary>
    /// Falls back to the key itself, so an unknown or untranslated text is shown unchanged.
    /// </summary>
    public static string GetTranslation(string key) {
      if (key==null || key.Length==0)
        return key;
      Entry entry;
      if (!Index.TryGetValue(key, out entry))
        return key;
      return entry.Translation;
    }

    /// <summary>
    /// Only stores the text in the entry; registered strings keep their old value until
    /// UpdateTranslation runs on that entry.
    /// </summary>
    public static void SetTranslation(string key, string translation, bool create) {
      if (key==null || key.Length == 0)
        return;
      Entry entry;
      if (!Index.TryGetValue(key, out entry)) {
        if (!create)
          return;
        entry=new Entry(key);
        Index.Add(key, entry);
      }
      entry.Translation=translation;
    }

    public static void Reset() {
      foreach (Entry e in Index.Values) {
        e.Translation=e.Key;
        e.UpdateTranslation();
      }
      _changed();
    }

    public static void CopyToClipboard(bool all) {     
        XElement xRoot=new XElement(nroot);
                
        // Entries still equal to their key are collected apart and appended after the translated
        // ones, so untranslated entries come last; with all false only those are exported.
        List<XElement> untranslatedEntries=new List<XElement>();
        
        foreach (Entry e in Index.Values) {
            bool untranslated=e.Key==e.Translation;
            if (all || untranslated) {
              XElement xEntry=new XElement(nentry);
              // Use records how many strings currently share this entry.
              xEntry.Add(new XAttribute(nuse, e.Strings.Count.ToString()));
              xEntry.Add(new XAttribute(ndef, e.Key));
              xEntry.Add(new XAttribute(ntra, e.Translation));
              if (untranslated) {
                  untranslatedEntries.Add(xEntry);
                  continue;
              }
              xRoot.Add(xEntry);
          }
        }
        foreach (XElement xe in untranslatedEntries)
          xRoot.Add(xe);
        
        Clipboard.SetText(xRoot.ToString());
    }
    public static bool WriteToXml(string file, out System.Exception err) {
      err=null;
      XElement xRoot=new XElement(nroot);
      foreach (Entry e in Index.Values) {
        XElement xEntry=new XElement(nentry);
        xEntry.Add(new XAttribute(nuse, e.Strings.Count.ToString()));
        xEntry.Add(new XAttribute(ndef, e.Key));
        xEntry.Add(new XAttribute(ntra, e.Translation));
        xRoot.Add(xEntry);
      }

      try {
        // Save errors are returned through err instead of thrown, and the result is true only when
        // nothing failed.
        XDocument xDoc=new XDocument(new XDeclaration("1.0", "utf-16", "yes"), xRoot);
        xDoc.Save(file);
      }
      catch (Exception e) {
        err=e;
      }
      return err==null;
    }

    public static bool ReadFromXml(string file, out Exception err) {
      err=null;

      // Every entry first reverts to its key, so texts absent from the file fall back to their
      // defaults.
      foreach (Entry e in Index.Values)
        e.Translation=e.Key;

      try {
        XElement xRoot=XElement.Load(file);
        foreach (XElement xEntry in xRoot.Elements(nentry)) {
          XAttribute xKey=xEntry.Attribute(ndef);
          XAttribute xTra=xEntry.Attribute(ntra);
          // Elements missing either attribute are skipped; keys not yet known are added, so they
          // apply to strings registered later with init.
          if (xKey!=null && xTra!=null)
            SetTranslation(xKey.Value, xTra.Value, true);
        }

      }
      catch (Exception e) {
        err=e;
      }

      // Runs even when loading failed, so strings still receive whatever was read before the
      // error, and Changed fires.
      foreach (Entry e in Index.Values)
        e.UpdateTranslation();

      _changed();
      return err==null;
    }
  } // class Translation
} // namespace Common
