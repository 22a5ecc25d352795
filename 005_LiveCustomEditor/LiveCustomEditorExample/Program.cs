using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using LiveCustomEditor;
using PritaRo;
using TitleElements;

namespace LiveCustomEditorExample
{
    /// <summary>
    /// The host's part of LiveSettingsCtrl, as a title element's property editor does it: a form holding the
    /// control for a region of a stand-in element, on the live-settings file (*.xlcd) given on the command line.
    /// </summary>
    public class EditorForm : Form
    {
        public readonly LiveSettingsCtrl Editor = new LiveSettingsCtrl();

        public EditorForm(string fileName)
        {
            Text = "Live settings";
            ClientSize = new Size(1000, 705);
            // A 720x576 project with one title object, and in it the region of a picture element.
            HostProject project = new HostProject();
            TitleRegionBase region = new TitleRegionBase(true, new HostObject(project), typeof(PictureElement).GUID, new Rectangle(40, 30, 640, 480));

            ToolStrip tools = new ToolStrip();
            tools.Items.Add("New", null, (s, e) => Editor.NewFile(false));
            tools.Items.Add("Open", null, (s, e) => Editor.Open());
            tools.Items.Add("Save", null, (s, e) => Editor.Save());
            tools.Items.Add("Save As", null, (s, e) => Editor.SaveAs());
            Editor.Dock = DockStyle.Fill;
            Controls.Add(Editor);
            Controls.Add(tools);

            Editor.SetLayout(project.ScreenSize, region.Rect);
            Editor.TitleRegion = region;
            Editor.PropertyIndex = PictureElement.FileNameIndex;
            if (string.IsNullOrEmpty(fileName))
                Editor.NewFile(true);
            else
                try
                {
                    Editor.Value = Path.GetFullPath(fileName);
                }
                catch (Exception ex)
                {
                    // A failed open is the host's to report: the message, then an untitled document.
                    MessageBox.Show(ex.Message, Text);
                    Editor.NewFile(true);
                }
            FormClosing += (s, e) => e.Cancel = !Editor.EnsureCanContinue();
        }

        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new EditorForm(args.Length > 0 ? args[0] : null));
        }
    }

    class HostProject : TitleProjectBase
    {
        protected override TitleObjectBase DeserializeTitleObject(XmlTextReader reader)
        {
            throw new NotSupportedException();
        }
    }

    class HostObject : TitleObjectBase
    {
        public HostObject(TitleProjectBase parent)
            : base(parent)
        {
        }

        protected override TitleRegionBase DeserializeRegion(XmlTextReader reader)
        {
            throw new NotSupportedException();
        }
    }
}
