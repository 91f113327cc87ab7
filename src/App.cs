/*
 * Starts the program: makes a per-user settings folder, loads settings from it, initializes GTK,
 * builds the workspace controller and runs the GTK main loop, then finalizes settings once that
 * loop ends.
 */
using System;

using Gtk;
using GLib;

namespace solManager
{
	public class App
	{		
		static App instance = null;

		solManager.Workspace.Controller workspaceController;

		// Application settings
		Settings settings;

		[STAThread]
		private static void Main(string[] args)
		{
			instance = new App(args);
			Settings.Done();
			instance.settings = null;
		}
		
		public static App Get()
		{
			return instance;
		}

		public App(string[] args)
		{
			// Possibly should move to another place
			string strHomeDir = System.IO.Path.Combine( System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "solmgr");
			if (!System.IO.Directory.Exists(strHomeDir))
				System.IO.Directory.CreateDirectory(strHomeDir);
			
			settings = new Settings(strHomeDir);

			Application.Init ("Sol manager", ref args);

			workspaceController = new solManager.Workspace.Controller();
			
			// Blocks until the GTK loop quits, so Main assigns instance only after this returns.
			Application.Run();
		}
	}
}
