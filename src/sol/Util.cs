using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace sol
{
	/// <summary>
	/// Path helpers. A SOL path uses '/' as separator on every system.
	/// </summary>
	public class Util
	{
		/// <summary>
		/// Name of an embedded resource: the Makefile embeds every resource under the name the code loads
		/// </summary>
		public static string GetResourceName( string name )
		{
			return name;
		}

		public static string Combine( string path1, string path2 )
		{
			if( path1.Length == 0 )
				return path2;
			if( path2.Length == 0 )
				return path1;
			return path1.TrimEnd( '/' ) + "/" + path2;
		}

		public static string ConvertToSystemPath( string solPath )
		{
			return solPath.Replace( '/', Path.DirectorySeparatorChar );
		}

		public static string ConvertToSOLPath( string systemPath )
		{
			return systemPath.Replace( Path.DirectorySeparatorChar, '/' );
		}

		/// <summary>
		/// Path of 'path' seen from the folder 'baseDir', both absolute SOL paths
		/// </summary>
		public static string GetRelativePath( string baseDir, string path )
		{
			string[] b = resolve( baseDir );
			string[] p = resolve( path );
			int common = 0;
			while( common < b.Length && common < p.Length && b[ common ] == p[ common ] )
				common++;

			string result = "";
			for( int i=common; i<b.Length; i++ )
				result = Combine( result, ".." );
			for( int i=common; i<p.Length; i++ )
				result = Combine( result, p[ i ] );
			return result;
		}

		// Folders of a SOL path, with '.' and 'folder/..' folded
		private static string[] resolve( string path )
		{
			List<string> folders = new List<string>();
			foreach( string f in path.TrimEnd( '/' ).Split( '/' ) )
			{
				int last = folders.Count - 1;
				if( f == ".." && last >= 0 && folders[ last ] != ".." && folders[ last ] != "" )
					folders.RemoveAt( last );
				else if( f != "." )
					folders.Add( f );
			}
			return folders.ToArray();
		}

		/// <summary>
		/// Loads an XML file whose root element must be 'rootName'
		/// </summary>
		internal static XmlElement loadXml( string fileName, string rootName )
		{
			XmlDocument doc = new XmlDocument();
			try {
				doc.Load( fileName );
			} catch( System.Exception e ) {
				throw new Exception( string.Format( "Unable to read {0}: {1}", fileName, e.Message ) );
			}
			if( doc.DocumentElement.Name != rootName )
				throw new Exception( string.Format( "{0} is not a {1} file", fileName, rootName ) );
			return doc.DocumentElement;
		}
	}
}
