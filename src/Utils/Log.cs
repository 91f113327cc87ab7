/*
 * Forwards log text, settings and visibility calls to a LogImp.Controller created in the
 * constructor, which first writes a start banner with the current time. Each constructed Log
 * replaces the static instance, so Get returns the most recently created Log, or null before any
 * exists.
 */
using System;

namespace solManager.Utils
{

	// log class
	
	public class Log
	{
		
		static Log instance = null;
		
		public static Log Get()
		{
			return instance;
		}
		
		
		#region members
		
		private LogImp.Controller controller;
		
		#endregion
		
		public Log()
		{
			instance = this;		// singleton
			
			// create controller for log window
			controller = new LogImp.Controller();
			
			controller.message("------------------------------------------");
			controller.message(string.Format("Log started at {0}", DateTime.Now.ToString()));
			controller.message("------------------------------------------\n\n");
			
		}
		
		public void saveSettings()
		{
			controller.saveSettings();
		}
		
		public void restoreSettings()
		{
			controller.restoreSettings();
		}
		
		public void hide()
		{
			controller.hide();
		}
		
		public void show()
		{
			controller.show();
		}
		
		public void clear()
		{
			controller.clear();
		}
		
		public void messageSkip()
		{
			controller.message("\n");
		}
		
		public void messageSeparator()
		{
			controller.message("---------------------------------------------------------------------------------------------------");
		}
		
		public void message(string msg)
		{
			// just pass
			controller.message(msg);
		}

		/// <summary>
		/// msg is a composite format string, so literal braces must be doubled; a call with only a
		/// string picks the other overload and is passed through unformatted.
		/// </summary>
		public void message(string msg, params object[] args)
		{
			// pass formatted message
			controller.message(string.Format(msg, args));
		}
		
	}


}
