/*
 * Shows script compile errors in a bottom-docked tool window, with one error list per script IDE
 * window. The errors dictionary and the combo box items are kept in step: AddIde, AddError and
 * RemoveIde update both, and the other methods check the combo box before touching the dictionary.
 * AddError records a VsaErrorEx, selects its IDE and redraws the list. Changing the selection also
 * refills the list through FillErrorList, and double-clicking an entry asks the owning
 * ScriptIDEForm to scroll to that error.
 */
using WeifenLuo.WinFormsUI.Docking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.JScript.Vsa;
using Alsing.SourceCode;

namespace TitleEditorCS.Scripting
{
	public class ScriptOutputForm : ToolWindow
	{
        /// <summary>
        /// Holds the errors for each IDE, keyed by the same ScriptIDEForm objects that the combo
        /// box holds. Every method here that adds or removes a combo item does the same to this
        /// dictionary.
        /// </summary>
        private Dictionary<ScriptIDEForm, List<VsaErrorEx>> errors = new Dictionary<ScriptIDEForm, List<VsaErrorEx>>();

        #region Component Designer generated code
        
        // Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxName;
        private System.Windows.Forms.ToolStripButton toolStripButtonClear;
        private System.Windows.Forms.ListBox listBox1;
        
        #endregion
        
        public ScriptOutputForm() : base()
        {
            InitializeComponent();
        }

        internal void AddIde(ScriptIDEForm ide)
        {
            // A duplicate IDE throws instead of being ignored. The combo box test stands in for
            // the dictionary key test, since both are always added together.
            if (toolStripComboBoxName.Items.Contains(ide))
                throw new Exception("Script Ide with name:'" + ide + " already exist");

            int index = toolStripComboBoxName.Items.Add(ide);

            errors.Add(ide, new List<VsaErrorEx>());
        }
        
        internal void RemoveIde(ScriptIDEForm ide)
        {
            if (!toolStripComboBoxName.Items.Contains(ide))
                return;

            toolStripComboBoxName.Items.Remove(ide);
            errors.Remove(ide);
        }

        internal void RefreshIde(ScriptIDEForm ide)
        {
            if (!toolStripComboBoxName.Items.Contains(ide))
                return;

            // This only repaints, so the combo box redraws each IDE's ToString text. The stored
            // error lists are untouched.
            toolStripComboBoxName.Invalidate();
            this.Refresh();
        }

        internal void AddError(ScriptIDEForm ide, IJSVsaError iVsaError, Word word)
        {
            List<VsaErrorEx> list = null;
  
            int indexToolStripCombo = 0;
          
            // An IDE not yet registered is added here on the fly, so errors can arrive without a
            // prior AddIde call.
            if (toolStripComboBoxName.Items.Contains(ide))
            {
                indexToolStripCombo = toolStripComboBoxName.Items.IndexOf(ide);
                list = errors[ide];
            }
            else
            {
                list = new List<VsaErrorEx>();
                indexToolStripCombo = toolStripComboBoxName.Items.Add(ide);
                errors.Add(ide, list);
                listBox1.HorizontalExtent = 0;
            }

            VsaErrorEx vsaErrorEx = new VsaErrorEx(iVsaError, word);

            list.Add(vsaErrorEx);

            // Setting SelectedIndex raises SelectedIndexChanged, which refills the list only when
            // the index actually changes. The explicit FillErrorList call covers the case where
            // this IDE was already selected and no event fires.
            toolStripComboBoxName.SelectedIndex = indexToolStripCombo;
            this.FillErrorList(ide);

        }

        private void toolStripComboBoxName_SelectedIndexChanged(object sender, EventArgs e)
        {
            ScriptIDEForm ide = (ScriptIDEForm)toolStripComboBoxName.SelectedItem;
            FillErrorList(ide);
        }

        public void SelectIde(ScriptIDEForm ide)
        {
            if (toolStripComboBoxName.Items.Contains(ide))
            {
                int index = toolStripComboBoxName.Items.IndexOf(ide);
                toolStripComboBoxName.SelectedIndex = index;
            }
        }

        public void FillErrorList(ScriptIDEForm ide)
        {
            // The ide must be registered, because the Dictionary indexer throws
            // KeyNotFoundException for an unknown key.
            List<VsaErrorEx> list = errors[ide];
            if (list != null)
            {
                listBox1.Items.Clear();
                listBox1.HorizontalExtent = 0;

                // Each item is measured in the list's font, and HorizontalExtent is set to the
                // widest. For example, items 180 and 240 pixels wide give 240, so the list can
                // scroll far enough to show the longest message.
                Graphics g = listBox1.CreateGraphics();
                int numPixels = 0;
                foreach (VsaErrorEx vsaErrorEx in list)
                {
                    listBox1.Items.Add(vsaErrorEx);
                    int width = (int)g.MeasureString(vsaErrorEx.ToString(), listBox1.Font).Width;
                    numPixels = Math.Max(width,numPixels) ;
                }

                g.Dispose();
                listBox1.HorizontalExtent = numPixels;
            }
        }

        internal void ClearErrors(ScriptIDEForm ide)
        {
            List<VsaErrorEx> list = null;

            int indexToolStripCombo = 0;
            // The visible list is cleared only when the cleared IDE is the selected one. Otherwise
            // only its stored list is emptied, and it shows empty the next time that IDE is
            // selected.
            int indexCurrent = toolStripComboBoxName.SelectedIndex;

            if (toolStripComboBoxName.Items.Contains(ide))
            {
                indexToolStripCombo = toolStripComboBoxName.Items.IndexOf(ide);
                list = errors[ide];
                list.Clear();

                if (indexCurrent == indexToolStripCombo)
                {
                    listBox1.Items.Clear();
                    listBox1.HorizontalExtent = 0;

                }

            }
        }

        private void listBox1_DoubleClick(object sender, EventArgs e)
        {
            ScriptIDEForm ide = (ScriptIDEForm)toolStripComboBoxName.SelectedItem;
            VsaErrorEx vsaErrorEx = listBox1.SelectedItem as VsaErrorEx;

            if (vsaErrorEx != null)
            {
                ide.ScrollIntoError(vsaErrorEx.Word, vsaErrorEx.Error.Line, vsaErrorEx.Error.StartColumn,
                                    vsaErrorEx.Error.EndColumn, vsaErrorEx.Error.Description);
            }

        }

        /// <summary>
        /// Returns the live list, so any changes the caller makes show up here on the next
        /// FillErrorList. A null result means the IDE is not registered.
        /// </summary>
        internal List<VsaErrorEx> GetErrors(ScriptIDEForm ide)
        {
            List<VsaErrorEx> list = null;

            if (toolStripComboBoxName.Items.Contains(ide))
            {
                list = errors[ide];
            }

            return list;
        }

        internal void CompileBegin(ScriptIDEForm ide)
        {
        }

        internal void CompileEnd(ScriptIDEForm ide)
        {
        }

        private void toolStripButtonClear_Click(object sender, EventArgs e)
        {

            ScriptIDEForm ide = (ScriptIDEForm)toolStripComboBoxName.SelectedItem;
            ClearErrors(ide);

        }

        #region Cleaning up

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

        #region Designer generated code
        /// <summary>
        /// This routine is called as part of the designer initialization process.
        /// Don't make any changes to this method using the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScriptOutputForm));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripComboBoxName = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripButtonClear = new System.Windows.Forms.ToolStripButton();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.toolStripComboBoxName,
            this.toolStripButtonClear});
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Name = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            resources.ApplyResources(this.toolStripLabel1, "toolStripLabel1");
            // 
            // toolStripComboBoxName
            // 
            this.toolStripComboBoxName.AutoToolTip = true;
            this.toolStripComboBoxName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBoxName.Name = "toolStripComboBoxName";
            resources.ApplyResources(this.toolStripComboBoxName, "toolStripComboBoxName");
            this.toolStripComboBoxName.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBoxName_SelectedIndexChanged);
            // 
            // toolStripButtonClear
            // 
            this.toolStripButtonClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonClear.Image = global::TitleEditorCS.Properties.Resources.ClearAllHS;
            resources.ApplyResources(this.toolStripButtonClear, "toolStripButtonClear");
            this.toolStripButtonClear.Name = "toolStripButtonClear";
            this.toolStripButtonClear.Click += new System.EventHandler(this.toolStripButtonClear_Click);
            // 
            // listBox1
            // 
            resources.ApplyResources(this.listBox1, "listBox1");
            this.listBox1.Name = "listBox1";
            this.listBox1.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBox1.DoubleClick += new System.EventHandler(this.listBox1_DoubleClick);
            // 
            // ScriptOutputForm
            // 
            this.AllowEndUserDocking = false;
            this.AutoHidePortion = 0.3D;
            resources.ApplyResources(this, "$this");
            this.CloseButton = false;
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.toolStrip1);
            this.DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom;
            this.Name = "ScriptOutputForm";
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockBottom;
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

    }

    /// <summary>
    /// Pairs a script engine error with the editor Word it refers to. ToString produces the text
    /// shown in the list box and measured for its width.
    /// </summary>
    class VsaErrorEx
    {
        public IJSVsaError Error { get; private set; }
        public Word Word { get; private set; }

        public VsaErrorEx(IJSVsaError iVsaError, Word word)
        {
            Error = iVsaError;
            Word = word;
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendFormat("{0}(Line:{1} Col:{2}): {3}: ",
                            Error.SourceItem != null ? Error.SourceItem.Name : Error.LineText, Error.Line,
                            Error.StartColumn, Error.Severity > 0 ? Properties.Resources.VsaSeverityWarning : Properties.Resources.VsaSeverityError);

            sb.Append(Error.Description);

            return sb.ToString();
        }


    }

}
