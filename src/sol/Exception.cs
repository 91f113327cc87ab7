namespace sol
{
	/// <summary>
	/// Error in the user's input: a file that is not a workspace or project,
	/// a missing project file, an unknown configuration type
	/// </summary>
	public class Exception : System.Exception
	{
		public Exception( string message )
			: base( message )
		{
		}
	}
}
