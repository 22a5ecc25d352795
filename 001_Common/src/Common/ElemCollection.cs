/*
 * Gives a settings element a list of same-typed children that is rebuilt whenever it is loaded,
 * either from XML or from another element tree. Both loaders first copy the collection's own
 * attributes. They then discard the current children and create a fresh T for each source child.
 */
using System;
using System.Xml.Linq;

namespace Common
{
    public class ElemCollection<T> : Elem where T : Elem, new()
    {
        public ElemCollection()
        {}
        
        public ElemCollection(Elem parent, XName name)
            : base(parent, name)
        {}

        public int Count { get { return Elements.Count; } }

        /// <summary>
        /// Hides Elem's indexer to return T; the cast assumes every child is a T.
        /// </summary>
        public new T this[int index]
        {
            get { return (T)Elements[index]; }
            set { Elements[index] = value;   }
        }

        public override void FromXElement(XElement elem)
        {
            foreach (Attr attr in this.Attributes)
            {
                XAttribute xattr = elem.Attribute(attr.Name);
                // Attributes absent from the XML keep their current values rather than being
                // reset.
                if (xattr != null)
                    attr.Value = xattr.Value;
            }
            Elements.Clear();
            foreach (XElement xelem in elem.Elements())
            {
                T iElem = new T();
                // Every child XML element becomes a T whatever its name, and keeps that name
                // through SetParent.
                iElem.SetParent(this, xelem.Name);
                iElem.FromXElement(xelem);
            }
        }

        public override void FromElem(Elem elem)
        {
            foreach (Attr attr in this.Attributes)
            {
                Attr sattr = elem.Attribute(attr.Name);
                if (sattr != null)
                    attr.Value = sattr.Value;
            }
            Elements.Clear();
            foreach (Elem selem in elem.Elements)
            {
                T iElem = new T();
                iElem.SetParent(this, selem.Name);
                iElem.FromElem(selem);
            }
        }
    }
}
