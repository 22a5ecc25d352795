// Stand-in for the Windows COM class registry (CoCreateInstance by CLSID), which aborts under Mono:
// the managed class whose [Guid] is the CLSID, from the loaded assemblies or the .dll files beside this one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ComRegistry
{
  public static class ClassRegistry
  {
    const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

    /// <summary>A new instance of the class registered under <paramref name="clsid"/>; COMException when there is none.</summary>
    public static object CreateInstance(Guid clsid)
    {
      Type type = null;
      foreach (Type t in Classes())
      {
        if (t.GUID == clsid)
        {
          type = t;
          break;
        }
      }
      if (type == null)
      {
        throw new COMException(String.Format("Class not registered {0:B}", clsid), REGDB_E_CLASSNOTREG);
      }
      return Activator.CreateInstance(type);
    }

    /// <summary>The CLSIDs of the registered classes that implement <paramref name="interfaceType"/> (a component category).</summary>
    public static Guid[] Implementing(Type interfaceType)
    {
      return Classes().Where(interfaceType.IsAssignableFrom).Select(t => t.GUID).Distinct().ToArray();
    }

    /// <summary>The classes with a [Guid] and a public no-argument constructor, loaded or in the .dll files beside this one.</summary>
    static List<Type> Classes()
    {
      lock (typeof(ClassRegistry))
      {
        if (_classes == null)
        {
          _classes = FindClasses().ToList();
        }
        return _classes;
      }
    }

    static List<Type> _classes;

    static IEnumerable<Type> FindClasses()
    {
      string dir = Path.GetDirectoryName(typeof(ClassRegistry).Assembly.Location);
      foreach (string file in Directory.GetFiles(dir, "*.dll"))
      {
        try
        {
          Assembly.LoadFrom(file);
        }
        catch (BadImageFormatException)
        {
        }
      }
      foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        Type[] types;
        try
        {
          types = assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
          types = e.Types;
        }
        catch (Exception)
        {
          continue; // an assembly whose dependencies are not here (WPF under Mono) registers nothing
        }
        foreach (Type type in types)
        {
          if (type != null && IsClass(type))
          {
            yield return type;
          }
        }
      }
    }

    static bool IsClass(Type type)
    {
      try
      {
        return type.IsClass && !type.IsAbstract && !type.IsImport && type.GetConstructor(Type.EmptyTypes) != null
          && Attribute.IsDefined(type, typeof(GuidAttribute), false);
      }
      catch (Exception)
      {
        return false;
      }
    }
  }
}
