// Shared by the Windows Forms test projects (linked into each).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

/// <summary>Answers every modal window that opens while it lives, and keeps the texts it showed.</summary>
sealed class ModalAnswer : IDisposable
{
  readonly Timer _timer = new Timer { Interval = 50 };
  readonly HashSet<Form> _seen;
  public readonly List<string> Shown = new List<string>();

  public ModalAnswer(DialogResult answer)
  {
    _seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
    _timer.Tick += delegate
    {
      foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !_seen.Contains(f)).ToList())
      {
        _seen.Add(form);
        Shown.Add(Describe(form));
        form.DialogResult = answer;
      }
    };
    _timer.Start();
  }

  static string Describe(Control control)
  {
    FieldInfo message = control.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
    string text = control.Text + "\n" + (message == null ? "" : message.GetValue(control) + "\n");
    foreach (Control child in control.Controls) text += Describe(child);
    return text;
  }

  public string All { get { return string.Join("\n", Shown); } }

  public void Dispose() { _timer.Dispose(); }
}
