/*
 * Base of the editor's docked tool windows (tree, element types, property grid): a dock content
 * that knows the project it works on.
 */
using WeifenLuo.WinFormsUI.Docking;

namespace TitleEditorCS
{
    public class ToolWindow : DockContent
    {
        public ToolWindow()
        {
            DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom;
            HideOnClose = true;
        }

        /// <summary>The project the window shows and edits; MainForm sets it.</summary>
        public TitleProjectDesign Project { get; set; }
    }
}
