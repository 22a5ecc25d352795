// LiveCustomEditor's LiveSettingsCtrl as its example joins it (EditorForm: a region of a stand-in picture element whose
// board family is FD300), on .xlcd files made here; run under Xvfb.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LiveCustomEditor;
using LiveCustomEditorExample;
using Xunit;

namespace LiveCustomEditor.Tests
{
    public class LiveCustomEditorTests : IDisposable
    {
        const string Sample = "BoardType = FD300 Lite\nBoardNumber = 2\nIsOutput = 0\nInputLine = 1\nAudioLine = 2\nTransitionTime = 10\n" +
            "LeftOffset = 10\nTopOffset = 20\nRightOffset = 30\nBottomOffset = 40\nLeftCrop = 1\nTopCrop = 2\nRightCrop = 3\nBottomCrop = 4\nFromCurrentPosition = 1\n";
        /// <summary>
        /// Each instance gets its own temp folder, so files written by one test never meet
        /// another's; Dispose deletes it with everything inside.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "lce-" + Guid.NewGuid().ToString("N"));
        EditorForm _form;

        public LiveCustomEditorTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test; only tests that opened a form have one to
            // close, and its document is reset with NewFile(true) before Close and Dispose.
            if (_form != null) { _form.Editor.NewFile(true); _form.Close(); _form.Dispose(); }
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Writes the text into this test's folder and returns the full path, ready to pass to
        /// Open.
        /// </summary>
        string File(string name, string text)
        {
            string path = Path.Combine(_dir, name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        LiveSettingsCtrl Open(string path)
        {
            // The form is kept in _form so that Dispose and caption checks can reach it.
            _form = new EditorForm(path);
            _form.Show();
            // A condition that is already true makes Pump process exactly one round of messages
            // after Show.
            Pump(() => true);
            return _form.Editor;
        }

        // Mono's DoEvents does not raise Application.Idle, which the caption's draft mark waits for: raise it as its message loop does.
        static readonly MethodInfo RaiseIdle = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("RaiseIdle", BindingFlags.Static | BindingFlags.NonPublic);

        static void Pump(Func<bool> done)
        {
            // The do-while body runs at least once. Pump does not fail when the 10 seconds run
            // out; it just returns, and the caller's next assertion reports the failure.
            DateTime end = DateTime.Now.AddSeconds(10);
            do { Application.DoEvents(); RaiseIdle.Invoke(null, new object[] { EventArgs.Empty }); Thread.Sleep(10); } while (!done() && DateTime.Now < end);
        }

        static T Find<T>(Control parent, Func<T, bool> match = null) where T : Control
        {
            // Searches depth first in Controls order and returns the first match; the parent
            // itself is never tested, and null means nothing below it matched.
            foreach (Control c in parent.Controls)
            {
                T found = c as T;
                if (found != null && (match == null || match(found))) return found;
                found = Find(c, match);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>The grid's row of the property shown as <paramref name="label"/>.</summary>
        static GridItem Row(LiveSettingsCtrl editor, string label)
        {
            // Climbs from the selected row to the grid's root, then searches the top-level rows
            // and one level of their children for the label; First throws if no row carries it.
            GridItem item = Find<PropertyGrid>(editor).SelectedGridItem;
            while (item.Parent != null) item = item.Parent;
            return item.GridItems.Cast<GridItem>().SelectMany(i => new[] { i }.Concat(i.GridItems.Cast<GridItem>())).First(i => i.Label == label);
        }

        static string Shown(LiveSettingsCtrl editor, string label)
        {
            GridItem row = Row(editor, label);
            // Gets the display text from the property's own converter, passing the row as its
            // context just as the grid does.
            return row.PropertyDescriptor.Converter.ConvertToString((ITypeDescriptorContext)row, row.Value);
        }

        static string[] Offered(LiveSettingsCtrl editor, string label)
        {
            GridItem row = Row(editor, label);
            TypeConverter conv = row.PropertyDescriptor.Converter;
            // Returns the converter's standard values for that row as text, in the converter's
            // order; these are the drop-down choices the grid offers.
            return conv.GetStandardValues((ITypeDescriptorContext)row).Cast<object>().Select(v => conv.ConvertToString((ITypeDescriptorContext)row, v)).ToArray();
        }

        static void Set(LiveSettingsCtrl editor, string label, object value)
        {
            // Writes through the property descriptor onto the grid's selected object without the
            // grid's editing UI; a value the property refuses throws straight to the caller.
            Row(editor, label).PropertyDescriptor.SetValue(Find<PropertyGrid>(editor).SelectedObject, value);
        }

        static string Text(LiveSettingsCtrl editor)
        {
            string text;
            // This is the serialised settings text, the same text a save writes to the file.
            SettingsTools.WriteLiveSettingsToString(editor, out text);
            return text;
        }

        [Fact]
        public void OpenShowsEveryValueOfTheFile()
        {
            LiveSettingsCtrl editor = Open(File("a.xlcd", Sample));
            Assert.Equal("FD300 Lite", Shown(editor, "Board Type"));
            Assert.Equal("2", Shown(editor, "Board Number"));
            Assert.Equal("Input", Shown(editor, "Video Source"));
            Assert.Equal("First Input", Shown(editor, "Video Lines"));
            Assert.Equal("Line 2", Shown(editor, "Audio Line Numbers"));
            Assert.Equal("10", Shown(editor, "Transition Time"));
            Assert.Equal("10, 20, 30, 40", Shown(editor, "Offsets"));
            Assert.Equal("1, 2, 3, 4", Shown(editor, "Crops"));
            Assert.Equal("Current Position from the Region from which Transition onto the Layout may be started.", Shown(editor, "Transition From"));
            // Writing the settings back reproduces the sample exactly, with the platform's line
            // ends in place of \n.
            Assert.Equal(Sample.Replace("\n", Environment.NewLine), Text(editor));
        }

        [Fact]
        public void AFileThatCannotBeOpenedIsReportedAndLeavesAnUntitledDocument()
        {
            string path = Path.Combine(_dir, "missing.xlcd");
            using (ModalAnswer answer = new ModalAnswer(DialogResult.OK))
            {
                // The box raised while opening must name the missing path.
                Open(path);
                Assert.Contains(path, answer.All);
            }
            // The caption is refreshed after the box is closed, so the form is pumped until it
            // reads Untitled.
            Pump(() => _form.Text == "Live settings - Untitled");
            Assert.Equal("Live settings - Untitled", _form.Text);
        }

        [Fact]
        public void LinesWithErrorsAreReportedWithTheirNumberAndMessage()
        {
            LiveSettingsCtrl editor = Open(null);
            string error;
            new LiveSettings(editor).LoadFromText(new StringReader("BoardNumber = 2\nTransitionTime = ten\nBoardType = Other\n"), out error);
            string[] lines = error.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            string message = null;
            // The expected message is taken from int.Parse itself, so the check holds whatever
            // language the runtime reports in.
            try { int.Parse("ten"); } catch (FormatException e) { message = e.Message; }
            Assert.Equal("Line 2  in XML file contais the error " + message, lines[0]);
            Assert.Equal("Line 3  in XML file contais the error Board Type property can't be loaded.", lines[1]);
        }

        [Fact]
        public void ListsComeFromTheBoardsOfTheRegionsFamily()
        {
            LiveSettingsCtrl editor = Open(File("a.xlcd", Sample));
            // With the file's board type, only boards 1 and 2 and two video lines are offered.
            Assert.Equal(new[] { "FD300", "FD300 Lite" }, Offered(editor, "Board Type"));
            Assert.Equal(new[] { "1", "2" }, Offered(editor, "Board Number"));
            Assert.Equal(new[] { "Current Input", "First Input" }, Offered(editor, "Video Lines"));
            // Index 0 selects the first board type, which widens the lists to four boards, three
            // video lines and three audio lines.
            Set(editor, "Board Type", 0);
            Assert.Equal(new[] { "1", "2", "3", "4" }, Offered(editor, "Board Number"));
            Assert.Equal(new[] { "Current Input", "First Input", "Second Input" }, Offered(editor, "Video Lines"));
            Assert.Equal(new[] { "Line 1", "Line 2", "Line 3" }, Offered(editor, "Audio Line Numbers"));
            // Video Source 1 is Program, and the video line list then offers Program alone.
            Set(editor, "Video Source", 1);
            Assert.Equal(new[] { "Input", "Program" }, Offered(editor, "Video Source"));
            Assert.Equal(new[] { "Program" }, Offered(editor, "Video Lines"));
        }

        [Fact]
        public void OffsetsChangeInTheGridAndOnTheDrawing()
        {
            LiveSettingsCtrl editor = Open(File("a.xlcd", Sample));
            var drawing = Find<LiveSettingsControl.DrawingCtrl>(editor);
            Set(editor, "Offsets", Row(editor, "Offsets").PropertyDescriptor.Converter.ConvertFromString("5, 6, 7, 8"));
            // With offsets 5, 6, 7, 8 the destination is (45, 36)-(673, 502), which places the
            // region at (40, 30)-(680, 510), 640 by 480.
            Assert.Equal(Rectangle.FromLTRB(45, 36, 673, 502), drawing.DestinationRectangle);
            // offsets that leave the region are refused
            Assert.ThrowsAny<Exception>(() => Set(editor, "Offsets", Row(editor, "Offsets").PropertyDescriptor.Converter.ConvertFromString("600, 0, 100, 0")));
            Assert.Equal("5, 6, 7, 8", Shown(editor, "Offsets"));
            // drag the destination by its middle 3 right and 2 down, then draw a new one from outside it (42, 32) to (300, 200)
            Drag(drawing, new Point(359, 269), new Point(362, 271));
            // Moving (45, 36)-(673, 502) by 3 and 2 gives (48, 38)-(676, 504): left 48-40=8, top
            // 38-30=8, right 680-676=4, bottom 510-504=6.
            Assert.Equal("8, 8, 4, 6", Shown(editor, "Offsets"));
            Drag(drawing, new Point(42, 32), new Point(300, 200));
            // The new destination (42, 32)-(300, 200) gives left 2, top 2, right 680-300=380 and
            // bottom 510-200=310.
            Assert.Equal("2, 2, 380, 310", Shown(editor, "Offsets"));
            Assert.Equal(Rectangle.FromLTRB(42, 32, 300, 200), drawing.DestinationRectangle);
        }

        [Fact]
        public void SaveMarksTheCaptionAndReopensWithTheSameValues()
        {
            string path = File("a.xlcd", Sample);
            LiveSettingsCtrl editor = Open(path);
            // The caption changes only on idle, so every caption check pumps first.
            Pump(() => _form.Text == "Live settings - a.xlcd");
            Assert.Equal("Live settings - a.xlcd", _form.Text);
            Set(editor, "Audio Line Numbers", 0);
            Set(editor, "Transition Time", 25);
            Pump(() => _form.Text.EndsWith(" *"));
            Assert.Equal("Live settings - a.xlcd *", _form.Text);
            Assert.True(editor.Save());
            Pump(() => !_form.Text.EndsWith(" *"));
            Assert.Equal("Live settings - a.xlcd", _form.Text);
            string saved = Text(editor);
            Assert.Equal(saved, System.IO.File.ReadAllText(path));
            // Audio line index 0 leaves the AudioLine key out of the saved text.
            Assert.DoesNotContain("AudioLine", saved);
            Set(editor, "Audio Line Numbers", 1);
            editor.Save();
            _form.Close();
            editor = Open(path);
            Assert.Equal("Line 2", Shown(editor, "Audio Line Numbers"));
            Assert.Equal("25", Shown(editor, "Transition Time"));
        }

        [Fact]
        public void NewStartsUntitledAndSaveAsOpensItsDialog()
        {
            LiveSettingsCtrl editor = Open(File("a.xlcd", Sample));
            // NewFile(false) resets the values to the first board type and zero offsets.
            editor.NewFile(false);
            Pump(() => _form.Text == "Live settings - Untitled");
            Assert.Equal("Live settings - Untitled", _form.Text);
            Assert.Equal("FD300", Shown(editor, "Board Type"));
            Assert.Equal("0, 0, 0, 0", Shown(editor, "Offsets"));
            // Save of an untitled file goes through Save As: its dialog opens, and is cancelled here
            string dialog = null;
            // Save blocks inside the modal Save As dialog, so a WinForms timer on the same message
            // loop looks every 200 ms for another visible form. It records that form's caption and
            // closes it, which makes Save return false.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form open = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != _form && f.Visible);
                if (open != null) { timer.Stop(); dialog = open.Text; open.Close(); }
            };
            timer.Start();
            Assert.False(editor.Save());
            timer.Dispose();
            Assert.Equal("Save As", dialog);
        }

        [Fact]
        public void PreviewRunsFromSourceToDestinationAndStops()
        {
            LiveSettingsCtrl editor = Open(File("a.xlcd", Sample));
            TextBox frame = Find<TextBox>(editor, t => t.Name == "tbCurrentFrameView");
            TrackBar slider = Find<TrackBar>(editor);
            // The slider's maximum equals the file's TransitionTime of 10.
            Assert.Equal(10, slider.Maximum);
            Find<Button>(editor, b => b.Text == "Run").PerformClick();
            // The grid is disabled as soon as the run starts; the form is then pumped until frame
            // 10 is shown and the slider is enabled.
            Assert.False(Find<PropertyGrid>(editor).Enabled);
            Pump(() => frame.Text == "10" && slider.Enabled);
            Assert.Equal("10", frame.Text);
            Assert.True(slider.Enabled);
            // Setting the slider shows that frame number at once, without pumping.
            slider.Value = 4;
            Assert.Equal("4", frame.Text);
            // A run from a moved slider still begins before frame 0, so that frame is painted too.
            Find<Button>(editor, b => b.Text == "Run").PerformClick();
            // CurrentFrame is non-public, so it is read through reflection.
            Assert.Equal(-1, typeof(LiveSettingsCtrl).GetProperty("CurrentFrame", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor));
            Find<Button>(editor, b => b.Text == "Stop").PerformClick();
            // Stop brings the frame display back to 0 and enables the grid again.
            Assert.Equal("0", frame.Text);
            Assert.True(Find<PropertyGrid>(editor).Enabled);
        }

        static void Drag(Control c, Point from, Point to)
        {
            // Calls the protected OnMouseDown, OnMouseMove and OnMouseUp through reflection with
            // the left button: down at from, a single move to to, and up at to.
            foreach (var step in new[] { Tuple.Create("OnMouseDown", from), Tuple.Create("OnMouseMove", to), Tuple.Create("OnMouseUp", to) })
                typeof(Control).GetMethod(step.Item1, BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, step.Item2.X, step.Item2.Y, 0) });
        }
    }
}
