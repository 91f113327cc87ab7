using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace sol
{
	/// <summary>
	/// A workspace (.sws file): its projects, their dependencies, the configurations
	/// and the workspace's ConfigProperties for each configuration
	/// </summary>
	public class Workspace
	{
		/// <summary>
		/// A project of the workspace: where its file lies and what it depends on
		/// </summary>
		public class ProjectRecord
		{
			internal Project project;
			internal string relativePath;
			private string name;
			internal ArrayList dependencies = new ArrayList();

			internal ProjectRecord( Project project, string relativePath, string name )
			{
				this.project = project;
				this.relativePath = relativePath;
				this.name = name;
			}

			public Project Project
			{
				get { return project; }
			}

			/// <summary>Folder of the project file, relative to the working folder (SOL path)</summary>
			public string RelativePath
			{
				get { return relativePath; }
			}

			/// <summary>File name of the project</summary>
			public string Name
			{
				get { return name; }
				set { name = value; }
			}

			public Guid Id
			{
				get { return project.Id; }
			}

			public void addDependancy( Guid id )
			{
				if( !dependencies.Contains( id ) )
					dependencies.Add( id );
			}

			public void removeDependancy( Guid id )
			{
				dependencies.Remove( id );
			}
		}

		private string fileName;
		private string workingFolder;
		private ArrayList projects = new ArrayList();
		private ArrayList configs = new ArrayList();
		private Map configProperties = new Map();

		/// <summary>
		/// New workspace saved as 'fileName' in the current directory
		/// </summary>
		public Workspace( string fileName )
		{
			this.fileName = Path.GetFileName( fileName );
			workingFolder = Directory.GetCurrentDirectory();
		}

		public string Name
		{
			get { return Path.GetFileNameWithoutExtension( fileName ); }
		}

		/// <summary>Folder of the workspace file (system path)</summary>
		public string WorkingFolder
		{
			get { return workingFolder; }
		}

		#region Projects
		public int NumProjects
		{
			get { return projects.Count; }
		}

		public Project getProject( int i )
		{
			return getProjectRecord( i ).Project;
		}

		public ProjectRecord getProjectRecord( int i )
		{
			return (ProjectRecord)projects[ i ];
		}

		public ProjectRecord getProjectRecord( Project p )
		{
			return getProjectRecord( p.Id );
		}

		public ProjectRecord getProjectRecord( Guid id )
		{
			foreach( ProjectRecord rec in projects )
			{
				if( rec.Id == id )
					return rec;
			}
			return null;
		}

		public bool isProjectRecordValid( ProjectRecord rec )
		{
			return projects.Contains( rec );
		}

		private string getProjectPath( ProjectRecord rec )
		{
			return Path.Combine( workingFolder, Util.ConvertToSystemPath( Util.Combine( rec.RelativePath, rec.Name ) ) );
		}

		/// <summary>
		/// Adds the project file to the workspace
		/// </summary>
		public void addProject( string path )
		{
			Project p = Project.Load( path );
			addRecord( new ProjectRecord( p, getRelativeFolder( path ), Path.GetFileName( path ) ) );
			addMissingConfigProperties( p );
		}

		// Folder of the file 'path', relative to the working folder (SOL path)
		private string getRelativeFolder( string path )
		{
			string folder = Util.ConvertToSOLPath( Path.GetDirectoryName( Path.GetFullPath( path ) ) );
			return Util.GetRelativePath( Util.ConvertToSOLPath( workingFolder ), folder );
		}

		// The project gets ConfigProperties for each configuration of the workspace that it lacks
		private void addMissingConfigProperties( Project p )
		{
			foreach( Configuration config in configs )
			{
				if( p.getConfigProperties( config.Name ) == null )
					p.addConfigProperties( config.Name, config.createConfigProperties() );
			}
		}

		private void addRecord( ProjectRecord rec )
		{
			rec.Project.workspace = this;
			projects.Add( rec );
		}

		public void RemoveProject( Project p )
		{
			projects.Remove( getProjectRecord( p ) );
			foreach( ProjectRecord rec in projects )
				rec.removeDependancy( p.Id );
		}

		public void saveProject( int i )
		{
			getProject( i ).save( getProjectPath( getProjectRecord( i ) ) );
		}

		/// <summary>
		/// Whether project a depends on project b, directly or, if recursive, through other projects
		/// </summary>
		public bool IsDependsOn( Project a, Project b, bool recursive )
		{
			foreach( Guid id in getProjectRecord( a ).dependencies )
			{
				if( id == b.Id || ( recursive && IsDependsOn( getProjectRecord( id ).Project, b, true ) ) )
					return true;
			}
			return false;
		}
		#endregion

		#region Configurations
		public int NumConfigs
		{
			get { return configs.Count; }
		}

		public Configuration getConfiguration( int i )
		{
			return (Configuration)configs[ i ];
		}

		public Configuration getConfiguration( string name )
		{
			foreach( Configuration config in configs )
			{
				if( config.Name == name )
					return config;
			}
			return null;
		}

		public Configuration[] getConfigurations()
		{
			return (Configuration[])configs.ToArray( typeof( Configuration ) );
		}

		/// <summary>
		/// Adds the configuration; the workspace and every project get empty
		/// ConfigProperties under its name where they have none
		/// </summary>
		public void addConfiguration( Configuration config )
		{
			configs.Add( config );
			if( getConfigProperties( config.Name ) == null )
				addConfigProperties( config.Name, config.createConfigProperties() );
			foreach( ProjectRecord rec in projects )
			{
				if( rec.Project.getConfigProperties( config.Name ) == null )
					rec.Project.addConfigProperties( config.Name, config.createConfigProperties() );
			}
		}

		public void removeConfiguration( Configuration config )
		{
			configs.Remove( config );
		}

		public ConfigProperties getConfigProperties( string name )
		{
			return (ConfigProperties)configProperties[ name ];
		}

		public void addConfigProperties( string name, ConfigProperties cp )
		{
			configProperties[ name ] = cp;
		}

		public void removeConfigProperties( string name )
		{
			configProperties.Remove( name );
		}
		#endregion

		/// <summary>
		/// The workspace is saved as 'fileName' from now on; its folder becomes the working
		/// folder. The projects stay where they are: their paths become relative to it.
		/// </summary>
		public void setFileName( string fileName )
		{
			string[] paths = new string[ projects.Count ];
			for( int i=0; i<paths.Length; i++ )
				paths[ i ] = getProjectPath( getProjectRecord( i ) );
			this.fileName = Path.GetFileName( fileName );
			workingFolder = Path.GetDirectoryName( Path.GetFullPath( fileName ) );
			for( int i=0; i<paths.Length; i++ )
				getProjectRecord( i ).relativePath = getRelativeFolder( paths[ i ] );
		}

		public void save()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement( "Workspace" );
			doc.AppendChild( root );
			foreach( ProjectRecord rec in projects )
			{
				XmlElement elem = doc.CreateElement( "Project" );
				elem.SetAttribute( "Path", rec.RelativePath );
				elem.SetAttribute( "File", rec.Name );
				elem.SetAttribute( "Id", rec.Id.ToString() );
				foreach( Guid id in rec.dependencies )
				{
					XmlElement dep = doc.CreateElement( "Depends" );
					dep.SetAttribute( "Id", id.ToString() );
					elem.AppendChild( dep );
				}
				root.AppendChild( elem );
			}
			foreach( Configuration config in configs )
			{
				XmlElement elem = doc.CreateElement( "Configuration" );
				elem.SetAttribute( "Name", config.Name );
				elem.SetAttribute( "Type", config.GetType().FullName );
				root.AppendChild( elem );
			}
			foreach( Map.Pair pair in configProperties.pairs )
				( (ConfigProperties)pair.Value ).save( root, (string)pair.Key );
			doc.Save( Path.Combine( workingFolder, fileName ) );
		}

		/// <summary>
		/// Loads a workspace file with its projects; the configurations are created
		/// by the plug-in manager. Every project gets ConfigProperties for each configuration.
		/// </summary>
		public static Workspace Load( string fileName )
		{
			XmlElement root = Util.loadXml( fileName, "Workspace" );
			Workspace ws = new Workspace( fileName );
			ws.workingFolder = Path.GetDirectoryName( Path.GetFullPath( fileName ) );
			foreach( XmlElement elem in root.GetElementsByTagName( "Project" ) )
			{
				ProjectRecord rec = new ProjectRecord( null, elem.GetAttribute( "Path" ), elem.GetAttribute( "File" ) );
				rec.project = Project.Load( ws.getProjectPath( rec ) );
				foreach( XmlElement dep in elem.GetElementsByTagName( "Depends" ) )
					rec.addDependancy( new Guid( dep.GetAttribute( "Id" ) ) );
				ws.addRecord( rec );
			}
			foreach( XmlElement elem in root.GetElementsByTagName( "Configuration" ) )
			{
				Configuration config = Plugins.Manager.Get().createConfiguration( elem.GetAttribute( "Type" ) );
				config.Name = elem.GetAttribute( "Name" );
				ws.configs.Add( config );
			}
			foreach( XmlElement elem in root.GetElementsByTagName( "ConfigProperties" ) )
				ws.addConfigProperties( elem.GetAttribute( "Name" ), ConfigProperties.load( elem ) );
			foreach( ProjectRecord rec in ws.projects )
				ws.addMissingConfigProperties( rec.Project );
			return ws;
		}
	}
}
