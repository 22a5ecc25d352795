/*
 * Finds every user-visible string in a WPF element tree that starts with '#' and wraps it in a
 * TransString subclass that can write new text back to the exact place it came from. The
 * constructor scans once. Update later pushes each entry's current Translation back into its
 * control, and RemoveTranslation passes each entry to Translation.Remove. The nested classes all
 * follow one pattern: the constructor reads the marked text, TransString1 drops the '#', and
 * Update assigns Translation to the stored element, property, key or index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Collections.Generic;

namespace Common
{
public class WpfTranslation {

	public List<TransString> List;

	public WpfTranslation (FrameworkElement element) {
		List = new List<TransString>();
		CheckElement(element);
	}

	/// <summary>
	/// True only for a value set directly on the object, not one that comes from a style, template,
	/// binding, animation or coercion. Update writes a local value, which would replace such a
	/// source, so only plain literal strings are collected.
	/// </summary>
	private bool IsLocal (DependencyObject obj, DependencyProperty property) {
		var source = DependencyPropertyHelper.GetValueSource(obj, property);
		return source.BaseValueSource==BaseValueSource.Local && !source.IsAnimated && !source.IsCoerced && !source.IsExpression;
	}

	/// <summary>
	/// The '#' prefix marks text for translation, so Content="#Ok" is collected while Content="Ok"
	/// is left alone. Non-strings and the empty string fail the test.
	/// </summary>
	private bool IsTransString (object obj) {
		var str = obj as string;
		return str!=null && str.Length>0 && str[0]=='#';
	}

	/// <summary>
	/// Walks the tree depth-first through resources, tooltips, context menus, content, headers,
	/// items, decorator and panel children, read-only text, grid view headers and text runs. At
	/// each of these places a marked string is collected, and any other FrameworkElement found
	/// there is walked in turn. A null element ends that branch, and List is appended to but never
	/// cleared.
	/// </summary>
	public void CheckElement(FrameworkElement element) {
		if(element==null) return;
		// Only string keys are considered, and a resource value that is not a marked string is
		// walked only if it is a FrameworkElement.
		foreach(System.Collections.DictionaryEntry e in element.Resources) {
			var key = e.Key as string;
			if(key!=null && key.Length>0) {
				if(IsTransString(e.Value as string)) {
					List.Add(new Resource_String(element.Resources,key));
				} else {
					CheckElement(e.Value as FrameworkElement);
				}
			}
		}
		{//Common
			var win = element as Window;
			if(win!=null && IsLocal(win,Window.TitleProperty) && IsTransString(win.Title)) List.Add(new Window_Title(win));
			if(IsLocal(element,FrameworkElement.ToolTipProperty) && element.ToolTip!=null) {
				if(IsTransString(element.ToolTip)) List.Add(new FrameworkElement_ToolTip(element));
				else CheckElement(element.ToolTip as FrameworkElement);
			}
			// A ContextMenu is an ItemsControl, so its menu items and their headers are found by
			// the ItemsControl branch of the same walk.
			if(IsLocal(element,FrameworkElement.ContextMenuProperty) && element.ContextMenu!=null) CheckElement(element.ContextMenu);
		}
		{//ContentControl
			var con = element as ContentControl;
			if(con!=null) {
				var hcon = element as HeaderedContentControl;
				if(hcon!=null && IsLocal(hcon,HeaderedContentControl.HeaderProperty) && hcon.Header!=null) {
					if(IsTransString(hcon.Header)) List.Add(new HeaderedContentControl_Header(hcon));
					else CheckElement(hcon.Header as FrameworkElement);
				}
				if(IsLocal(con,ContentControl.ContentProperty) && con.Content!=null) {
					if(IsTransString(con.Content)) List.Add(new ContentControl_Content(con));
					else CheckElement(con.Content as FrameworkElement);
				}
			}
		}
		{//ItemsControl
			var items = element as ItemsControl;
			if(items!=null) {
				var hitems = element as HeaderedItemsControl;
				if(hitems!=null && IsLocal(hitems,HeaderedItemsControl.HeaderProperty) && hitems.Header!=null) {
					if(IsTransString(hitems.Header)) List.Add(new HeaderedItemsControl_Header(hitems));
					else CheckElement(hitems.Header as FrameworkElement);
				}
				// Items are recorded by position, and ItemsControl_Item writes back to that same
				// index, so the item list has to keep its order for Update to reach the right
				// entry.
				for(int i=0; i<items.Items.Count; i++) {
					if(IsTransString(items.Items[i])) List.Add(new ItemsControl_Item(items,i));
					else CheckElement(items.Items[i] as FrameworkElement);
				}
			}
		}
		{//Decorator
			var dec = element as Decorator;
			if(dec!=null) CheckElement(dec.Child as FrameworkElement);
		}
		{//Panel
			var panel = element as Panel;
			if(panel!=null) foreach(UIElement ue in panel.Children) CheckElement(ue as FrameworkElement);
		}
		{//TextBox
			var text = element as TextBox;
			// Only read-only text boxes are collected, so text the user can edit is never
			// rewritten.
			if(text!=null && text.IsReadOnly && IsLocal(text,TextBox.TextProperty) && IsTransString(text.Text)) List.Add(new TextBox_Text(text));
		}
		{//GridViewColumn
			var listview = element as ListView;
			if(listview!=null) {
				var grid = listview.View as GridView;
				if(grid!=null) {
					if(IsLocal(grid,GridView.ColumnHeaderToolTipProperty) && grid.ColumnHeaderToolTip!=null) {
						if(IsTransString(grid.ColumnHeaderToolTip)) List.Add(new GridView_ColumnHeaderToolTip(grid));
						else CheckElement(grid.ColumnHeaderToolTip as FrameworkElement);
					}
					// Column headers and the shared header tooltip belong to the GridView rather
					// than to the visual children, so they are reached through ListView.View.
					foreach(GridViewColumn gvc in grid.Columns)
					if(IsLocal(gvc,GridViewColumn.HeaderProperty) && gvc.Header!=null) {
						if(IsTransString(gvc.Header)) List.Add(new GridViewColumn_Header(gvc));
						else CheckElement(gvc.Header as FrameworkElement);
					}
				}
			}
		}
		{//Run
			var block = element as TextBlock;
			// Only Runs sitting directly in Inlines are checked, and a Run nested inside a Span is
			// not visited.
			if(block!=null) foreach(Inline inl in block.Inlines) {
				var run = inl as Run;
				if(run!=null && IsTransString(run.Text)) List.Add(new Run_Text(run));
			}
		}
	}

	public void RemoveTranslation() {
		foreach(var trans in List) Translation.Remove(trans);
	}

	public void Update() {
		foreach(var trans in List) trans.Update();
	}

	public class TransString1 : TransString {
		/// <summary>
		/// Strips the marker, so "#Cancel" becomes Default "Cancel", and passes false to the base
		/// constructor. The cast throws on a non-string value, which is why it only receives values
		/// that already passed IsTransString.
		/// </summary>
		public TransString1 (object def): base(((string)def).Substring(1),false) {}
	}

	public class Resource_String: TransString1 {
		public ResourceDictionary Dictionary; public string Key;
		/// <summary>
		/// Keeps the dictionary and key rather than the value, so Update replaces the resource
		/// entry itself.
		/// </summary>
		public Resource_String(ResourceDictionary dictionary, string key): base(dictionary[key]) {
			Dictionary = dictionary; Key = key;
		}
		public override void Update() { Dictionary[Key] = Translation; }
	}

	public class Window_Title: TransString1 {
		public Window Element;
		public Window_Title(Window element): base(element.Title) { Element = element; }
		public override void Update() { Element.Title = Translation; }
	}

	public class FrameworkElement_ToolTip: TransString1 {
		public FrameworkElement Element;
		public FrameworkElement_ToolTip(FrameworkElement element): base(element.ToolTip) { Element = element; }
		public override void Update() { Element.ToolTip = Translation; }
	}

	public class ContentControl_Content: TransString1 {
		public ContentControl Element;
		public ContentControl_Content(ContentControl element): base(element.Content) { Element = element; }
		public override void Update() { Element.Content = Translation; }
	}

	public class HeaderedContentControl_Header: TransString1 {
		public HeaderedContentControl Element;
		public HeaderedContentControl_Header(HeaderedContentControl element): base(element.Header) { Element = element; }
		public override void Update() { Element.Header = Translation; }
	}

	public class ItemsControl_Item: TransString1 {
		public ItemsControl Element; public int Index;
		public ItemsControl_Item(ItemsControl element, int index): base(element.Items[index]) { Element = element; Index = index; }
		public override void Update() { Element.Items[Index] = Translation; }
	}

	public class HeaderedItemsControl_Header: TransString1 {
		public HeaderedItemsControl Element;
		public HeaderedItemsControl_Header(HeaderedItemsControl element): base(element.Header) { Element = element; }
		public override void Update() { Element.Header = Translation; }
	}

	public class TextBox_Text: TransString1 {
		public TextBox Element;
		public TextBox_Text(TextBox element): base(element.Text) { Element = element; }
		public override void Update() { Element.Text = Translation; }
	}

	public class GridView_ColumnHeaderToolTip: TransString1 {
		public GridView Element;
		public GridView_ColumnHeaderToolTip(GridView element): base(element.ColumnHeaderToolTip) { Element = element; }
		public override void Update() { Element.ColumnHeaderToolTip = Translation; }
	}

	public class GridViewColumn_Header: TransString1 {
		public GridViewColumn Element;
		public GridViewColumn_Header(GridViewColumn element): base(element.Header) { Element = element; }
		public override void Update() { Element.Header = Translation; }
	}

	public class Run_Text: TransString1 {
		public Run Element;
		public Run_Text(Run element): base(element.Text) { Element = element; }
		public override void Update() { Element.Text = Translation; }
	}

}
}
