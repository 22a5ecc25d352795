/*
 * Small helpers for strings, nullable booleans and invariant text forms of numbers and dates; each
 * is a stateless extension method.
 */
using System;

namespace Common {
  public static class Extensions {
    public static bool IsEmpty(this string value) {
      return value == null || value.Length == 0;
    }
    public static string NotNull(this string value) {
      return value ?? "";
    }
    /// <summary>
    /// Appends last unless the string already ends with it: "dir" with '\' gives "dir\", "dir\" is
    /// returned as is, and null gives just the one character.
    /// </summary>
    public static string With(this string value, char last) {
      if (value!=null && value.Length!=0 && value[value.Length-1]==last)
        return value;
      return value+last;
    }
    public static string Without(this string value, char last) {
      if (value!=null && value.Length!=0 && value[value.Length-1]==last)
        return value.Substring(0, value.Length-1);
      return value;
    }
    /// <summary>
    /// A null value counts as neither true nor false, so IsTrue and IsFalse both return false for
    /// it.
    /// </summary>
    public static bool IsTrue(this bool? value) {
      if (value==null)
        return false;
      return (bool)value;
    }
    public static bool IsFalse(this bool? value) {
      if (value==null)
        return false;
      return !((bool)value);
    }

    public static string StdString(this double value) {
      return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
    public static string StdString(this DateTime value) { return value.ToString(AttrDateTime.DateTimeFormat()); }
    public static string SecString(this DateTime value) { return value.ToString("yyyy-MM-dd HH:mm:ss"); }
  }
}
