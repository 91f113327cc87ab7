/*
 * Inline property editor for a path relative to the workspace: a frameless text entry with a "..."
 * button. Escape or Return in the entry ends editing as cancelled or accepted. The button opens a
 * file chooser configured by the RelativeFilePath subtype, and the chosen file becomes a path
 * relative to the workspace's working folder. getResult returns the entry's text.
 */
using System;
using System.IO;
using Gtk;
using Gdk;
using sol;
using sol.Types;

namespace solManager.Workspace.Configs.Editors
{
	public class RelFileEditor : Editor
	{
		private HBox			hBox;
		private Entry			entry;
		private Button			button;
		private RelativeFilePath relFilePath;
		
		public RelFileEditor(Type propType, Rectangle rect, string key, string val) : base(rect)
		{
			// propType must create a RelativeFilePath or a subtype of it, or the constructor
			// throws.
			relFilePath = Activator.CreateInstance(propType) as RelativeFilePath;
			if(relFilePath == null)
				throw new sol.Exception("Failed to create property descriptor");
			
			hBox = new HBox(false, 0);
			this.Add(hBox);
			
			entry = new Entry(val);
			entry.HasFrame = false;
			button = new Button();
			button.Label = "...";
			
			hBox.PackStart(entry, true, true, 1);
			hBox.PackStart(button, false, false, 0);
			
			entry.KeyPressEvent += new KeyPressEventHandler(entry_KeyPressEvent);
			button.Clicked += new EventHandler(button_Clicked);
			
			lockEditor();
		}
		
		/// <summary>
		/// After the base lock, focus moves to the entry so typing goes straight into it.
		/// </summary>
		protected override void lockEditor()
		{
			base.lockEditor();
			entry.GrabFocus();
		}
		
		/// <summary>
		/// ConnectBefore lets this handler see Escape and Return before the entry's own key
		/// handling.
		/// </summary>
		[GLib.ConnectBefore]
		private void entry_KeyPressEvent(object o, KeyPressEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Escape) {
				hideEditor(Status.Cancelled);
			} else if (args.Event.Key == Gdk.Key.Return) {
				hideEditor(Status.Ok);
			}
		}
		
		/* returns a string with relative path of selected file */
		public override string getResult()
		{
			return entry.Text;
		}
		
		private void button_Clicked(object sender, EventArgs e)
		{
			// The editor is hidden while the chooser is open and is locked again at the end.
			this.Hide();
			
			string caption = relFilePath.getTitle();
			// A RelativeFilePathSave subtype gives a save dialog; any other subtype gives an open
			// dialog.
			FileChooserDialog fdlg = new FileChooserDialog(caption, this, relFilePath is RelativeFilePathSave ? FileChooserAction.Save : FileChooserAction.Open, Stock.Cancel, ResponseType.Cancel, relFilePath is RelativeFilePathSave ? Stock.Save : Stock.Open, ResponseType.Accept);
			
			FileFilter ff = new FileFilter();
			ff.Name = "Files (" + relFilePath.getDefaultFilter() + ")";
			ff.AddPattern(relFilePath.getDefaultFilter());
			fdlg.AddFilter(ff);
			ff = new FileFilter();
			ff.Name = "All files";
			ff.AddPattern("*");
			fdlg.AddFilter(ff);
			
			fdlg.Modal = true;
			if(fdlg.Run() == (int)ResponseType.Accept) {
				string name = fdlg.Filename;
				
				// A default extension is added only when the chosen name has none, so a name that
				// already has an extension is left unchanged.
				if(!System.IO.Path.HasExtension(name) && relFilePath.getDefaultExtension().Length > 0)
					name = System.IO.Path.ChangeExtension(name, relFilePath.getDefaultExtension());
				
				string wspath = solManager.Workspace.Controller.Get().Workspace.WorkingFolder;
				wspath = Util.ConvertToSOLPath(wspath);
				name = Util.ConvertToSOLPath(name);
				
				// Both paths go through ConvertToSOLPath first, so they are compared in the same
				// form.
				string relPath = Util.GetRelativePath(wspath, name);
				entry.Text = relPath;
			}
			
			fdlg.Destroy();

			// The entry text is fully selected, whether or not a file was chosen.
			entry.SelectRegion(0, -1);
			lockEditor();
		}
	}
}
