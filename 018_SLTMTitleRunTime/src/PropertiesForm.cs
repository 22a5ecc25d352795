/*
 * Edits the properties of a title object's regions in a tabbed dialog. The constructor builds one
 * EditBag and one PropertyGrid tab for each region in title.Items and copies the region's
 * PropertySpec objects into the bag. The grids read and write through the bag, which shows a
 * pending value where there is one and the spec's own value otherwise, so no region changes while
 * the user edits. OK applies every bag in turn and closes with DialogResult.OK; Cancel, the form's
 * CancelButton, applies nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using ExtendedInterface.Windows.Forms;
using PritaRo;
using PritaRo.TitleProperties;

namespace SLTMTitleRunTime
{
    /// <summary>
    /// The property window of a title object: one page per region, a property grid of the region's
    /// properties. Changes are kept in the window until OK applies them to the regions.
    /// </summary>
    public class PropertiesForm : Form
    {
        private readonly TitleObject _title;
        /// <summary>
        /// One bag per tab, in the order of title.Items.
        /// </summary>
        private readonly List<EditBag> _bags = new List<EditBag>();
        private TabControl tabControl;
        private Button buttonOk;
        private Button buttonCancel;

        /// <summary>The specs of one region; the values set in the grid wait here until Apply.</summary>
        private class EditBag : PropertyBag
        {
            public readonly Dictionary<PropertySpec, object> Changes = new Dictionary<PropertySpec, object>();

            protected override void OnGetValue(PropertySpecEventArgs e)
            {
                object value;
                // Example: a property edited to 5 shows 5 in the grid, while its spec still holds
                // the old value until Apply.
                e.Value = Changes.TryGetValue(e.Property, out value) ? value : ((TitlePropertySpec)e.Property).Value;
            }

            protected override void OnSetValue(PropertySpecEventArgs e)
            {
                // Keyed by spec, so setting the same property twice keeps only the last value.
                Changes[e.Property] = e.Value;
            }

            public void Apply()
            {
                foreach (KeyValuePair<PropertySpec, object> change in Changes)
                    ((TitlePropertySpec)change.Key).Value = change.Value;
                // Cleared only after every value is written; if a setter throws, all changes stay
                // pending, including those already written.
                Changes.Clear();
            }
        }

        public PropertiesForm(TitleObject title)
        {
            _title = title;
            // Must run after _title is set, because the window title is formatted from
            // _title.Name, and before the loop, which needs tabControl.
            InitializeComponent();

            foreach (TitleRegionBase region in title.Items)
            {
                EditBag bag = new EditBag();
                // The region's own spec objects are added, so Apply writes straight into the
                // region's properties.
                foreach (PropertySpec spec in region.PropertyBag.Properties)
                    bag.Properties.Add(spec);
                _bags.Add(bag);

                PropertyGrid grid = new PropertyGrid();
                grid.Dock = DockStyle.Fill;
                grid.ToolbarVisible = false;
                grid.SelectedObject = bag;
                TabPage page = new TabPage(region.Name);
                page.Controls.Add(grid);
                tabControl.TabPages.Add(page);
            }
        }

        private void InitializeComponent()
        {
            tabControl = new TabControl();
            buttonOk = new Button();
            buttonCancel = new Button();
            FlowLayoutPanel buttons = new FlowLayoutPanel();

            tabControl.Dock = DockStyle.Fill;

            buttonOk.Text = Properties.Resources.OK;
            buttonOk.Click += buttonOk_Click;

            buttonCancel.Text = Properties.Resources.Cancel;
            buttonCancel.DialogResult = DialogResult.Cancel;

            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 36;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Controls.Add(buttonCancel);
            buttons.Controls.Add(buttonOk);

            ClientSize = new Size(370, 460);
            Controls.Add(tabControl);
            Controls.Add(buttons);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            Text = String.Format(Properties.Resources.PropertiesTitle, _title.Name);
        }

        /// <summary>Applies the changes to the regions and closes the window.</summary>
        internal void buttonOk_Click(object sender, EventArgs e)
        {
            try
            {
                // If any bag fails, the error is shown and the window stays open; the bags before
                // it have already been applied.
                foreach (EditBag bag in _bags)
                    bag.Apply();
            }
            catch (Exception ex)
            {
                Error.Show(ex, Text);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>Brings the window to the front, restoring it when minimized.</summary>
        public void SuperActivate()
        {
            // Restored first, because BringToFront and Activate do not restore a minimized window.
            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;
            Show();
            BringToFront();
            Activate();
        }
    }
}
