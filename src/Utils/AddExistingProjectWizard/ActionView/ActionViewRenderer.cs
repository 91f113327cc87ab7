/*
 * Provides an editable cell for the wizard's "Action" column. When editing starts, it reads the
 * row's configuration name from model column 0 and its ConfigAction from column 2, and opens a
 * ComboEditor listing the action's allowed texts. When that editor reports EditingDone, the
 * renderer raises Edited with the chosen text and the row path, and the View writes the choice
 * back. Editing is refused, by returning null, for non-editable cells and for actions that offer
 * no values.
 */
using System;
using Gtk;

using sol;
using sol.Types;

namespace solManager.Utils.AddExistingProjectWizard.ActionView
{
    public class ActionViewRenderer : CellRendererText
    {
        /// <summary>
        /// Carries the editor's result text and the tree path of the edited row, so the handler can
        /// find the row again in the store.
        /// </summary>
        public struct EditedArgs
        {
            public string NewText;
            public string Path;

            public EditedArgs(string text, string path)
            {
                NewText = text;
                Path = path;
            }
        }

        public delegate void EditedHandler(object sender, EditedArgs args);

        public ActionViewRenderer()
        {
        }

        public override CellEditable StartEditing(Gdk.Event evnt, Widget widget, string path, Gdk.Rectangle background_area, Gdk.Rectangle cell_area, CellRendererState flags)
        {
            if (!Editable) return null;       //returns if not editable
            
            TreeView treeview = (TreeView) widget;

            //calculates the absolut cell position
            int xWindow, yWindow;
            // cell_area comes relative to the tree's bin window; adding the window origin turns it
            // into screen coordinates before it is passed to the editor.
            treeview.BinWindow.GetOrigin(out xWindow, out yWindow);
            cell_area.X += xWindow; cell_area.Y += yWindow;
            
            TreeIter iter;
            treeview.Model.GetIter(out iter, new TreePath(path));
            string config = (string) treeview.Model.GetValue(iter, 0);
            // Column 2 holds the ConfigAction object itself, not a copy of its text, so its Values
            // reflect the mask set when the rows were filled.
            Controller.ConfigAction action = (Controller.ConfigAction) treeview.Model.GetValue(iter, 2);

            solManager.Workspace.Configs.Editors.Editor editor = null;
            
            string[] values = action.Values;
            
            // An empty Values array (mask 0) leaves editor null, so null is returned and no
            // editing takes place.
            if (values != null && values.Length > 0)
            {
                StringChoice cho = new StringChoice(values);
                editor = new solManager.Workspace.Configs.Editors.ComboEditor(cho, cell_area, config, this.Text);
            }

            if (editor != null)
            {
                // The path is stored on the editor because EditingDone only passes the sender, and
                // editor_EditingDone needs the path to report which row changed.
                editor.Path = path;
                editor.EditingDone += new EventHandler(editor_EditingDone);
                editor.Show();
                return editor;
            }
  
            return null;
        }

        public virtual event EditedHandler Edited;

        /// <summary>
        /// The sender is the editor that StartEditing subscribed, so its result and stored Path
        /// identify the new text and the row.
        /// </summary>
        private void editor_EditingDone(object sender, EventArgs e)
        {
            solManager.Workspace.Configs.Editors.Editor editor = sender as solManager.Workspace.Configs.Editors.Editor;

            if(Edited != null)
                Edited(this, new EditedArgs(editor.getResult(), editor.Path));
        }
    }
}
