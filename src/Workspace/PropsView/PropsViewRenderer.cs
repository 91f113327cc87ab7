/*
 * Text cell renderer for the property tree. When a property offers a list of values, it replaces
 * inline text editing with a combo editor. The chosen value is reported through its own Edited
 * event, together with the row path.
 */
using System;
using System.IO;
using Gtk;
using GLib;

namespace solManager.Workspace.PropsView {
	public class PropsViewRenderer: CellRendererText {
		public struct EditedArgs {
			public string NewText;
			public string Path;
			
			public EditedArgs(string text,string path) {
				NewText=text;
				Path=path;
			}
		};
		
		public delegate void EditedHandler(object sender,EditedArgs args);
					
		public PropsViewRenderer()
		{
		}
		
		/// <summary>
		/// Returns null, meaning no editor, when the renderer or the property is not editable or
		/// the property has no Values. The property name comes from model column 0 and the property
		/// object from column 2.
		/// </summary>
		public override CellEditable StartEditing(
			Gdk.Event evnt, Widget widget, 
			string path, Gdk.Rectangle background_area, 
			Gdk.Rectangle cell_area, CellRendererState flags)
		{
		    	if (!Editable)
		       	 return null;

			TreeView view=(TreeView) widget;
		        // The bin window's origin is added so the combo editor is placed using screen
		        // coordinates.
		        int xs,ys; view.BinWindow.GetOrigin(out xs, out ys);
		        cell_area.X += xs;
			cell_area.Y += ys;
	
			TreeIter       item;
			view.Model.GetIter(out item,new TreePath(path));
			
			string	name = (string) view.Model.GetValue(item, 0);
			Controller.ItemProperty property = (Controller.ItemProperty) view.Model.GetValue(item, 2);
			
			if ( !property.IsEditable )
				return null;
			
			solManager.Workspace.Configs.Editors.Editor editor = null;
			
			if ( property.Values != null && property.Values.Length > 0 ) {
				sol.Types.StringChoice	list=new sol.Types.StringChoice(property.Values);
				editor=new solManager.Workspace.Configs.Editors.ComboEditor(list,cell_area,name,this.Text);
			}
			
			if ( editor != null ) {
				// Stored so editor_EditingDone can report which row was edited.
				editor.Path = path;
				
				editor.EditingDone += new EventHandler(editor_EditingDone);
				editor.Show();
				
				return editor;
			} else
				return null;
		}
		
		/// <summary>
		/// Subscribers are kept in the private onEdited delegate, which editor_EditingDone invokes.
		/// </summary>
		public virtual event EditedHandler Edited {
			add { onEdited += value; }
			remove { onEdited -= value; }
		}
		
		 /// <summary>
		 /// The sender is taken as the editor that finished; its result and saved path are raised
		 /// only if someone subscribed.
		 /// </summary>
		 private void editor_EditingDone(object sender, EventArgs e) {
			Configs.Editors.Editor editor=sender as Configs.Editors.Editor;
			
			if (onEdited != null)
				onEdited(this,new EditedArgs( editor.getResult(),editor.Path ));
	    }
		
		private EditedHandler onEdited;
	}
}
