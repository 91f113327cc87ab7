namespace sol
{
	/// <summary>
	/// Passes sol's messages to the log function the application hands in
	/// </summary>
	public class Log
	{
		public delegate void logFunction( string format, params object[] args );

		private static logFunction func;

		public static void setLogFunc( logFunction f )
		{
			func = f;
		}

		public static void message( string format, params object[] args )
		{
			if( func != null )
				func( format, args );
		}
	}
}
