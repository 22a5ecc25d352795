// Shared by the Windows Forms test projects (linked into each).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Answers the modal windows that open while it lives: each with the next of its steps, or every one with one answer;
/// keeps the texts they showed. A step that fails cancels its window, and Dispose throws its failure.
/// </summary>
sealed class ModalAnswer : IDisposable
{
  readonly Timer _timer = new Timer { Interval = 50 };
  readonly HashSet<Form> _seen;
  readonly Queue<Action<Form>> _steps;
  readonly Action<Form> _answer;
  Exception _error;
  public readonly List<string> Shown = new List<string>();

  public ModalAnswer(DialogResult answer) : this() { _answer = form => form.DialogResult = answer; }

  /// <summary>A file dialog: the file name and its Open or Save button.</summary>
  public ModalAnswer(string fileName) : this(form =>
  {
    form.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
    form.Controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
  }) { }

  public ModalAnswer(params Action<Form>[] steps)
  {
    _steps = new Queue<Action<Form>>(steps);
    _seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
    _timer.Tick += delegate
    {
      foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !_seen.Contains(f)).ToList())
      {
        _seen.Add(form);
        Shown.Add(Describe(form));
        Action<Form> step = _steps.Count > 0 ? _steps.Dequeue() : _answer;
        try { if (step != null) step(form); }
        catch (Exception e) { _error = _error ?? e; form.DialogResult = DialogResult.Cancel; }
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

  /// <summary>The steps that found no window yet.</summary>
  public int Left { get { return _steps.Count; } }

  public void Dispose()
  {
    _timer.Dispose();
    if (_error != null) throw _error;
  }
}
