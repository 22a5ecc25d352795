/*
 * A tree of named attributes and child elements that mirrors an XML settings file. The structure
 * is built in code first. Loading then only fills values into attributes and children that already
 * exist, matched by name, and saving writes the whole tree out.
 */
using System;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace Common
{
public class Elem {
	protected XName _Name;
	public ObservableCollection<Attr> Attributes;
	public ObservableCollection<Elem> Elements;
	public Elem () {
		Attributes = new ObservableCollection<Attr>();
		Elements = new ObservableCollection<Elem>();
	}
	public Elem (Elem parent, XName name): this () { SetParent(parent,name); }
	/// <summary>
	/// A null parent leaves the element unattached.
	/// </summary>
	public void SetParent (Elem parent, XName name) { _Name = name;	if(parent!=null) parent.Add(this); }
	public XName Name { get { return _Name; } }
	public Attr Attribute (XName name) { foreach(var attr in Attributes) if(attr.Name==name) return attr; return null; }
	public Elem Element (XName name) { foreach(var elem in Elements) if(elem.Name==name) return elem; return null; }
	public void Add (Attr attr) { Attributes.Add(attr); }
	public void Add (Elem elem) { Elements.Add(elem); }
	public virtual XElement ToXElement () {
		var elem = new XElement(Name);
		foreach(var attr in Attributes) elem.Add(new XAttribute(attr.Name,attr.Value));
		foreach(var ele in Elements) elem.Add(ele.ToXElement());
		return elem;
	}
	public virtual void FromXElement (XElement elem) {
		// Attributes or elements missing from the XML keep their current values, and parts of the
		// XML with no matching name are ignored. When two children share a name, both read from
		// the first matching XML element.
		foreach(var attr in Attributes) { var a = elem.Attribute(attr.Name); if(a!=null) attr.Value = a.Value; }
		foreach(var ele in Elements) { var e = elem.Element(ele.Name); if(e!=null) ele.FromXElement(e); }
	}
	public virtual void FromElem (Elem elem) {
		foreach(var attr in Attributes) { var a = elem.Attribute(attr.Name); if(a!=null) attr.Value = a.Value; }
		foreach(var ele in Elements) { var e = elem.Element(ele.Name); if(e!=null) ele.FromElem(e); }
	}
	/// <summary>
	/// Any error is caught and returned through error together with false, instead of being thrown.
	/// </summary>
	public bool Load (string file, out Exception error) {
		error = null;
		try {
			var xml = XElement.Load(file);
			FromXElement(xml);
			return true;
		} catch(Exception x) {	error = x;	}
		return false;
	}
	public bool Save (string file, out Exception error) {
		error = null;
		try {
			var xml = new XDocument(new XDeclaration("1.0","utf-16","yes"),ToXElement());
			xml.Save(file);
			return true;
		} catch(Exception x) {	error = x;	}
		return false;
	}
}
}
