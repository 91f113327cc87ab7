/*
 * Asks the user to confirm removing a named configuration, with a checkbox whose state
 * RemoveConfigSets exposes. The static Run discards its Controller, so a caller that needs the
 * checkbox value must create a Controller, call run, then read RemoveConfigSets.
 */
using Gtk;
using Glade;

namespace solManager.Utils.RemoveConfigDialog 
{
	public class Controller
	{
		View view;
		
		public Controller(string configName)
		{
			view = new View(configName);
		}
		
		public bool run()
		{
			return view.run();
		}
		
		public bool RemoveConfigSets
		{
			get { return view.RemoveConfigSets; }
		}
		
		public static bool Run(string configName)
		{
			Controller ctrl = new Controller(configName);
			return ctrl.run();
		}
		
	}
	
	public class View
	{
		
		#region local vars
		
		// widgets
		[Glade.Widget] Gtk.Dialog cfgremovedialog;
		[Glade.Widget] Gtk.CheckButton removeallcheck;

		#endregion
		
		#region constructors
		
		public View(string cfgname)
		{
			// load glade's xml
			Glade.XML gxml = new Glade.XML(null,
				sol.Util.GetResourceName("solManager.Resources.RemoveConfigDialog.removecfgdlg.glade"),
				"cfgremovedialog", null);
			gxml.Autoconnect(this);
			
			// The name is put in quotes in the title; for example, a name of Debug gives Remove
			// configuration "Debug".
			cfgremovedialog.Title = "Remove configuration \"" + cfgname + "\"";
		}
		
		#endregion
		
		public bool RemoveConfigSets
		{
			get { return removeallcheck.Active; }
		}
		
		/// <summary>
		/// Run the dialog.
		/// </summary>
		/// <returns>
		/// True if user pressed Ok
		/// False otherwise
		/// </returns>
		public bool run()
		{
			cfgremovedialog.ShowAll();

			int resp = cfgremovedialog.Run();
			
			cfgremovedialog.Destroy();
			
			// Any other response, including closing the window, counts as not confirmed.
			if (resp == (int)Gtk.ResponseType.Ok)
			{
				return true;
			}
			
			return false;
		}

	}
}
