/*
 * Lets the user pick a project file to open or save through a modal GTK file chooser parented to
 * the main window. ChooseFile is the one-call form: it builds a Controller, which builds the View,
 * and runs it once, since Run destroys the dialog.
 */
using System;
using Gtk;

namespace solManager.Utils.ProjectFileChooser 
{

	public class Controller
	{
		public enum Action
		{
			Save,
			Open
		};
		
		View view;
		
		public Controller(Action action, string label)
		{
			view = new View(action, label);
		}
		
		public bool Run(out string filename)
		{
			return view.Run(out filename);
		}
		
		public static bool ChooseFile(Action action, string label, out string filename)
		{
			Controller ctrl = new Controller(action, label);
			return ctrl.Run(out filename);
		}
	}
	
	public class View
	{
		FileChooserDialog dialog;
		
		public View(Controller.Action action, string label)
		{
			dialog = new FileChooserDialog(label,solManager.Workspace.View.GetMainWindow(),
				(action == Controller.Action.Open) ? FileChooserAction.Open : FileChooserAction.Save,
				Gtk.Stock.Cancel, Gtk.ResponseType.Cancel,
				(action == Controller.Action.Open) ? Gtk.Stock.Open : Gtk.Stock.Save, Gtk.ResponseType.Ok);
			dialog.Modal = true;
			
			// install filter for .sp files
			FileFilter flt = new FileFilter();
			flt.Name = "Project files";
			flt.AddPattern("*.sp");
			dialog.AddFilter(flt);
			
			// default filter
			FileFilter flt2 = new FileFilter();
			flt2.Name = "All files";
			flt2.AddPattern("*");
			dialog.AddFilter(flt2);

		}
		
		// returns true if user pressed ok
		public bool Run (out string filename)
		{
			int response = dialog.Run();
			// Filename is read while the dialog still exists, before Destroy below.
			filename = dialog.Filename;
			dialog.Destroy();
			
			if (response == (int)Gtk.ResponseType.Ok)
			{
				return true;
			}
			
			// On any answer but Ok the caller gets an empty string rather than whatever path was
			// selected.
			filename = "";
			return false;
		}

	}
	
}
