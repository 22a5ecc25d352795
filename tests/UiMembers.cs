// Shared by the Windows Forms test projects (linked into each): the base of their Ui helpers.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

/// <summary>Private members by reflection (the jobs run through the forms' own handlers), and a temporary folder.</summary>
abstract class UiMembers
{
  protected const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

  public static object Get(object o, string name)
  {
    for (Type t = o.GetType(); t != null; t = t.BaseType)
    {
      FieldInfo f = t.GetField(name, All);
      if (f != null) return f.GetValue(o);
      PropertyInfo p = t.GetProperty(name, All);
      if (p != null) return p.GetValue(o, null);
    }
    throw new MissingMemberException(o.GetType().Name, name);
  }

  public static object Call(object o, string name, params object[] args)
  {
    for (Type t = o.GetType(); t != null; t = t.BaseType)
    {
      MethodInfo m = t.GetMethods(All).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
      if (m != null)
      {
        try { return m.Invoke(o, args); }
        catch (TargetInvocationException e) { throw e.InnerException; }
      }
    }
    throw new MissingMethodException(o.GetType().Name, name);
  }

  public static void Click(object o, string handler) { Call(o, handler, o, EventArgs.Empty); }

  public static string TempDir()
  {
    string dir = Path.Combine(Path.GetTempPath(), "Tests-" + Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(dir);
    return dir;
  }
}
