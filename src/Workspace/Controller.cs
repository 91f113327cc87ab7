/*
 * Coordinates a GTK workspace manager: it holds the open sol.Workspace, a dirty flag, the name of
 * the active configuration and a recent-files list, and the View and popup menus call its on*
 * handlers. Each handler changes the model, then asks the View to refresh either the whole tree or
 * only the status. Validate and build handlers look up the active configuration and check every
 * selected project before any processing. getItemProperties turns a selected object into editable
 * rows that write changes back to the model. The constructor stores the newest Controller in a
 * static field, which Get returns.
 */
using Gtk;

using System;
using System.Collections;
using System.IO;
using System.Reflection;

using solManager.Utils;
using Log = solManager.Utils.Log;
using InputDialog = solManager.Utils.InputDialog;

using sol;

namespace solManager.Workspace
{
	using PopupMenu;
	using Configs;

	/// <summary>
	/// Workspace controller class
	/// </summary>
	public class Controller
	{
		/// <summary>
		/// Wraps the workspace so the tree's projects group node has its own type, which lets
		/// onPopupMenu tell it apart from the workspace node itself.
		/// </summary>
		public class ProjectsHolder
		{
			public sol.Workspace Workspace;

			public ProjectsHolder( sol.Workspace workspace )
			{
				Workspace = workspace;
			}
		}

		/// <summary>
		/// Same idea as ProjectsHolder, but for the configurations group node, which maps to the
		/// Configurations popup menu.
		/// </summary>
		public class ConfigsHolder
		{
			public sol.Workspace Workspace;

			public ConfigsHolder( sol.Workspace workspace )
			{
				Workspace = workspace;
			}
		}

		private const int maxRecentFiles = 5;
		private sol.Workspace workspace;
		private sol.Plugins.Manager manager;
		/// <summary>
		/// Dirty flag behind Changed. invalidate and the other edit handlers set it, and new, open
		/// and save clear it.
		/// </summary>
		private bool bChanged;
		/// <summary>
		/// Stored as a name, not a Configuration object, so every use has to look it up through
		/// getConfiguration.
		/// </summary>
		private string activeConfiguration;
		/// <summary>
		/// Holds at most maxRecentFiles paths, newest first, and is kept in Settings under the keys
		/// Recent0, Recent1 and so on.
		/// </summary>
		private ArrayList recentFiles;
		private PopupMenu.Controller popupController;	// Popup menu controller
		View view;
		Log log;
		private ProjectsHolder holderProjects;
		private ConfigsHolder holderConfigs;
		static Controller instance;

		/// <summary>
		/// Gets a unique instance of workspace controller
		/// </summary>
		/// <returns>Instance of Controller class</returns>
		public static Controller Get()
		{
			return instance;
		}
		
		/// <summary>
		/// Default constructor. Initializes Settings, Log modules,
		/// creates View and PopupMenu Controllers.
		/// </summary>
		public Controller()
		{
			// Assigned before anything else, so Get returns this object from here on.
			instance = this;
			log = new Log();
			// Sends messages from the sol library's logging to this application's Log.
			sol.Log.setLogFunc( new sol.Log.logFunction( log.message ) );
			// Plugins are loaded from a "Plugins" folder next to the running assembly, not from
			// the current directory.
			manager = new sol.Plugins.Manager( Path.Combine( Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ), "Plugins" ) );
			bChanged = false;
			// The recent list is read from Settings before the View is created.
			initRecentFilesList();
			view = new View( this );
			view.updateView();
			popupController = new PopupMenu.Controller( this );

			// When no settings are stored, the preferences editor opens at startup.
			if( Settings.Get().isEmpty() )
				onEditPreferences();
		}

		public sol.Workspace Workspace
		{
			get { return workspace; }
		}

		/// <summary>
		/// Gets changed status
		/// </summary>
		public bool Changed
		{
			get { return bChanged; }
		}

		/// <summary>
		/// Gets projects holder info object
		/// </summary>
		public ProjectsHolder HolderProjects
		{
			get { return holderProjects;	}
		}

		/// <summary>
		/// Gets configurations holder info object
		/// </summary>
		public ConfigsHolder HolderConfigs
		{
			get { return holderConfigs; }
		}

		public string ActiveConfiguration
		{
			get { return activeConfiguration;	}
			set { activeConfiguration = value; }
		}
				
		/// <summary>
		/// All three invalidate overloads do nothing while no workspace is open. This one marks the
		/// workspace changed and redraws the whole view.
		/// </summary>
		public void invalidate()
		{
			if( workspace != null )
			{
				bChanged = true;
				view.updateView();
			}
		}

		/// <summary>
		/// Marks the workspace changed but refreshes only the status, leaving the tree as it is.
		/// </summary>
		public void invalidateStatus()
		{
			if( workspace != null )
			{
				bChanged = true;
				view.updateStatus();
			}
		}

		/// <summary>
		/// Refreshes the view for one node (for example HolderProjects after a project is added),
		/// then the status.
		/// </summary>
		public void invalidate( object o )
		{
			if( workspace != null )
			{
				bChanged = true;
				view.updateView( o );
				view.updateStatus();
			}
		}

		/// <summary>
		/// New workspace event handler
		/// </summary>
		/// <param name="filename">Workspace file name</param>
		public void onNewWorkspace( string filename )
		{
			if( view.confirmCloseWorkspace() == false )
				return;

			// The directory becomes the current directory, and the workspace is created, saved and
			// loaded again using only the bare file name, which resolves against that directory.
			string path	= Path.GetDirectoryName( filename );
			string name = Path.GetFileName( filename );

			Directory.SetCurrentDirectory( path );
			workspace = new sol.Workspace( name );
			workspace.save();
			workspace = sol.Workspace.Load( name );
			holderProjects = new ProjectsHolder( workspace );
			holderConfigs = new ConfigsHolder( workspace );
			
			// A freshly created workspace starts out unchanged, and unlike an opened workspace it
			// is not added to the recent list.
			bChanged = false;
			
			view.updateView();

			Log.Get().message( "Workspace \"{0}\" created", name );
		}

		/// <summary>
		/// Open workspace event handler
		/// </summary>
		/// <param name="filename">Workspace file name</param>
		public void onOpenWorkspace( string filename )
		{
			if( view.confirmCloseWorkspace() == false )
				return;

			try {
				workspace = sol.Workspace.Load( filename );
				holderProjects = new ProjectsHolder( workspace );
				holderConfigs = new ConfigsHolder( workspace );

				bChanged = false;
				// The first configuration becomes active when at least one exists. Otherwise the
				// previous active name stays as it is.
				if( workspace.NumConfigs > 0)
					activeConfiguration = workspace.getConfiguration( 0 ).Name;
				addRecentFile( filename );

				Log.Get().message( "Workspace \"{0}\" opened", workspace.Name );
			} catch( sol.Exception e ) {
				Log.Get().message( "Unable to open workspace:\n{0}\n", e.Message );
				workspace = null;
			} catch( System.Exception ex ) {
				Log.Get().message( "Unable to open workspace. System error:\n{0}\n", ex.Message );
				workspace = null;
			}
			view.updateView();
			view.clearItemProperties();
		}

		/// <summary>
		/// Save workspace event handler
		/// </summary>
		public void onSaveWorkspace()
		{
			// The workspace file is saved first, then each project by index. This expects a
			// workspace to be open.
			workspace.save();
			int numProj = workspace.NumProjects;
			for( int i=0; i<numProj; i++ )
			{
				workspace.saveProject( i );
			}
			bChanged = false;
			view.updateStatus();
			Log.Get().message( "Workspace {0} saved", workspace.Name );
		}

		/// <summary>
		/// Save workspace as event handler. The workspace stays open under the new file name.
		/// </summary>
		/// <param name="filename">New workspace file name</param>
		public void onSaveWorkspaceAs( string filename )
		{
			workspace.setFileName( filename );
			// Setting the new file name first lets WorkingFolder reflect it, so the save runs with
			// the new workspace folder as the current directory.
			Directory.SetCurrentDirectory( workspace.WorkingFolder );
			onSaveWorkspace();
			addRecentFile( filename );
			view.updateView();
		}

		/// <summary>
		/// Close workspace event handler. Clears internal members.
		/// </summary>
		public void onCloseWorkspace()
		{
			if( view.confirmCloseWorkspace() == true )
			{
				// Only the workspace and its holders are cleared. The active configuration name
				// and the recent list are kept.
				Log.Get().message( "Workspace {0} closed.", workspace.Name );
				workspace = null;
				holderProjects = null;
				holderConfigs = null;
				view.updateView();
				view.clearItemProperties();
			}
		}

		/// <summary>
		/// On quit event handler
		/// </summary>
		public void onQuit()
		{
			if( view.confirmCloseWorkspace() == true )
			{
				// Log settings and view state are saved only when the close is confirmed. Recent
				// files need no saving here because addRecentFile already stores them.
				Log.Get().saveSettings();
				view.saveState();
				Gtk.Application.Quit();
			}
		}

		public void onEditPreferences()
		{
			Utils.PrefsEditor.Controller prefsManager = new Utils.PrefsEditor.Controller();
			prefsManager.run();
		}

		public void onValidateWorkspace()
		{
			Log.Get().clear();
			Log.Get().messageSeparator();

			// A null result is treated as no active configuration, and the user is told to pick
			// one.
			Configuration conf = Workspace.getConfiguration( ActiveConfiguration );
			if( conf == null )
			{
				Log.Get().message( "Error! Active configuration is not set." );
				MsgBox.Show( MsgBox.Type.Exclamation, MsgBox.ButtonSet.Ok,
						"Active configuration is not set.\nYou should set active configuration to validate workspace." );
				return;
			}

			Log.Get().message( "Validating configuration \"{0}\"...", conf.Name );

			Log.Get().messageSkip();

			int num = Workspace.NumProjects;
			// Stops at the first invalid project, so projects after it are not reported at all.
			for( int i=0; i<num; i++ )
			{
				if( conf.isValid( Workspace.getProject( i ) ) == false )
				{
					Log.Get().message( "Error! Project \"{0}\" is not valid.\n", Workspace.getProject( i ).Name );
					return;
				}
				else
				{
					Log.Get().message( "Project \"{0}\" is Ok.\n", Workspace.getProject( i ).Name );
				}
			}

			Log.Get().messageSeparator();
			Log.Get().message( "Workspace is Ok!\n" );
		}

		/// <summary>
		/// Generate build information for active configuration
		/// </summary>
		public void onBuildWorkspace()
		{
			Log.Get().clear();
			Log.Get().messageSeparator();

			Configuration conf = Workspace.getConfiguration( ActiveConfiguration );
			if( conf == null )
			{
				Log.Get().message( "Error! Active configuration is not set." );
				MsgBox.Show( MsgBox.Type.Exclamation, MsgBox.ButtonSet.Ok,
						"Active configuration is not set.\nYou should set active configuration to build workspace." );
				return;
			}

			Log.Get().message( "Generating build information for configuration \"{0}\"...", conf.Name );

			Log.Get().messageSkip();

			Log.Get().message( "Checking projects validity...\n" );
			// Every project is checked before anything is processed. A single invalid project
			// aborts the build with no output and no summary line.
			int numProjects = Workspace.NumProjects;
			for( int i=0; i<numProjects; i++ )
			{
				if( conf.isValid( Workspace.getProject( i ) ) == false )
				{
					Log.Get().message( "Error! Project \"{0}\" is not valid. Check configuration properties and try again.\n", Workspace.getProject( i ).Name );
					return;
				}
			}
			Log.Get().message( "Configuration ok." );

			int numBuild = 0;
			try {
				Log.Get().message( "Processing workspace..." );
				// The workspace-level step runs before any project.
				conf.processWorkspace( Workspace );

				Log.Get().message( "Processing projects..." );
				for( int i=0; i<numProjects; i++ )
				{
					Project p = Workspace.getProject( i );
					Log.Get().message( "> {0}", p.Name );
					conf.processProject( p );
					numBuild ++;
				}
			} catch( sol.Exception e ) {
				Log.Get().message( "Error: {0}", e.Message );
				return;
			} finally {
				Log.Get().messageSeparator();
				Log.Get().message( "Processed {0} projects.", numBuild );
			}
		}

		/// <summary>
		/// Generate build information for active configuration
		/// </summary>
		public void onBuildProjects( object[] objects )
		{
			Log.Get().clear();
			Log.Get().messageSeparator();

			Configuration conf = Workspace.getConfiguration( ActiveConfiguration );
			if( conf == null )
			{
				Log.Get().message( "Error! Active configuration is not set." );
				MsgBox.Show( MsgBox.Type.Exclamation, MsgBox.ButtonSet.Ok,
						"Active configuration is not set.\nYou should set active configuration to build project." );
				return;
			}

			Log.Get().message( "Generating project(s) build information for configuration \"{0}\"...", conf.Name );

			Log.Get().messageSkip();

			// Accepts Project objects directly, or ProjectRecord tree nodes unwrapped to their
			// Project. Any other selected object is skipped without a message, so a selection with
			// neither gives "Processed 0 projects."
			ArrayList projects = new ArrayList();
			foreach( object o in objects )
			{
				if( o is sol.Project )
				{
					projects.Add( o );
				}
				else if( o is sol.Workspace.ProjectRecord )
				{
					projects.Add( ( o as sol.Workspace.ProjectRecord ).Project );
				}
			}

			Log.Get().message( "Checking projects validity...\n" );
			foreach( Project p in projects )
			{
				if( conf.isValid( p ) == false )
				{
					Log.Get().message( "Error! Project \"{0}\" is not valid. Check configuration properties and try again.\n", p.Name );
					return;
				}
			}
			Log.Get().message( "Configuration ok." );

			int numBuild = 0;
			try {
				Log.Get().message( "Processing projects..." );
				// Unlike onBuildWorkspace, this does not run processWorkspace, only processProject
				// for each selected project.
				foreach( Project p in projects )
				{
					Log.Get().message( "> {0}", p.Name );
					conf.processProject( p );
					numBuild ++;
				}
			} catch( sol.Exception e ) {
				Log.Get().message( "Error: {0}", e.Message );
				return;
			} finally {
				Log.Get().messageSeparator();
				Log.Get().message( "Processed {0} projects.", numBuild );
			}
		}

		public void onAddNewProject()
		{
			string path;
			if( Utils.ProjectFileChooser.Controller.ChooseFile( Utils.ProjectFileChooser.Controller.Action.Save, "Select location for new project", out path ) )
			{
				// The project's name is the chosen file name without its extension. For example,
				// "/x/game" gives a project named "game" saved as "/x/game.sp", while
				// "/x/game.proj" keeps its own extension.
				Project p = new sol.Project( Path.GetFileNameWithoutExtension( path ) );
				if( Path.HasExtension( path ) == false )
					path += ".sp"; // If the user did not provide an extension when choosing the save file, we give the project the default ".sp" extension
				p.save( path );
				p = null;
				// The project file is written to disk before it is added to the workspace by path.
				workspace.addProject( path );
				
				invalidate( HolderProjects );

				Log.Get().message( "Project \"{0}\" was added to workspace", path );
			}
		}

		public void onAddExistingProject()
		{
			Utils.AddExistingProjectWizard.Controller wizard = new Utils.AddExistingProjectWizard.Controller( this );
			wizard.run();
		}

		public void onAddNewConfiguration()
		{
			// The workspace is marked changed only when the wizard returns true.
			if( Utils.NewConfigWizard.Controller.Run( this ) == true )
			{
				bChanged = true;
				view.updateView();
			}
		}

		public Configuration[] getCompatibleConfigs( Configuration config )
		{
			int numConfigs = workspace.NumConfigs;
			ArrayList configs = new ArrayList();
			for( int i=0; i<numConfigs; i++ )
			{
				// Keeps each workspace configuration whose compatibility with the given one is
				// anything other than Compatibility.None.
				if( config.isCompatible( workspace.getConfiguration( i ) ) != Compatibility.None )
				{
					configs.Add( workspace.getConfiguration( i ) );
				}
			}
			return (Configuration[])configs.ToArray( typeof( Configuration ) );
		}

		public void onPopupMenu( object[] objects )
		{
			PopupMenu.Controller.MenuType type = PopupMenu.Controller.MenuType.Unknown;

			if( objects.Length == 0 )
				return;

			// A single workspace or holder node maps straight to its menu. Any other single object
			// goes through the common-type search below, which always succeeds for one object.
			if( objects.Length == 1 )
			{
				object o = objects[ 0 ];

				if( o is sol.Workspace )
				{
					type = PopupMenu.Controller.MenuType.Workspace;
				}
				else if( o is ProjectsHolder )
				{
					type = PopupMenu.Controller.MenuType.Projects;
				}
				else if( o is ConfigsHolder )
				{
					type = PopupMenu.Controller.MenuType.Configurations;
				}
			}

			if( type == PopupMenu.Controller.MenuType.Unknown )
			{
				// Starts from the first object's type and widens t to the base type of each object
				// it derives from. The search fails when an object's type is neither t nor a
				// subclass of t, unless both are Configuration subclasses. For example, two
				// different Configuration subclasses A and B keep t as A, which still maps to
				// MenuType.Configuration.
				System.Type t = objects[ 0 ].GetType();
				bool found = true;
				foreach( object o in objects )
				{
					if( t.IsSubclassOf( o.GetType() ) )
					{
						t = o.GetType();
					}

					if( o.GetType().IsSubclassOf( t ) == false && o.GetType() != t )
					{
						if( o.GetType().IsSubclassOf( typeof( Configuration ) ) == false || t.IsSubclassOf( typeof( Configuration ) ) == false )
						{
							found = false;
							break;
						}
					}
				}

				if( found == true )
				{
					// Checked in this order, so the first matching base type decides the menu.
					if( t == ( typeof( sol.Workspace.ProjectRecord ) ) ||
						t.IsSubclassOf( typeof( sol.Workspace.ProjectRecord) ) )
					{
						type = PopupMenu.Controller.MenuType.Project;
					}
					else if( t == ( typeof( sol.Folder ) ) ||
						t.IsSubclassOf( typeof( sol.Folder) ) )
					{
						type = PopupMenu.Controller.MenuType.Folder;
					}
					else if( t == ( typeof( sol.Item ) ) ||
						t.IsSubclassOf( typeof( sol.Item) ) )
					{
						type = PopupMenu.Controller.MenuType.Item;
					}
					else if( t == ( typeof( sol.Configuration ) ) ||
						t.IsSubclassOf( typeof( sol.Configuration) ) )
					{
						type = PopupMenu.Controller.MenuType.Configuration;
					}
				}
			}

			// No menu opens for mixed selections or for types with no menu.
			if( type != PopupMenu.Controller.MenuType.Unknown )
			{
				popupController.popup( type, objects );
			}
		}

		/// <summary>
		/// Same mapping for a single object, except that the type is passed to the popup controller
		/// even when it stays Unknown.
		/// </summary>
		public void onPopupMenu( object o )
		{
			PopupMenu.Controller.MenuType type = PopupMenu.Controller.MenuType.Unknown;

			if( o is sol.Workspace )
			{
				type = PopupMenu.Controller.MenuType.Workspace;
			}
			else if( o is ProjectsHolder )
			{
				type = PopupMenu.Controller.MenuType.Projects;
			}
			else if( o is ConfigsHolder )
			{
				type = PopupMenu.Controller.MenuType.Configurations;
			}
			else if( o is sol.Workspace.ProjectRecord )
			{
				type = PopupMenu.Controller.MenuType.Project;
			}
			else if( o is sol.Folder )
			{
				type = PopupMenu.Controller.MenuType.Folder;
			}
			else if( o is sol.Item )
			{
				type = PopupMenu.Controller.MenuType.Item;
			}
			else if( o is sol.Configuration )
			{
				type = PopupMenu.Controller.MenuType.Configuration;
			}

			popupController.popup( type, new object[] { o } );
		}

		public void onManageDependencies( Project p )
		{
			DepsManager.Controller depsMgr = new DepsManager.Controller( Workspace, p );
			depsMgr.run();
			if( depsMgr.Changed == true )
			{
				bChanged = true;
				// Dependency changes refresh only the status, not the tree.
				view.updateStatus();
			}
		}

		public void onRenameProject( Project p )
		{
			InputDialog diag = new InputDialog( "Rename project",
				string.Format( "Enter new name for the project {0}", p.Name ) );
			diag.DefaultValue = p.Name;

			if( diag.Run() == true )
			{
				string newName = diag.Result;
				// The record is looked up before the name is checked, because the file paths below
				// come from its RelativePath and Name.
				sol.Workspace.ProjectRecord rec = Workspace.getProjectRecord( p );
				if( newName.Length == 0 )
				{
					MsgBox.Show( MsgBox.Type.Error, MsgBox.ButtonSet.Ok, "Project name can not be empty" );
					return;
				}

				try {
					string oldName = p.Name;
					// The new file always gets the ".sp" extension, whatever the old file used.
					string file = newName + ".sp";
					string path = System.IO.Path.Combine( Workspace.WorkingFolder, Util.ConvertToSystemPath( Util.Combine( rec.RelativePath, rec.Name ) ) );
					string newPath = System.IO.Path.Combine( Workspace.WorkingFolder, Util.ConvertToSystemPath( Util.Combine( rec.RelativePath, file ) ) );
					// The file on disk is moved before the record and the project are renamed, so
					// a failed move leaves the model untouched. For example, a project at
					// RelativePath "libs" with record name "core.sp" renamed to "net" moves
					// libs/core.sp to libs/net.sp.
					System.IO.File.Move( path, newPath );
					rec.Name = file;
					rec.Project.Name = newName;
					Log.Get().message( "Renamed project {0} to {1}", oldName, newName );
					Log.Get().message( "New project is located at {0}", Util.Combine( rec.RelativePath, rec.Name ) );

					// The whole workspace is saved right away so the stored record points at the
					// moved file.
					onSaveWorkspace();
					view.updateView();
				} catch( System.Exception ex ) {
					Log.Get().message( "Failed to rename project {0}:\n{1}", p.Name, ex.Message );
					MsgBox.Show( MsgBox.Type.Error, MsgBox.ButtonSet.Ok, "Failed to rename project {0}:\n{1}", p.Name, ex.Message );
				}
			}
		}

		public void onRemoveConfiguration( Configuration config )
		{
			Utils.RemoveConfigDialog.Controller diag = new Utils.RemoveConfigDialog.Controller( config.Name );
			if( diag.run() == true )
			{
				Workspace.removeConfiguration( config );
				// Property sets are keyed by configuration name. They are removed from the
				// workspace and from every project only when the dialog's option is set.
				if( diag.RemoveConfigSets == true )
				{
					Workspace.removeConfigProperties( config.Name );
					int num = Workspace.NumProjects;
					for( int i=0; i<num; i++ )
					{
						Workspace.getProject( i ).removeConfigProperties( config.Name );
					}
				}

				invalidate();
			}
		}

		public void onRenameConfiguration( Configuration config )
		{
			InputDialog diag = new InputDialog( "Rename configuration",
				string.Format( "Enter new name for configuration {0}", config.Name ) );
			diag.DefaultValue = config.Name;

			if( diag.Run() == true )
			{
				string oldName = config.Name;
				string newName = diag.Result;
				if( newName.Length == 0 )
				{
					MsgBox.Show( MsgBox.Type.Error, MsgBox.ButtonSet.Ok, "Configuration name can not be empty." );
					return;
				}
				
				// The duplicate check is skipped when the name is unchanged, so confirming the
				// same name just re-keys the property sets under that name.
				if( newName != oldName && Workspace.getConfiguration( newName ) != null )
				{
					MsgBox.Show( MsgBox.Type.Error, MsgBox.ButtonSet.Ok, "Configuration named \"{0}\" already exists in workspace.", newName );
					return;
				}

				int numProjects = Workspace.NumProjects;
				for( int i=0; i<numProjects; i++ )
				{
					sol.Project proj = Workspace.getProject( i );
					// Each project's property set is read, removed under the old name and added
					// under the new one. The workspace's own set is then moved the same way.
					ConfigProperties props = proj.getConfigProperties( oldName );
					proj.removeConfigProperties( oldName );
					proj.addConfigProperties( newName, props );
				}

				ConfigProperties props2 = Workspace.getConfigProperties( oldName );
				Workspace.removeConfigProperties( oldName );
				Workspace.addConfigProperties( newName, props2 );

				config.Name = newName;
				// The active configuration follows the rename, so build and validate still find
				// it.
				if( activeConfiguration == oldName )
					activeConfiguration = newName;

				invalidate();
				view.updateView();
			}
		}

		public void onEditProperties( object[] objects )
		{
			Configs.Controller configsMgr = new Configs.Controller( this, objects );
			ArrayList configs = new ArrayList();
			foreach( object o in objects )
			{
				if( o is sol.Configuration )
					configs.Add( ( o as sol.Configuration ).Name );
			}

			// With no configuration in the selection, the editor opens on the active
			// configuration.
			if( configs.Count == 0 )
				configs.Add( ActiveConfiguration );

			configsMgr.setInitialConfigs( (string[])configs.ToArray( typeof( string ) ) );

			configsMgr.Run();
			if( configsMgr.Changed == true )
			{
				bChanged = true;
				view.updateStatus();
			}
		}

		/// <summary>
		/// One row of the properties pane. Values lists the allowed choices and may be null, and
		/// the base Change does nothing, so these rows cannot be edited.
		/// </summary>
		internal class ItemProperty
		{
			public string Property;
			public string Value;
			public bool IsEditable;
			public string[] Values;
			
			public ItemProperty( string p, string v )
				: this( p, v, false, null )
			{
			}

			public ItemProperty( string p, string v, bool isEditable, string[] values )
			{
				Property = p;
				Value = v;
				IsEditable = isEditable;
				Values = values;
			}

			public virtual void Change( string newValue ) {}
		}

		internal class ItemPropertyItemType : ItemProperty
		{
			private sol.Item item;
			
			/// <summary>
			/// The choices come from the active configuration's item types, or are null when there
			/// is no active configuration.
			/// </summary>
			public ItemPropertyItemType( string p, sol.Item item, string[] values )
				: base( p, item.Type, true, values )
			{
				this.item = item;
			}

			/// <summary>
			/// Writes the new type to the item, then updates Value to match.
			/// </summary>
			public override void Change( string newValue )
			{
				item.Type = newValue;
				Value = newValue;
			}
		}

		internal class ItemPropertyItemSkipped : ItemProperty
		{
			private sol.Item item;
			private sol.Configuration activeConfig;

			public ItemPropertyItemSkipped( string p, sol.Configuration active, sol.Item item )
				: base( p, active.isSkipped( item ) == true ? "True" : "False", true, new string[] { "True", "False" } )
			{
				this.item = item;
				activeConfig = active;
			}

			public override void Change( string newValue )
			{
				// Any value other than "True" counts as not skipped.
				if( newValue == "True" )
				{
					activeConfig.setItemSkippedStatus( item, true );
					Value = "True";
				}
				else
				{
					activeConfig.setItemSkippedStatus( item, false );
					Value = "False";
				}
			}
		}

		internal class ItemPropertyProjectSkipped : ItemProperty
		{
			private sol.Project project;
			private sol.Configuration activeConfig;

			public ItemPropertyProjectSkipped( string p, sol.Configuration active, sol.Project project )
				: base( p, active.isSkipped( project ) == true ? "True" : "False", true, new string[] { "True", "False" } )
			{
				this.project = project;
				activeConfig = active;
			}

			public override void Change( string newValue )
			{
				// Works the same as the item row, but sets the project's skipped status in the
				// active configuration.
				if( newValue == "True" )
				{
					activeConfig.setProjectSkippedStatus( project, true );
					Value = "True";
				}
				else
				{
					activeConfig.setProjectSkippedStatus( project, false );
					Value = "False";
				}
			}
		}

		internal ItemProperty[] getItemProperties( object o )
		{
			ArrayList properties = new ArrayList();
			sol.Configuration activeConfig = null;
			// If no active configuration is set, or its name is not found, activeConfig stays null
			// and the type choices and "Excluded from build" rows are left out.
			if( ActiveConfiguration != null )
				activeConfig = Workspace.getConfiguration( ActiveConfiguration );

			if( o is sol.Folder )
			{
				sol.Folder folder = (sol.Folder)o;
				properties.Add( new ItemProperty( "Folder name", folder.Name ) );
				properties.Add( new ItemProperty( "ID", folder.Id.ToString() ) );
				properties.Add( new ItemProperty( "Contains", folder.NumItems.ToString() ) );
			}
			else if( o is sol.Item )
			{
				sol.Item item = (sol.Item)o;
				properties.Add( new ItemProperty( "File name", item.Name ) );
				properties.Add( new ItemPropertyItemType( "Type", item, ( activeConfig != null ? activeConfig.Info.ItemTypes : null ) ) );
				if( activeConfig != null )
				{
					properties.Add( new ItemPropertyItemSkipped( "Excluded from build", activeConfig, item ) );
				}
				// The full path is the working folder, then the relative path of the owning
				// project's record, then the item name.
				properties.Add( new ItemProperty( "Full path", Util.ConvertToSystemPath( Util.Combine( Workspace.WorkingFolder, Util.Combine( Workspace.getProjectRecord( item.Parent.Project ).RelativePath, item.Name ) ) ) ) );
				properties.Add( new ItemProperty( "ID", item.Id.ToString() ) );
			}
			else if( o is sol.Project || o is sol.Workspace.ProjectRecord )
			{
				// A ProjectRecord is used as it is, while a bare Project is resolved to its record
				// through the workspace.
				sol.Workspace.ProjectRecord prec = o as sol.Workspace.ProjectRecord;
				if( prec == null )
				{
					prec = Workspace.getProjectRecord( (sol.Project)o );
				}

				properties.Add( new ItemProperty( "Project name", prec.Project.Name ) );
				if( activeConfig != null )
				{
					properties.Add( new ItemPropertyProjectSkipped( "Excluded from build", activeConfig, prec.Project ) );
				}
				properties.Add( new ItemProperty( "Full path", Util.ConvertToSystemPath( Util.Combine( Workspace.WorkingFolder, Util.Combine( prec.RelativePath, prec.Name ) ) ) ) );
				properties.Add( new ItemProperty( "ID", prec.Id.ToString() ) );
			}
			else if( o is sol.Configuration )
			{
				sol.Configuration config = (sol.Configuration)o;
				properties.Add( new ItemProperty( "Configuration name", config.Name ) );
				properties.Add( new ItemProperty( "Type", config.Info.Description ) );
			}

			// Objects of any other type give an empty array.
			return (ItemProperty[])properties.ToArray( typeof( ItemProperty ) );
		}

		private void initRecentFilesList()
		{
			recentFiles = new ArrayList();

			// Reads Recent0 to Recent4 and skips missing keys, so the list can be shorter than
			// maxRecentFiles.
			for( int i=0; i<maxRecentFiles; i++ )
			{
				string key = string.Format( "Recent{0}", i );
				string fileName;
				if( Settings.Get().getProperty( key, out fileName ) == true )
				{
					recentFiles.Add( fileName );
				}
			}
		}

		private void saveRecentFilesList()
		{
			// Writes the first min(maxRecentFiles, Count) entries to the keys Recent0 upward.
			for( int i=0; i<Math.Min( maxRecentFiles, recentFiles.Count ); i++ )
			{
				string key = string.Format( "Recent{0}", i );
				Settings.Get().setProperty( key, (string)recentFiles[i] );
			}
		}

		/// <summary>
		/// Gets the recent files list
		/// </summary>
		/// <returns></returns>
		public string[] getRecentFiles()
		{
			return (string[])recentFiles.ToArray( typeof( string ) );
		}

		/// <summary>
		/// Adds file to recent list
		/// </summary>
		/// <param name="fileName"></param>
		public void addRecentFile( string fileName )
		{
			// Moves an existing entry to the front instead of adding it twice. Matching is exact
			// string equality.
			if( recentFiles.Contains( fileName ) == true )
			{
				recentFiles.Remove( fileName );
			}

			recentFiles.Insert( 0, fileName );

			// Trims to maxRecentFiles. For example, adding f to [a,b,c,d,e] gives [f,a,b,c,d,e],
			// which becomes [f,a,b,c,d], while adding c gives [c,a,b,d,e].
			if( recentFiles.Count > maxRecentFiles )
			{
				recentFiles.RemoveRange( maxRecentFiles, recentFiles.Count - maxRecentFiles );
			}

			saveRecentFilesList();
		}
	}
}
