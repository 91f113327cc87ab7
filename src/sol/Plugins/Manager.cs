using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace sol.Plugins
{
	/// <summary>
	/// Loads the configuration types (public sol.Configuration subclasses) of the plug-in assemblies in a folder
	/// </summary>
	public class Manager
	{
		private static Manager instance;
		private ArrayList types = new ArrayList();

		public Manager( string folder )
		{
			instance = this;
			if( !Directory.Exists( folder ) )
				return;
			foreach( string file in Directory.GetFiles( folder, "*.dll" ) )
			{
				foreach( Type t in Assembly.LoadFrom( file ).GetTypes() )
				{
					if( t.IsPublic && !t.IsAbstract && t.IsSubclassOf( typeof( Configuration ) ) )
						types.Add( t );
				}
			}
		}

		public static Manager Get()
		{
			return instance;
		}

		public int NumConfigs
		{
			get { return types.Count; }
		}

		public string getConfigDescription( int i )
		{
			return createConfiguration( i ).Info.Description;
		}

		public Configuration createConfiguration( int i )
		{
			return (Configuration)Activator.CreateInstance( (Type)types[ i ] );
		}

		/// <summary>
		/// Creates a configuration of the type named (full name)
		/// </summary>
		public Configuration createConfiguration( string typeName )
		{
			for( int i=0; i<types.Count; i++ )
			{
				if( ( (Type)types[ i ] ).FullName == typeName )
					return createConfiguration( i );
			}
			throw new Exception( string.Format( "Unknown configuration type {0}", typeName ) );
		}
	}
}
