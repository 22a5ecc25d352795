// Stand-in for the maker's ExtendedInterface library, namespace ExtendedInterface.Windows.Forms (not in the repo):
// PropertyBag, an ICustomTypeDescriptor whose properties are PropertySpec entries, for a PropertyGrid.
using System;
using System.Collections;
using System.ComponentModel;

namespace ExtendedInterface.Windows.Forms
{
  /// <summary>One property of a <see cref="PropertyBag"/>: name, type, texts, default, editor and converter.</summary>
  public class PropertySpec
  {
    public PropertySpec(string name, string displayName, Type type, string category, string description,
      object defaultValue, string editorTypeName, string converterTypeName)
    {
      Name = name;
      DisplayName = displayName;
      PropertyType = type;
      Category = category;
      Description = description;
      DefaultValue = defaultValue;
      EditorTypeName = editorTypeName;
      ConverterTypeName = converterTypeName;
    }

    public string Name { get; set; }
    public string DisplayName { get; set; }
    public Type PropertyType { get; set; }
    public string Category { get; set; }
    public string Description { get; set; }
    public object DefaultValue { get; set; }
    public string EditorTypeName { get; set; }
    public string ConverterTypeName { get; set; }
    public Attribute[] Attributes { get; set; }

    public virtual bool IsReadOnly
    {
      get { return false; }
    }

    public virtual bool IsBrowsable
    {
      get { return true; }
    }

    public virtual TypeConverter Converter
    {
      get
      {
        Type type = ConverterTypeName == null ? null : Type.GetType(ConverterTypeName);
        return type != null ? (TypeConverter)Activator.CreateInstance(type) : TypeDescriptor.GetConverter(PropertyType);
      }
    }

    public virtual object GetEditor(Type editorBaseType)
    {
      Type type = EditorTypeName == null ? null : Type.GetType(EditorTypeName);
      return type != null ? Activator.CreateInstance(type) : TypeDescriptor.GetEditor(PropertyType, editorBaseType);
    }
  }

  /// <summary>The property a value is read or written for.</summary>
  public class PropertySpecEventArgs : EventArgs
  {
    public PropertySpecEventArgs(PropertySpec property, object value)
    {
      Property = property;
      Value = value;
    }

    public PropertySpec Property { get; private set; }
    public object Value { get; set; }
  }

  /// <summary>A set of properties shown by a PropertyGrid; values come from an override of OnGetValue / OnSetValue.</summary>
  public class PropertyBag : ICustomTypeDescriptor
  {
    /// <summary>The specs of a bag, found by index or by name.</summary>
    public class PropertySpecCollection : CollectionBase
    {
      public PropertySpec this[int index]
      {
        get { return (PropertySpec)List[index]; }
        set { List[index] = value; }
      }

      public int Add(PropertySpec value)
      {
        return List.Add(value);
      }

      public int IndexOf(string name)
      {
        for (int i = 0; i < Count; i++)
        {
          if (this[i].Name == name)
          {
            return i;
          }
        }
        return -1;
      }
    }

    private readonly PropertySpecCollection _properties = new PropertySpecCollection();

    public PropertySpecCollection Properties
    {
      get { return _properties; }
    }

    protected virtual void OnGetValue(PropertySpecEventArgs e)
    {
    }

    protected virtual void OnSetValue(PropertySpecEventArgs e)
    {
    }

    /// <summary>A PropertyDescriptor that reads and writes one spec through its bag.</summary>
    private class PropertySpecDescriptor : PropertyDescriptor
    {
      private readonly PropertyBag _bag;
      private readonly PropertySpec _spec;

      public PropertySpecDescriptor(PropertySpec spec, PropertyBag bag, Attribute[] attributes)
        : base(spec.Name, attributes)
      {
        _bag = bag;
        _spec = spec;
      }

      public override string DisplayName { get { return _spec.DisplayName ?? _spec.Name; } }
      public override string Description { get { return _spec.Description; } }
      public override string Category { get { return _spec.Category; } }
      public override bool IsBrowsable { get { return _spec.IsBrowsable; } }
      public override Type ComponentType { get { return _bag.GetType(); } }
      public override bool IsReadOnly { get { return _spec.IsReadOnly; } }
      public override Type PropertyType { get { return _spec.PropertyType; } }
      public override TypeConverter Converter { get { return _spec.Converter; } }

      public override object GetEditor(Type editorBaseType)
      {
        return _spec.GetEditor(editorBaseType);
      }

      public override bool CanResetValue(object component)
      {
        return _spec.DefaultValue != null && !_spec.DefaultValue.Equals(GetValue(component));
      }

      public override void ResetValue(object component)
      {
        SetValue(component, _spec.DefaultValue);
      }

      public override bool ShouldSerializeValue(object component)
      {
        return CanResetValue(component);
      }

      public override object GetValue(object component)
      {
        PropertySpecEventArgs e = new PropertySpecEventArgs(_spec, null);
        _bag.OnGetValue(e);
        return e.Value;
      }

      public override void SetValue(object component, object value)
      {
        _bag.OnSetValue(new PropertySpecEventArgs(_spec, value));
      }
    }

    #region ICustomTypeDescriptor
    AttributeCollection ICustomTypeDescriptor.GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
    string ICustomTypeDescriptor.GetClassName() { return TypeDescriptor.GetClassName(this, true); }
    string ICustomTypeDescriptor.GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
    TypeConverter ICustomTypeDescriptor.GetConverter() { return TypeDescriptor.GetConverter(this, true); }
    EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }
    PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() { return null; }
    object ICustomTypeDescriptor.GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
    EventDescriptorCollection ICustomTypeDescriptor.GetEvents() { return TypeDescriptor.GetEvents(this, true); }
    EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }
    object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) { return this; }

    PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
    {
      return ((ICustomTypeDescriptor)this).GetProperties(new Attribute[0]);
    }

    PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
    {
      ArrayList props = new ArrayList();
      foreach (PropertySpec spec in _properties)
      {
        ArrayList attrs = new ArrayList();
        if (spec.Attributes != null)
        {
          attrs.AddRange(spec.Attributes);
        }
        attrs.Add(new BrowsableAttribute(spec.IsBrowsable));
        props.Add(new PropertySpecDescriptor(spec, this, (Attribute[])attrs.ToArray(typeof(Attribute))));
      }
      return new PropertyDescriptorCollection((PropertyDescriptor[])props.ToArray(typeof(PropertyDescriptor)));
    }
    #endregion
  }
}
