using System;
using Gtk;
using Glade;

namespace solManager.Workspace.Configs.Editors
{
	///<summary>
	///	Dialog for editing stringlist values
	///</summary> 
	///<remarks>
	/// Simple wrapper around glade thingie
	///</remarks>
	public class ListEditorDlg
	{
		#region local vars
		
		// widgets
		[Glade.Widget] Gtk.Dialog listeditdlg;
		[Glade.Widget] Gtk.TextView textview;
		// text of the dialog when it was closed
		string text;

		#endregion
		
		
		
		#region constructors
		
		public ListEditorDlg(string[] lines)
		{
			// load glade's xml
			Glade.XML gxml = new Glade.XML(null,
				sol.Util.GetResourceName("solManager.Resources.ListEditDlg.listeditor.glade"),
				"listeditdlg", null);
			gxml.Autoconnect(this);
			
			// fill textview with values
			foreach (string line in lines)
			{
				// Every line gets a trailing newline. run() trims trailing newlines, so these do
				// not become empty items.
				textview.Buffer.Text += line + "\n";
			}
			
		}
		
		#endregion
		/// <summary>
		/// Run the dialog.
		/// </summary>
		/// <returns>
		/// True of user pressed Ok
		/// False otherwise
		/// </returns>
		public bool run()
		{
			listeditdlg.ShowAll();

			bool ret_val = (listeditdlg.Run() == (int)Gtk.ResponseType.Ok);
			
			// The text is read before Destroy, while the buffer still exists, and it is kept even
			// when the dialog is cancelled. For example, "a\nb\n\n" becomes "a\nb".
			text = textview.Buffer.Text.TrimEnd('\n');
			listeditdlg.Destroy();
			
			return ret_val;
		}
		
		/// <summary>
		/// Returns the list of lines in a string arry
		/// </summary>
		public string[] Lines
		{
			get
			{
                // Lines is only meaningful after run(). Split on an empty string would give one
                // empty item, so an empty text maps to an empty array instead.
                if (text.Length == 0)
                {
                    return new string[0];
                }

                return text.Split('\n');
			}
		}
		
	}
}
