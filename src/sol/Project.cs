/*
 * Represents a project file as a root folder of items, plus the project's ConfigProperties keyed
 * by configuration name in insertion order. save writes the root's items and then one
 * ConfigProperties element per configuration as children of a Project root element. Load reads
 * them back and tells the two kinds apart by element name. Workspace sets the workspace field when
 * the project is added; Load does not set it.
 */
using System;
using System.Xml;

namespace sol
{
	/// <summary>
	/// A project (.sp file): a tree of folders and items, and the project's
	/// ConfigProperties for each configuration
	/// </summary>
	public class Project
	{
		private string name;
		private Guid id = Guid.NewGuid();
		/// <summary>
		/// The root folder has an empty name and no parent; the constructor points it at this
		/// project, so Folder.Project resolves for every folder below it.
		/// </summary>
		private Folder rootFolder = new Folder( "" );
		private Map configProperties = new Map();
		internal Workspace workspace;

		public Project( string name )
		{
			this.name = name;
			rootFolder.project = this;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public Guid Id
		{
			get { return id; }
		}

		public Folder RootFolder
		{
			get { return rootFolder; }
		}

		public Workspace Workspace
		{
			get { return workspace; }
		}

		public Item findByName( string solPath )
		{
			return rootFolder.find( solPath );
		}

		public int NumConfigProperties
		{
			get { return configProperties.Count; }
		}

		public string getConfigPropertiesName( int i )
		{
			return (string)configProperties.getKey( i );
		}

		public ConfigProperties getConfigProperties( int i )
		{
			return (ConfigProperties)configProperties.getValue( i );
		}

		public ConfigProperties getConfigProperties( string name )
		{
			// Returns null when no ConfigProperties exist under that name; Workspace adds missing
			// ones when a project or a configuration is added.
			return (ConfigProperties)configProperties[ name ];
		}

		public void addConfigProperties( string name, ConfigProperties cp )
		{
			// An existing name has its ConfigProperties replaced in place and keeps its position.
			configProperties[ name ] = cp;
		}

		public void removeConfigProperties( string name )
		{
			configProperties.Remove( name );
		}

		public void save( string fileName )
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement( "Project" );
			doc.AppendChild( root );
			root.SetAttribute( "Name", name );
			root.SetAttribute( "Id", id.ToString() );
			// Items go directly under the root element, with no Folder element; Load adds every
			// child that is not ConfigProperties to the root folder.
			rootFolder.saveItems( root );
			foreach( Map.Pair pair in configProperties.pairs )
				( (ConfigProperties)pair.Value ).save( root, (string)pair.Key );
			doc.Save( fileName );
		}

		public static Project Load( string fileName )
		{
			XmlElement root = Util.loadXml( fileName, "Project" );
			Project p = new Project( root.GetAttribute( "Name" ) );
			// The stored Id replaces the one generated by the field initializer, so LOCAL
			// references and workspace dependencies still match after a reload.
			p.id = new Guid( root.GetAttribute( "Id" ) );
			foreach( XmlNode node in root.ChildNodes )
			{
				XmlElement elem = node as XmlElement;
				if( elem == null )
					continue;
				if( elem.Name == "ConfigProperties" )
					p.addConfigProperties( elem.GetAttribute( "Name" ), ConfigProperties.load( elem ) );
				else
					p.rootFolder.addItem( Item.load( elem ) );
			}
			return p;
		}
	}
}
