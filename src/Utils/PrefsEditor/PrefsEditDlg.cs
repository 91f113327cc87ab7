using Gtk;
using Glade;

namespace solManager.Utils.PrefsEditor
{
	public class Controller
	{
		View view;
		
		public Controller()
		{
			view = new View();
		}
		
		public bool run()
		{
			return view.Run();
		}
	}
	
	/// <summary>
	/// Dialog for editing preferences
	/// </summary>
	public class View
	{
		
		#region local vars
		
		// widgets
		[Glade.Widget] Gtk.Dialog prefsdialog;

		// properties
		[Glade.Widget] Gtk.Entry prop_gacutil;

		#endregion
		
		#region constructors
		
		public View()
		{
			// load glade's xml
			Glade.XML gxml = new Glade.XML(null,
				sol.Util.GetResourceName("solManager.Resources.PrefsEditDlg.prefseditdlg.glade"),
				"prefsdialog", null);
			gxml.Autoconnect(this);

			initView();
		}
		
		#endregion
		
		/// <summary>
		///  initialize the view's values
		/// </summary>
		private void initView()
		{
			string result;
			// When no gacutil value is stored, the entry keeps the text the glade file gives it.
			if (Settings.Get().getProperty("gacutil", out result))
				prop_gacutil.Text = result;
		}
		
		
		/// <summary>
		/// Run the dialog.
		/// </summary>
		/// <returns>
		/// True if user pressed Ok
		/// False otherwise
		/// </returns>
		public bool Run()
		{
			prefsdialog.ShowAll();

			// Any response other than Ok, including closing the window, counts as cancel.
			bool res = (prefsdialog.Run() == (int)Gtk.ResponseType.Ok);
			
			prefsdialog.Hide();
			
			// The stored value changes and is saved only on Ok; cancelling writes nothing.
			if (res)
			{
				Settings.Get().setProperty("gacutil", prop_gacutil.Text);
				Settings.Get().save();
			}
			
			return res;
		}

	}
	
}
