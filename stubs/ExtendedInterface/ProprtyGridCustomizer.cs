// Stand-in for the maker's ExtendedInterface library, namespace ExtendedInterface.Windows.Forms.ProprtyGridCustomizer
// (not in the repo; the misspelling is the callers'): a wrapper that shows an object in a PropertyGrid with its
// localized names (Loc* attributes), sorted by SortIndex, with the Custom* read-only/browsable attributes applied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace ExtendedInterface.Windows.Forms.ProprtyGridCustomizer
{
  /// <summary>Position of a property in the grid; properties without it come last.</summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
  public class SortIndexAttribute : Attribute
  {
    private readonly int _index;

    public SortIndexAttribute(int index)
    {
      _index = index;
    }

    public int Index
    {
      get { return _index; }
    }
  }

  /// <summary>What a change of the property needs to take effect.</summary>
  public enum ChangeAction { None, Restart, Version }

  [AttributeUsage(AttributeTargets.Property)]
  public class ChangePropertyAttribute : Attribute
  {
    private readonly ChangeAction _action;

    public ChangePropertyAttribute(ChangeAction action)
    {
      _action = action;
    }

    public ChangeAction Action
    {
      get { return _action; }
    }
  }

  /// <summary>Read-only state decided when the grid asks (subclasses override IsReadOnly).</summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class CustomReadOnlyAttribute : Attribute
  {
    private readonly bool _readOnly;

    public CustomReadOnlyAttribute(bool readOnly)
    {
      _readOnly = readOnly;
    }

    public virtual bool IsReadOnly
    {
      get { return _readOnly; }
    }
  }

  /// <summary>Read-only state decided from the object shown.</summary>
  [AttributeUsage(AttributeTargets.Property)]
  public abstract class CustomReadOnlyWithObjectAttribute : Attribute
  {
    public abstract bool GetReadOnly(object obj);
  }

  /// <summary>Visibility decided from the object shown.</summary>
  [AttributeUsage(AttributeTargets.Property)]
  public abstract class CustomBrowsableAttribute : Attribute
  {
    public abstract bool GetBrowsable(object obj);
  }

  /// <summary>Orders property descriptors by SortIndex, then by name.</summary>
  public class PropertyGridSortComparer : IComparer
  {
    public int Compare(object x, object y)
    {
      PropertyDescriptor left = (PropertyDescriptor)x;
      PropertyDescriptor right = (PropertyDescriptor)y;
      int result = GetIndex(left).CompareTo(GetIndex(right));
      return result != 0 ? result : String.CompareOrdinal(left.Name, right.Name);
    }

    private static int GetIndex(PropertyDescriptor descriptor)
    {
      SortIndexAttribute index = (SortIndexAttribute)descriptor.Attributes[typeof(SortIndexAttribute)];
      return index == null ? int.MaxValue : index.Index;
    }
  }

  /// <summary>A property descriptor bound to a fixed object, whatever component the grid passes.</summary>
  public class MyPropDesc : PropertyDescriptor
  {
    private readonly object _owner;
    private readonly PropertyDescriptor _inner;

    public MyPropDesc(object owner, PropertyDescriptor inner)
      : base(inner)
    {
      _owner = owner;
      _inner = inner;
    }

    public override Type ComponentType
    {
      get { return _inner.ComponentType; }
    }

    public override Type PropertyType
    {
      get { return _inner.PropertyType; }
    }

    public override bool IsReadOnly
    {
      get
      {
        if (_inner.IsReadOnly)
        {
          return true;
        }
        foreach (Attribute attribute in Attributes)
        {
          CustomReadOnlyAttribute custom = attribute as CustomReadOnlyAttribute;
          if (custom != null && custom.IsReadOnly)
          {
            return true;
          }
          CustomReadOnlyWithObjectAttribute withObject = attribute as CustomReadOnlyWithObjectAttribute;
          if (withObject != null && withObject.GetReadOnly(_owner))
          {
            return true;
          }
        }
        return false;
      }
    }

    public override TypeConverter Converter
    {
      get
      {
        TypeConverter converter = _inner.Converter;
        // A plain enum shows the localized names of its fields.
        if (PropertyType.IsEnum && converter.GetType() == typeof(EnumConverter))
        {
          return new PropDispNameWrapper.NameLookupConverter(PropertyType);
        }
        return converter;
      }
    }

    public override object GetEditor(Type editorBaseType)
    {
      return _inner.GetEditor(editorBaseType);
    }

    public override bool CanResetValue(object component)
    {
      return _inner.CanResetValue(_owner);
    }

    public override object GetValue(object component)
    {
      return _inner.GetValue(_owner);
    }

    public override void ResetValue(object component)
    {
      _inner.ResetValue(_owner);
    }

    public override void SetValue(object component, object value)
    {
      _inner.SetValue(_owner, value);
    }

    public override bool ShouldSerializeValue(object component)
    {
      return _inner.ShouldSerializeValue(_owner);
    }
  }

  /// <summary>
  /// Shows <see cref="Unwrap"/> in a PropertyGrid: its properties with their localized names, descriptions and
  /// categories, sorted by SortIndex, without those a CustomBrowsable attribute hides.
  /// </summary>
  public class PropDispNameWrapper : ICustomTypeDescriptor
  {
    private readonly object _wrapped;

    public PropDispNameWrapper(object obj)
    {
      _wrapped = obj;
    }

    public object Unwrap
    {
      get { return _wrapped; }
    }

    public override string ToString()
    {
      return _wrapped == null ? String.Empty : _wrapped.ToString();
    }

    PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
    {
      List<PropertyDescriptor> shown = new List<PropertyDescriptor>();
      foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(_wrapped, attributes))
      {
        bool browsable = true;
        foreach (Attribute attribute in descriptor.Attributes)
        {
          CustomBrowsableAttribute custom = attribute as CustomBrowsableAttribute;
          if (custom != null && !custom.GetBrowsable(_wrapped))
          {
            browsable = false;
          }
        }
        if (browsable)
        {
          shown.Add(descriptor);
        }
      }
      PropertyGridSortComparer comparer = new PropertyGridSortComparer();
      shown.Sort(comparer.Compare);
      PropertyDescriptor[] result = shown.ConvertAll(d => (PropertyDescriptor)new MyPropDesc(_wrapped, d)).ToArray();
      return new PropertyDescriptorCollection(result);
    }

    PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
    {
      return ((ICustomTypeDescriptor)this).GetProperties(null);
    }

    /// <summary>The wrapper itself: its descriptors are bound to the wrapped object, and editors find the wrapper as context.Instance.</summary>
    object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
    {
      return this;
    }

    AttributeCollection ICustomTypeDescriptor.GetAttributes()
    {
      return TypeDescriptor.GetAttributes(_wrapped);
    }

    string ICustomTypeDescriptor.GetClassName()
    {
      return TypeDescriptor.GetClassName(_wrapped);
    }

    string ICustomTypeDescriptor.GetComponentName()
    {
      return TypeDescriptor.GetComponentName(_wrapped);
    }

    TypeConverter ICustomTypeDescriptor.GetConverter()
    {
      return TypeDescriptor.GetConverter(this, true);
    }

    EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
    {
      return TypeDescriptor.GetDefaultEvent(_wrapped);
    }

    PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
    {
      return TypeDescriptor.GetDefaultProperty(_wrapped);
    }

    object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
    {
      return TypeDescriptor.GetEditor(_wrapped, editorBaseType);
    }

    EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
    {
      return TypeDescriptor.GetEvents(_wrapped);
    }

    EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
    {
      return TypeDescriptor.GetEvents(_wrapped, attributes);
    }

    /// <summary>Enum converter that shows each field by its display name (LocDisplayName).</summary>
    public class NameLookupConverter : TypeConverter
    {
      private readonly Type _enumType;

      public NameLookupConverter()
      {
      }

      public NameLookupConverter(Type enumType)
      {
        _enumType = enumType;
      }

      private Type GetEnumType(ITypeDescriptorContext context, object value)
      {
        if (_enumType != null)
        {
          return _enumType;
        }
        if (context != null && context.PropertyDescriptor != null)
        {
          return context.PropertyDescriptor.PropertyType;
        }
        return value is Enum ? value.GetType() : null;
      }

      private static string GetDisplayName(Type enumType, object value)
      {
        string name = Enum.GetName(enumType, value);
        FieldInfo field = name == null ? null : enumType.GetField(name);
        if (field != null)
        {
          DisplayNameAttribute display = (DisplayNameAttribute)Attribute.GetCustomAttribute(field, typeof(DisplayNameAttribute));
          if (display != null)
          {
            return display.DisplayName;
          }
        }
        return value.ToString();
      }

      public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
      {
        return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
      }

      public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
      {
        return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
      }

      public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
      {
        string text = value as string;
        Type enumType = GetEnumType(context, null);
        if (text == null || enumType == null)
        {
          return base.ConvertFrom(context, culture, value);
        }
        foreach (object field in Enum.GetValues(enumType))
        {
          if (GetDisplayName(enumType, field) == text)
          {
            return field;
          }
        }
        return Enum.Parse(enumType, text, true);
      }

      public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
      {
        Type enumType = GetEnumType(context, value);
        if (destinationType == typeof(string) && value != null && enumType != null && enumType.IsEnum)
        {
          return GetDisplayName(enumType, Enum.ToObject(enumType, value));
        }
        return base.ConvertTo(context, culture, value, destinationType);
      }

      public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
      {
        return true;
      }

      public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
      {
        return true;
      }

      public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
      {
        Type enumType = GetEnumType(context, null);
        return new StandardValuesCollection(enumType == null ? new object[0] : Enum.GetValues(enumType));
      }

      public override bool IsValid(ITypeDescriptorContext context, object value)
      {
        Type enumType = GetEnumType(context, value);
        return enumType != null && Enum.IsDefined(enumType, value);
      }
    }
  }
}
