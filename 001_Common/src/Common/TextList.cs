/*
 * A log-style list of strings bound to a ListBox. Add splits text on "\n", keeps at most Limit
 * lines by dropping the oldest, and scrolls the list to its last line.
 */
using System;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Common
{
public class TextList: ObservableCollection<string> {
	public int Limit;
	public ListBox List;
	public ScrollViewer Scroller;
	public TextList (int limit) { Limit = limit; }
	public TextList (int limit, ListBox list): this(limit) { SetList(list); }
	public void SetList (ListBox list) { List = list; List.ItemsSource = this; Scroller = null; }
	/// <summary>
	/// Searches the visual tree depth-first for the first ScrollViewer. If the ListBox template has
	/// not been applied yet, none is found and the search is retried on the next scroll.
	/// </summary>
	private ScrollViewer FindScroller (DependencyObject obj) {
		var count = VisualTreeHelper.GetChildrenCount(obj);
		for(int i=0; i<count; i++) {
			var child = VisualTreeHelper.GetChild(obj,i);
			if(child==null) continue;
			var scroller = child as ScrollViewer;
			if(scroller!=null) return scroller;
			scroller = FindScroller(child);
			if(scroller!=null) return scroller;
		}
		return null;
	}
	private static string[] sep = new string[] { "\n" };
	private void AddOneString (string value) {
		base.Add(value);
		if(Count > Limit) RemoveAt(0);
		ScrollToBottom();
	}
	/// <summary>
	/// Hides the base Add, so a call made through a Collection&lt;string&gt; reference skips the
	/// splitting.
	/// </summary>
	public new void Add (string value) {
		var substr = value.Split(sep,StringSplitOptions.None);
		foreach(var str in substr) AddOneString(str);
	}
	public void ScrollToBottom () {
		if(List==null) return;
		if(Scroller==null) {
			Scroller = FindScroller(List);
			if(Scroller==null) return;
		}
		Scroller.ScrollToBottom();
	}
}
}
