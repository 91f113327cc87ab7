/*
 * Holds one configuration's property values as name-to-text pairs in insertion order, for the
 * workspace or for one project. It reads and writes them as a ConfigProperties XML element.
 * Workspace and Project call save and load for each configuration name they hold, and the name is
 * stored only as an attribute.
 */
using System.Collections.Specialized;
using System.Xml;

namespace sol
{
	/// <summary>
	/// Property values of one configuration, for the workspace or for one project
	/// </summary>
	public class ConfigProperties
	{
		private Map properties = new Map();
		private StringCollection supportedSets = new StringCollection();

		public ConfigProperties( string[] sets )
		{
			supportedSets.AddRange( sets );
		}

		/// <summary>Property name -> value</summary>
		public Map Properties
		{
			get { return properties; }
		}

		public StringCollection SupportedSets
		{
			get { return supportedSets; }
		}

		public string GetProperty( string name )
		{
			// Returns null for a name never set.
			return (string)properties[ name ];
		}

		public void SetProperty( string name, string val )
		{
			properties[ name ] = val;
		}

		internal void save( XmlElement parent, string name )
		{
			XmlElement elem = parent.OwnerDocument.CreateElement( "ConfigProperties" );
			elem.SetAttribute( "Name", name );
			string[] sets = new string[ supportedSets.Count ];
			supportedSets.CopyTo( sets, 0 );
			// The sets are joined with ';' and split back by load; an empty attribute loads as no
			// sets, not as one empty name.
			elem.SetAttribute( "Sets", string.Join( ";", sets ) );
			foreach( Map.Pair pair in properties.pairs )
			{
				XmlElement prop = parent.OwnerDocument.CreateElement( "Property" );
				prop.SetAttribute( "Name", (string)pair.Key );
				prop.InnerText = (string)pair.Value;
				elem.AppendChild( prop );
			}
			parent.AppendChild( elem );
		}

		internal static ConfigProperties load( XmlElement elem )
		{
			string sets = elem.GetAttribute( "Sets" );
			ConfigProperties cp = new ConfigProperties( sets.Length == 0 ? new string[ 0 ] : sets.Split( ';' ) );
			foreach( XmlElement prop in elem.GetElementsByTagName( "Property" ) )
				cp.SetProperty( prop.GetAttribute( "Name" ), prop.InnerText );
			return cp;
		}
	}
}
