// Stand-in for the maker's ExtendedInterface library, namespace ExtendedInterface.Localization (not in the repo):
// localized attributes and messages, read from the .resources embedded in the anchor type's assembly.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace ExtendedInterface.Localization
{
  /// <summary>Finds a resource string by key in the anchor type's assembly and formats messages with it.</summary>
  public class LocalizationManager
  {
    private static readonly LocalizationManager _inst = new LocalizationManager();
    private readonly Dictionary<Assembly, ResourceManager[]> _managers = new Dictionary<Assembly, ResourceManager[]>();

    public static LocalizationManager Inst
    {
      get { return _inst; }
    }

    /// <summary>The text of <paramref name="key"/> in the current UI culture, or the key itself when no resource holds it.</summary>
    public string GetString(Type anchor, string key)
    {
      if (anchor == null || key == null)
      {
        return key;
      }
      foreach (ResourceManager manager in GetManagers(anchor))
      {
        try
        {
          string text = manager.GetString(key, CultureInfo.CurrentUICulture);
          if (text != null)
          {
            return text;
          }
        }
        catch (InvalidOperationException)
        {
          // the key names a non-string resource here
        }
        catch (MissingManifestResourceException)
        {
        }
      }
      return key;
    }

    public string Format(Type anchor, string key, params object[] args)
    {
      return String.Format(CultureInfo.CurrentCulture, GetString(anchor, key), args);
    }

    /// <summary>The formatted message prefixed with <paramref name="prefix"/> (e.g. the name of a region).</summary>
    public string FormatP(Type anchor, string prefix, string key, params object[] args)
    {
      string message = Format(anchor, key, args);
      return String.IsNullOrEmpty(prefix) ? message : prefix + ": " + message;
    }

    private ResourceManager[] GetManagers(Type anchor)
    {
      Assembly assembly = anchor.Assembly;
      lock (_managers)
      {
        ResourceManager[] managers;
        if (!_managers.TryGetValue(assembly, out managers))
        {
          List<string> names = new List<string>();
          foreach (string name in assembly.GetManifestResourceNames())
          {
            if (name.EndsWith(".resources", StringComparison.Ordinal))
            {
              names.Add(name.Substring(0, name.Length - ".resources".Length));
            }
          }
          // String tables (Properties.Resources, LocStringsResource) before form resources.
          names.Sort((a, b) => Rank(a).CompareTo(Rank(b)));
          managers = names.ConvertAll(n => new ResourceManager(n, assembly)).ToArray();
          _managers.Add(assembly, managers);
        }
        return managers;
      }
    }

    private static int Rank(string baseName)
    {
      return baseName.EndsWith("Resources", StringComparison.Ordinal) || baseName.EndsWith("Resource", StringComparison.Ordinal) ? 0 : 1;
    }
  }

  /// <summary>Static shortcuts to <see cref="LocalizationManager.Inst"/>.</summary>
  public static class MessageFormat
  {
    public static string Format(Type anchor, string key, params object[] args)
    {
      return LocalizationManager.Inst.Format(anchor, key, args);
    }

    public static string FormatP(Type anchor, string prefix, string key, params object[] args)
    {
      return LocalizationManager.Inst.FormatP(anchor, prefix, key, args);
    }
  }

  /// <summary>Display name read from the anchor assembly's resources; on properties and on enum fields.</summary>
  [AttributeUsage(AttributeTargets.All)]
  public class LocDisplayNameAttribute : DisplayNameAttribute
  {
    private readonly string _key;
    private readonly Type _anchor;

    public LocDisplayNameAttribute(string key, Type anchor)
      : base(key)
    {
      _key = key;
      _anchor = anchor;
    }

    public override string DisplayName
    {
      get { return LocalizationManager.Inst.GetString(_anchor, _key); }
    }
  }

  /// <summary>Description read from the anchor assembly's resources.</summary>
  [AttributeUsage(AttributeTargets.All)]
  public class LocDescriptionAttribute : DescriptionAttribute
  {
    private readonly string _key;
    private readonly Type _anchor;

    public LocDescriptionAttribute(string key, Type anchor)
      : base(key)
    {
      _key = key;
      _anchor = anchor;
    }

    public override string Description
    {
      get { return LocalizationManager.Inst.GetString(_anchor, _key); }
    }
  }

  /// <summary>Category read from the anchor assembly's resources.</summary>
  [AttributeUsage(AttributeTargets.All)]
  public class LocCategoryAttribute : CategoryAttribute
  {
    private readonly Type _anchor;

    public LocCategoryAttribute(string key, Type anchor)
      : base(key)
    {
      _anchor = anchor;
    }

    protected override string GetLocalizedString(string value)
    {
      return LocalizationManager.Inst.GetString(_anchor, value);
    }
  }
}
