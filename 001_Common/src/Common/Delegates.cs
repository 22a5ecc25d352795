/*
 * Delegate types for callbacks that take one object or one string.
 */
using System.Windows.Controls;

namespace Common
{
  public delegate void VoidObjectDelegate(object value);
  public delegate void VoidStringDelegate(string value);
}
