using System;
using System.Collections;
using System.Xml;

namespace sol
{
	/// <summary>
	/// A file of a project. Its name is a SOL path relative to the project's folder.
	/// </summary>
	public class Item
	{
		private string name;
		private string type = "";
		private Guid id = Guid.NewGuid();
		internal Folder parent;

		public Item( string solPath )
		{
			name = solPath;
		}

		public string Name
		{
			get { return name; }
		}

		/// <summary>Item type, one of the active configuration's ItemTypes</summary>
		public string Type
		{
			get { return type; }
			set { type = value; }
		}

		public Guid Id
		{
			get { return id; }
		}

		public Folder Parent
		{
			get { return parent; }
		}

		internal virtual XmlElement save( XmlDocument doc )
		{
			XmlElement elem = doc.CreateElement( "Item" );
			elem.SetAttribute( "Name", name );
			elem.SetAttribute( "Type", type );
			elem.SetAttribute( "Id", id.ToString() );
			return elem;
		}

		internal static Item load( XmlElement elem )
		{
			Item item;
			if( elem.Name == "Folder" )
			{
				Folder folder = new Folder( elem.GetAttribute( "Name" ) );
				foreach( XmlNode child in elem.ChildNodes )
				{
					if( child is XmlElement )
						folder.addItem( load( (XmlElement)child ) );
				}
				item = folder;
			}
			else
			{
				item = new Item( elem.GetAttribute( "Name" ) );
				item.type = elem.GetAttribute( "Type" );
			}
			item.id = new Guid( elem.GetAttribute( "Id" ) );
			return item;
		}
	}

	/// <summary>
	/// A folder of a project's tree: the project's root folder or a named folder in it
	/// </summary>
	public class Folder : Item
	{
		private ArrayList items = new ArrayList();
		internal Project project;	// set on a project's root folder

		public Folder( string name )
			: base( name )
		{
		}

		public int NumItems
		{
			get { return items.Count; }
		}

		public Item this[ int i ]
		{
			get { return (Item)items[ i ]; }
		}

		/// <summary>The project whose tree holds this folder</summary>
		public Project Project
		{
			get { return Parent != null ? Parent.Project : project; }
		}

		public void addItem( Item item )
		{
			items.Add( item );
			item.parent = this;
		}

		public void removeItem( Item item )
		{
			items.Remove( item );
			item.parent = null;
		}

		public bool IsContains( Item item )
		{
			return items.Contains( item );
		}

		/// <summary>Finds an item by name at any depth, null when absent</summary>
		internal Item find( string name )
		{
			foreach( Item item in items )
			{
				if( item.Name == name )
					return item;
				Item found = item is Folder ? ( (Folder)item ).find( name ) : null;
				if( found != null )
					return found;
			}
			return null;
		}

		internal override XmlElement save( XmlDocument doc )
		{
			XmlElement elem = doc.CreateElement( "Folder" );
			elem.SetAttribute( "Name", Name );
			elem.SetAttribute( "Id", Id.ToString() );
			saveItems( elem );
			return elem;
		}

		internal void saveItems( XmlElement elem )
		{
			foreach( Item item in items )
				elem.AppendChild( item.save( elem.OwnerDocument ) );
		}
	}
}
