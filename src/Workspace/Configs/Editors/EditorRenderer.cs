/*
 * Replaces the text renderer's inline editing in the properties tree with popup Editor windows
 * chosen by each property's type. It turns an editor's EditingDone into an Edited event that
 * carries the new text, the row path and whether the edit was cancelled.
 */
using System;
using Gtk;
using Gdk;

namespace solManager.Workspace.Configs.Editors
{
	public class EditorRenderer : CellRendererText
	{
		View view;

		public EditorRenderer(View view) : base()
		{
			this.view = view;
		}
		
		/// <summary>
		/// Creates an editor based on cell values
		/// </summary>
		public override CellEditable StartEditing(Gdk.Event evnt, Widget widget, string path, Gdk.Rectangle background_area, Gdk.Rectangle cell_area, Gtk.CellRendererState flags)
		{
			if (!Editable)
			{
				return null;
			}
			
			// This is probably not what it is supposed to do,
			// but it works :)
			TreeView tree = (TreeView)widget;
			int treeX, treeY;
			// Editors are popup windows placed at absolute coordinates, so the cell rectangle,
			// which is relative to the tree's bin window, is shifted by that window's screen
			// origin; for example, a cell at 10,20 in a bin window at 300,200 opens the editor at
			// 310,220.
			tree.BinWindow.GetOrigin(out treeX, out treeY);
			cell_area.X += treeX;
			cell_area.Y += treeY;
			
			// take the row that we want to edit
			TreeIter selected;
			view.propertiesStore.GetIter(out selected, new TreePath(path));
			
			
			
			// get selected item name, type, value
			string name = (string)view.propertiesStore.GetValue(selected, (int)View.PropsIndex.Name);
			sol.PropertyDesc pdescr = (sol.PropertyDesc)view.propertiesStore.GetValue(selected, (int)View.PropsIndex.Description);
			string value = (string)view.propertiesStore.GetValue(selected, (int)View.PropsIndex.Value);
			
			Editor editor = null;

			// Order matters: the first matching test wins, and any type not recognised falls
			// through to a plain text editor.
			if (pdescr.Type.IsSubclassOf(typeof(sol.Types.RelativeFilePath)))
			{
				editor = new RelFileEditor(pdescr.Type, cell_area, name, value);
			}
			else
			if (pdescr.Type.FullName == "sol.ConfigNET+EReference")
			{
				editor = new ReferencesEditor(pdescr.Type, cell_area, name, value);
			}
			else
			if (pdescr.Type.IsSubclassOf(typeof(sol.Types.StringChoice)))
			{
				editor = new ComboEditor(pdescr.Type, cell_area, name, value);
			}
			else
			if (pdescr.Type.IsSubclassOf(typeof(sol.Types.List)) || pdescr.Type == typeof(sol.Types.List))
			{
				editor = new ListEditor(pdescr.Type, cell_area, name, value);
			}
			else
			{
				// this is the default editor
                editor = new TextEditor(cell_area, name, value);
				
			}
			
			if (editor != null)
			{
				// set proper values
				editor.Path = path;
				// install event handler for handling editor closing
				editor.EditingDone += new EventHandler(editor_EditingDone);
	
				editor.Show();
	
				return editor;
			}
			
			return null;		// we cannot edit this value
		}
		
		public struct EditedArgs
		{
			public readonly string NewText;
			public readonly string Path;
			public readonly bool IsCancelled;
			
			public EditedArgs(string text, string path, bool isCancelled)
			{
				NewText = text;
				Path = path;
				IsCancelled = isCancelled;
			}
		}
		
		public delegate void EditedHandler(object sender, EditedArgs args);
		
		private EditedHandler OnEdited;
		
		public virtual event EditedHandler Edited
		{
			add { OnEdited += value; }
			remove { OnEdited -= value; }
		}

		private void editor_EditingDone(object sender, EventArgs e)
		{
			Editor editor = sender as Editor;
			
			if (OnEdited != null)
			{
				// hideEditor sets the status before raising EditingDone, so IsCancelled here
				// reflects Escape, and a lost focus is reported as not cancelled.
				EditedArgs earg = new EditedArgs(editor.getResult(), editor.Path, editor.isCancelled());
				OnEdited(this, earg);
			}
		}
	

	
	}
}
