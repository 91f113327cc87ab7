/*
 * Asks the user for one line of text in a dialog loaded from an embedded Glade resource;
 * DefaultValue can prefill the entry, and Run shows the dialog once and keeps the text only on Ok.
 */
using Gtk;
using Glade;

namespace solManager.Utils
{
	public class InputDialog
	{
		[Widget] Gtk.Dialog inputdialog;
		[Widget] Gtk.Entry entry;
		[Widget] Gtk.Label label;
		
		string result;
		
		public InputDialog(string caption, string label)
		{
			// load glade's xml
			Glade.XML gxml = new Glade.XML(null, 
				sol.Util.GetResourceName("solManager.Resources.inputdialog.glade"),
				"inputdialog", null);
			gxml.Autoconnect(this);
	
			inputdialog.Title = caption;
			this.label.Text = label;
			
		}

		public string Result
		{
			get { return result; }
		}
		
		public string DefaultValue
		{
			set {
				entry.Text = value;
				entry.SelectRegion(0, -1);
			}
		}
		
		public bool Run()
		{
			int response = inputdialog.Run();
			// The text is read while the dialog still exists, because Destroy on the next line
			// takes the entry with it.
			string text = entry.Text;
			inputdialog.Destroy();
			
			if (response == (int)Gtk.ResponseType.Ok)
			{
				result = text;
				return true;
			}
			
			return false;
		}
	}
	
}
