namespace TitleEditorCS
{
    partial class TreeForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TreeForm));
            this.objectsToolStrip = new System.Windows.Forms.ToolStrip();
            this.newObjectToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.treeDeleteObjectToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.treeMoveUpToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.treeMoveDownToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            this.treeLoadTaskToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.treeSaveTaskToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.createScriptToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.treeViewMS1 = new ExtendedInterface.Windows.Forms.TreeViewMS();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.createNewTitleObjectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveUpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveDownToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.loadTaskToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveTaskAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importObjectTemplateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportObjectTemplateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateScriptToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imageListEye = new System.Windows.Forms.ImageList(this.components);
            this.objectsToolStrip.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // objectsToolStrip
            // 
            this.objectsToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.objectsToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newObjectToolStripButton,
            this.treeDeleteObjectToolStripButton,
            this.toolStripSeparator12,
            this.treeMoveUpToolStripButton,
            this.treeMoveDownToolStripButton,
            this.toolStripSeparator13,
            this.treeLoadTaskToolStripButton,
            this.treeSaveTaskToolStripButton,
            this.createScriptToolStripButton});
            resources.ApplyResources(this.objectsToolStrip, "objectsToolStrip");
            this.objectsToolStrip.Name = "objectsToolStrip";
            // 
            // newObjectToolStripButton
            // 
            this.newObjectToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.newObjectToolStripButton.Image = global::TitleEditorCS.Properties.Resources.AddObjectHS;
            resources.ApplyResources(this.newObjectToolStripButton, "newObjectToolStripButton");
            this.newObjectToolStripButton.Name = "newObjectToolStripButton";
            this.newObjectToolStripButton.Click += new System.EventHandler(this.miNewGroup_Click);
            // 
            // treeDeleteObjectToolStripButton
            // 
            this.treeDeleteObjectToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.treeDeleteObjectToolStripButton.Image = global::TitleEditorCS.Properties.Resources.DeleteHS;
            resources.ApplyResources(this.treeDeleteObjectToolStripButton, "treeDeleteObjectToolStripButton");
            this.treeDeleteObjectToolStripButton.Name = "treeDeleteObjectToolStripButton";
            this.treeDeleteObjectToolStripButton.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            resources.ApplyResources(this.toolStripSeparator12, "toolStripSeparator12");
            // 
            // treeMoveUpToolStripButton
            // 
            this.treeMoveUpToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.treeMoveUpToolStripButton.Image = global::TitleEditorCS.Properties.Resources.FillUpHS;
            resources.ApplyResources(this.treeMoveUpToolStripButton, "treeMoveUpToolStripButton");
            this.treeMoveUpToolStripButton.Name = "treeMoveUpToolStripButton";
            this.treeMoveUpToolStripButton.Click += new System.EventHandler(this.miMoveUp_Click);
            // 
            // treeMoveDownToolStripButton
            // 
            this.treeMoveDownToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.treeMoveDownToolStripButton.Image = global::TitleEditorCS.Properties.Resources.FillDownHS;
            resources.ApplyResources(this.treeMoveDownToolStripButton, "treeMoveDownToolStripButton");
            this.treeMoveDownToolStripButton.Name = "treeMoveDownToolStripButton";
            this.treeMoveDownToolStripButton.Click += new System.EventHandler(this.miMoveDown_Click);
            // 
            // toolStripSeparator13
            // 
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            resources.ApplyResources(this.toolStripSeparator13, "toolStripSeparator13");
            // 
            // treeLoadTaskToolStripButton
            // 
            this.treeLoadTaskToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.treeLoadTaskToolStripButton.Image = global::TitleEditorCS.Properties.Resources.openTsk;
            resources.ApplyResources(this.treeLoadTaskToolStripButton, "treeLoadTaskToolStripButton");
            this.treeLoadTaskToolStripButton.Name = "treeLoadTaskToolStripButton";
            this.treeLoadTaskToolStripButton.Click += new System.EventHandler(this.miLoadTask_Click);
            // 
            // treeSaveTaskToolStripButton
            // 
            this.treeSaveTaskToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.treeSaveTaskToolStripButton.Image = global::TitleEditorCS.Properties.Resources.saveTsk;
            resources.ApplyResources(this.treeSaveTaskToolStripButton, "treeSaveTaskToolStripButton");
            this.treeSaveTaskToolStripButton.Name = "treeSaveTaskToolStripButton";
            this.treeSaveTaskToolStripButton.Click += new System.EventHandler(this.miSaveTask_Click);
            // 
            // createScriptToolStripButton
            // 
            this.createScriptToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.createScriptToolStripButton.Image = global::TitleEditorCS.Properties.Resources.NewDocumentHS;
            this.createScriptToolStripButton.Name = "createScriptToolStripButton";
            resources.ApplyResources(this.createScriptToolStripButton, "createScriptToolStripButton");
            this.createScriptToolStripButton.Click += new System.EventHandler(this.createScriptToolStripButton_Click);
            // 
            // treeViewMS1
            // 
            this.treeViewMS1.AllowDrop = true;
            this.treeViewMS1.CausesValidation = false;
            this.treeViewMS1.ContextMenuStrip = this.contextMenuStrip1;
            resources.ApplyResources(this.treeViewMS1, "treeViewMS1");
            this.treeViewMS1.HideSelection = false;
            this.treeViewMS1.LabelEdit = true;
            this.treeViewMS1.Name = "treeViewMS1";
            this.treeViewMS1.SelectedNodes = ((System.Collections.ArrayList)(resources.GetObject("treeViewMS1.SelectedNodes")));
            this.treeViewMS1.Selecting = false;
            this.treeViewMS1.ShowNodeToolTips = true;
            this.treeViewMS1.StateImageList = this.imageListEye;
            this.treeViewMS1.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeView1_BeforeLabelEdit);
            this.treeViewMS1.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeView1_AfterLabelEdit);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.createNewTitleObjectToolStripMenuItem,
            this.moveUpToolStripMenuItem,
            this.moveDownToolStripMenuItem,
            this.toolStripSeparator1,
            this.cutToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.toolStripSeparator2,
            this.selectAllToolStripMenuItem,
            this.toolStripSeparator3,
            this.loadTaskToolStripMenuItem,
            this.saveTaskAsToolStripMenuItem,
            this.importObjectTemplateToolStripMenuItem,
            this.exportObjectTemplateToolStripMenuItem,
            this.updateScriptToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // createNewTitleObjectToolStripMenuItem
            // 
            this.createNewTitleObjectToolStripMenuItem.Image = global::TitleEditorCS.Properties.Resources.AddObjectHS;
            this.createNewTitleObjectToolStripMenuItem.Name = "createNewTitleObjectToolStripMenuItem";
            resources.ApplyResources(this.createNewTitleObjectToolStripMenuItem, "createNewTitleObjectToolStripMenuItem");
            this.createNewTitleObjectToolStripMenuItem.Click += new System.EventHandler(this.miNewGroup_Click);
            // 
            // moveUpToolStripMenuItem
            // 
            this.moveUpToolStripMenuItem.Image = global::TitleEditorCS.Properties.Resources.FillUpHS;
            this.moveUpToolStripMenuItem.Name = "moveUpToolStripMenuItem";
            resources.ApplyResources(this.moveUpToolStripMenuItem, "moveUpToolStripMenuItem");
            this.moveUpToolStripMenuItem.Click += new System.EventHandler(this.miMoveUp_Click);
            // 
            // moveDownToolStripMenuItem
            // 
            this.moveDownToolStripMenuItem.Image = global::TitleEditorCS.Properties.Resources.FillDownHS;
            this.moveDownToolStripMenuItem.Name = "moveDownToolStripMenuItem";
            resources.ApplyResources(this.moveDownToolStripMenuItem, "moveDownToolStripMenuItem");
            this.moveDownToolStripMenuItem.Click += new System.EventHandler(this.miMoveDown_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // cutToolStripMenuItem
            // 
            this.cutToolStripMenuItem.Image = global::TitleEditorCS.Properties.Resources.CutHS;
            this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            resources.ApplyResources(this.cutToolStripMenuItem, "cutToolStripMenuItem");
            this.cutToolStripMenuItem.Click += new System.EventHandler(this.cutToolStripMenuItem_Click);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Image = global::TitleEditorCS.Properties.Resources.CopyHS;
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Image = global::TitleEditorCS.Properties.Resources.DeleteHS;
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // selectAllToolStripMenuItem
            // 
            this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            resources.ApplyResources(this.selectAllToolStripMenuItem, "selectAllToolStripMenuItem");
            this.selectAllToolStripMenuItem.Click += new System.EventHandler(this.selectAllToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // loadTaskToolStripMenuItem
            // 
            this.loadTaskToolStripMenuItem.Image = global::TitleEditorCS.Properties.Resources.openTsk;
            resources.ApplyResources(this.loadTaskToolStripMenuItem, "loadTaskToolStripMenuItem");
            this.loadTaskToolStripMenuItem.Name = "loadTaskToolStripMenuItem";
            this.loadTaskToolStripMenuItem.Click += new System.EventHandler(this.miLoadTask_Click);
            // 
            // saveTaskAsToolStripMenuItem
            // 
            this.saveTaskAsToolStripMenuItem.Image = global::TitleEditorCS.Properties.Resources.SaveAsWebPageHS;
            this.saveTaskAsToolStripMenuItem.Name = "saveTaskAsToolStripMenuItem";
            resources.ApplyResources(this.saveTaskAsToolStripMenuItem, "saveTaskAsToolStripMenuItem");
            this.saveTaskAsToolStripMenuItem.Click += new System.EventHandler(this.miSaveTask_Click);
            // 
            // importObjectTemplateToolStripMenuItem
            // 
            this.importObjectTemplateToolStripMenuItem.Name = "importObjectTemplateToolStripMenuItem";
            resources.ApplyResources(this.importObjectTemplateToolStripMenuItem, "importObjectTemplateToolStripMenuItem");
            this.importObjectTemplateToolStripMenuItem.Click += new System.EventHandler(this.importObjectTemplateToolStripMenuItem_Click);
            // 
            // exportObjectTemplateToolStripMenuItem
            // 
            this.exportObjectTemplateToolStripMenuItem.Name = "exportObjectTemplateToolStripMenuItem";
            resources.ApplyResources(this.exportObjectTemplateToolStripMenuItem, "exportObjectTemplateToolStripMenuItem");
            this.exportObjectTemplateToolStripMenuItem.Click += new System.EventHandler(this.exportObjectTemplateToolStripMenuItem_Click);
            // 
            // updateScriptToolStripMenuItem
            // 
            this.updateScriptToolStripMenuItem.Name = "updateScriptToolStripMenuItem";
            resources.ApplyResources(this.updateScriptToolStripMenuItem, "updateScriptToolStripMenuItem");
            this.updateScriptToolStripMenuItem.Click += new System.EventHandler(this.updateScriptToolStripMenuItem_Click);
            // 
            // imageListEye
            // 
            this.imageListEye.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListEye.ImageStream")));
            this.imageListEye.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListEye.Images.SetKeyName(0, "EyeClosed16.bmp");
            this.imageListEye.Images.SetKeyName(1, "Eye16.bmp");
            //
            // TreeForm
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.treeViewMS1);
            this.Controls.Add(this.objectsToolStrip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "TreeForm";
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockLeft;
            this.objectsToolStrip.ResumeLayout(false);
            this.objectsToolStrip.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
