/*
 * Fills a submenu with language choices from TranslationManager. A fixed default item is inserted
 * at Index, and each time the submenu opens, the items between it and the original trailing items
 * are rebuilt from Translations. Clicking any language item passes its Tag to SetTranslation; the
 * default item's context menu copies the dictionary to the clipboard.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common {
  public class TranslationMenu: TranslationManager {
    private MenuItem Item;
    private int Index;
    private int Tail; // Межконцовый
    private MenuItem DefaultItem;

    public TranslationMenu(MenuItem item, int index, string file,
      bool subfolders, string translation):base(file, subfolders, translation) {
      Item = item;
      Index = index;
      Item.SubmenuOpened += new RoutedEventHandler(Item_SubmenuOpened);
      DefaultItem = Make(DefaultLanguageEntry);
      DefaultItem.Click += new RoutedEventHandler(Default_Click);

      ContextMenu copy = new ContextMenu();

      MenuItem copyall = new MenuItem();
      copyall.Header="Copy all dictionary to clipboard";
      copyall.Click+=new RoutedEventHandler(copy_AllClick);
      copy.Items.Add(copyall);

      MenuItem copypart = new MenuItem();
      copypart.Header="Copy untranslated entries to clipboard";
      copypart.Click+=new RoutedEventHandler(copy_PartClick);
      copy.Items.Add(copypart);

      DefaultItem.ContextMenu = copy;

      // Tail counts the items that sat at or after Index before insertion; they stay at the end of
      // the submenu. For a 5-item menu with Index 2, Tail is 3.
      Tail=Item.Items.Count-Index;
      Item.Items.Insert(Index, DefaultItem);
    }

    private MenuItem Make(LanguageEntry le) {
      MenuItem result = new MenuItem();
      result.IsCheckable = true;
      result.IsChecked = le.Current;
      result.Header = le.Native;
      result.ToolTip = le.English;
      result.Tag = le.Name;
      return result;
    }

    private void Default_Click(object sender, RoutedEventArgs e) {
      MenuItem item = sender as MenuItem;
      if (item == null)
        return;

      string tag = item.Tag as string;
      if (tag == null)
        return;

      SetTranslation(tag);
    }

    private void copy_AllClick(object sender, RoutedEventArgs e) { Translation.CopyToClipboard(true); }
    private void copy_PartClick(object sender, RoutedEventArgs e) { Translation.CopyToClipboard(false); }

    private void Item_SubmenuOpened(object sender, RoutedEventArgs e) {
      BuildTranslations();
      const int DefaultItemCount=1;
      // Continuing the example: after inserting the default item the menu has 6 items, start is 3
      // and need is 6-3-3=0; once 4 languages were added, the next opening finds 10 items and
      // removes 10-3-3=4 before inserting fresh ones.
      int start=System.Math.Min(Index+DefaultItemCount, Item.Items.Count);
      int need=System.Math.Max(0, Item.Items.Count-start-Tail);
      DefaultItem.IsChecked = CurrentTranslation == "";
      int index = start;
      while (need > 0) {
        Item.Items.RemoveAt(index);
        --need;
      }
      for (int i=1; i<Translations.Count; i++) { // Initial Default skipped
        MenuItem item = Make(Translations[i]);
        item.Click += new RoutedEventHandler(Default_Click);
        Item.Items.Insert(index, item);
        ++index;
      }
    }
  }
}
