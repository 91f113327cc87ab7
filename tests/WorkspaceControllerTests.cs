/*
 * Drives the workspace controller end to end through its GTK windows, then checks the window
 * title, the flattened rows of the workspace tree, the saved files and the stored settings. A
 * dialog is answered in advance: Gui.answer pairs a dialog title with a delegate that fills its
 * widgets and responds, so it must be registered before the menu item or command that opens that
 * dialog. File chooser delegates take one step toward the wanted path per call and respond only
 * once the chooser shows it, so they rely on being invoked again after each step. A "[*]" after
 * the workspace name in the title marks unsaved changes, as the title checks before and after
 * saving show.
 */
using System;
using System.IO;
using System.Reflection;
using NUnit.Framework;

using sol;

namespace solManager.Tests
{
	/// <summary>
	/// Every test builds on the base fixture's controller, directory and workspace file; most
	/// expected rows also show a "Debug" configuration that the tests do not add themselves.
	/// </summary>
	[TestFixture]
	public class WorkspaceControllerTests : WorkspaceFixture
	{
		[Test]
		public void newOpenSaveClose()
		{
			// A new workspace shows only the three heading rows: no projects and no
			// configurations.
			controller.onNewWorkspace( file );
			Assert.AreEqual( "demo - Sol manager", Gui.Title );
			Assert.AreEqual( new string[] { "Workspace <demo>", "Projects", "Configurations" }, Gui.TreeRows );

			// The project is written to disk and added to the model directly, not through a menu,
			// so invalidating the projects holder is what makes the tree show it and the title
			// gain the unsaved mark.
			new sol.Project( "app" ).save( Path.Combine( dir, "app.sp" ) );
			controller.Workspace.addProject( Path.Combine( dir, "app.sp" ) );
			controller.invalidate( controller.HolderProjects );
			Assert.AreEqual( "demo[*] - Sol manager", Gui.Title );
			Assert.Contains( "app", Gui.TreeRows );

			// Saving clears the mark, and closing leaves no workspace, a bare title and an empty
			// tree.
			controller.onSaveWorkspace();
			Assert.AreEqual( "demo - Sol manager", Gui.Title );
			controller.onCloseWorkspace();
			Assert.IsNull( controller.Workspace );
			Assert.AreEqual( "Sol manager", Gui.Title );
			Assert.AreEqual( 0, Gui.TreeRows.Length );

			// Reopening reads the project back from disk and puts the workspace file first in the
			// recent files list.
			controller.onOpenWorkspace( file );
			Assert.AreEqual( "demo - Sol manager", Gui.Title );
			Assert.AreEqual( new string[] { "Workspace <demo>", "Projects", "app", "Configurations" }, Gui.TreeRows );
			Assert.AreEqual( file, controller.getRecentFiles()[ 0 ] );
		}

		[Test]
		public void failedOpenLeavesNoWorkspace()
		{
			// The file has the workspace extension but unreadable content; the failed open must
			// not leave a partly loaded workspace behind.
			File.WriteAllText( Path.Combine( dir, "bad.sws" ), "not a workspace" );
			controller.onOpenWorkspace( Path.Combine( dir, "bad.sws" ) );
			Assert.IsNull( controller.Workspace );
			Assert.AreEqual( "Sol manager", Gui.Title );
			Assert.AreEqual( 0, Gui.TreeRows.Length );
		}

		[Test]
		public void activeConfigurationFollowsRefreshAndRename()
		{
			addConfiguration( "Release" );
			controller.ActiveConfiguration = "Release";
			Gtk.ComboBox combo = (Gtk.ComboBox)Gui.field( solManager.Workspace.View.Get(), "comboboxActiveCfg" );
			// the second refresh clears a combo that shows the active configuration
			controller.invalidate();
			controller.invalidate();
			// Both the controller and the combo must still name "Release" after the two refreshes.
			Assert.AreEqual( "Release", controller.ActiveConfiguration );
			Assert.AreEqual( "Release", combo.ActiveText );

			// Renaming the active configuration must carry the active choice and the combo text
			// over to the new name.
			Gui.answer( "Rename configuration", delegate( Gtk.Dialog d, Glade.XML xml ) {
				( (Gtk.Entry)xml.GetWidget( "entry" ) ).Text = "Final";
				d.Respond( Gtk.ResponseType.Ok );
			} );
			Gui.menu( "Rename", controller.Workspace.getConfiguration( "Release" ) );
			Assert.AreEqual( "Final", controller.ActiveConfiguration );
			Assert.AreEqual( "Final", combo.ActiveText );
		}

		[Test]
		public void importDirectory()
		{
			// Two files, one in a nested directory, are created under app/res for the import.
			Project p = addProject( "app", "exe" );
			Directory.CreateDirectory( Path.Combine( dir, "app/res/sub" ) );
			File.WriteAllText( Path.Combine( dir, "app/res/a.txt" ), "a" );
			File.WriteAllText( Path.Combine( dir, "app/res/sub/b.txt" ), "b" );
			controller.onSaveWorkspace();

			Gui.answer( "Select directory to import", delegate( Gtk.Dialog d, Glade.XML xml ) {
				Gtk.FileChooser chooser = (Gtk.FileChooser)d;
				if( chooser.Filename == Path.Combine( dir, "app/res" ) )
					d.Respond( Gtk.ResponseType.Ok );
				else
					chooser.SelectFilename( Path.Combine( dir, "app/res" ) );
			} );
			// Importing res puts its contents straight under the project: res itself gets no row,
			// and the folder is listed before the file.
			Gui.menu( "Import directory...", controller.Workspace.getProjectRecord( p ) );
			Assert.AreEqual( "demo[*] - Sol manager", Gui.Title );
			Assert.AreEqual( new string[] { "Workspace <demo>", "Projects", "app", "sub", "b.txt", "a.txt", "Configurations", "Debug" }, Gui.TreeRows );
			// In the model the folder sits at index 1, after a.txt, although the tree lists it
			// first, and the imported item's name keeps its path from the project directory while
			// its row shows only b.txt.
			Assert.AreEqual( "res/sub/b.txt", ( (Folder)p.RootFolder[ 1 ] )[ 0 ].Name );
		}

		[Test]
		public void saveAsAnotherFolder()
		{
			addProject( "app", "exe" );
			controller.onSaveWorkspace();
			// The saved contents are kept so the check at the end can show that Save as left the
			// original file untouched.
			string old = File.ReadAllText( file );
			Directory.CreateDirectory( Path.Combine( dir, "other" ) );

			// The chooser is moved to the "other" folder first and only then given the name, and
			// it is accepted once its full path matches.
			Gui.answer( "Save workspace as", delegate( Gtk.Dialog d, Glade.XML xml ) {
				Gtk.FileChooser chooser = (Gtk.FileChooser)d;
				if( chooser.Filename == Path.Combine( Path.Combine( dir, "other" ), "copy" ) )
					d.Respond( Gtk.ResponseType.Accept );
				else if( chooser.CurrentFolder != Path.Combine( dir, "other" ) )
					chooser.SetCurrentFolder( Path.Combine( dir, "other" ) );
				else
					chooser.CurrentName = "copy";
			} );
			( (Gtk.MenuItem)Gui.field( solManager.Workspace.View.Get(), "menuitem_SaveAs" ) ).Activate();
			Assert.AreEqual( "copy - Sol manager", Gui.Title );
			// The name "copy" gains the ".sws" extension, and the new path becomes the first
			// recent file.
			Assert.AreEqual( Path.Combine( dir, "other/copy.sws" ), controller.getRecentFiles()[ 0 ] );
			controller.onCloseWorkspace();

			controller.onOpenWorkspace( Path.Combine( dir, "other/copy.sws" ) );
			// The copy, opened from another folder, still lists the project and the configuration.
			Assert.AreEqual( new string[] { "Workspace <copy>", "Projects", "app", "Configurations", "Debug" }, Gui.TreeRows );
			Assert.AreEqual( old, File.ReadAllText( file ) );
		}

		[Test]
		public void preferences()
		{
			Gui.answer( "Preferences", delegate( Gtk.Dialog d, Glade.XML xml ) {
				( (Gtk.Entry)xml.GetWidget( "prop_gacutil" ) ).Text = "/usr/bin/gacutil";
				d.Respond( Gtk.ResponseType.Ok );
			} );
			// Reading through a new Settings instance on the same home shows the value was stored,
			// not only held in memory.
			controller.onEditPreferences();
			string gacutil;
			new Settings( Gui.Home ).getProperty( "gacutil", out gacutil );
			Assert.AreEqual( "/usr/bin/gacutil", gacutil );
		}

		[Test]
		public void exitStoresWindowPlaceAndRecentFiles()
		{
			controller.onSaveWorkspace();
			controller.onOpenWorkspace( file );
			bool stopped = false;
			// Quitting is queued on a zero-delay timeout so that it runs inside the main loop
			// started below.
			GLib.Timeout.Add( 0, delegate { controller.onQuit(); return false; } );
			// The 5000 ms guard stops the loop and sets the flag if quitting did not, so a broken
			// exit fails the test instead of hanging it.
			uint guard = GLib.Timeout.Add( 5000, delegate { stopped = true; Gtk.Application.Quit(); return false; } );
			Gtk.Application.Run();
			Assert.IsFalse( stopped, "Exit did not end the main loop" );
			// The guard is removed so it cannot fire during a later test.
			GLib.Source.Remove( guard );

			string place, recent;
			Assert.IsTrue( Settings.Get().getProperty( "WorkspaceView", out place ) );
			// The stored window place must hold four fields separated by ';'.
			Assert.AreEqual( 4, place.Split( ';' ).Length );
			Settings.Get().getProperty( "Recent0", out recent );
			Assert.AreEqual( file, recent );
		}

		[Test]
		public void addNewProject()
		{
			Gui.answer( "Select location for new project", delegate( Gtk.Dialog d, Glade.XML xml ) {
				Gtk.FileChooser chooser = (Gtk.FileChooser)d;
				// As with the other choosers, the folder is set first, then the name "lib", and
				// the answer is given once the full path matches.
				if( chooser.Filename == Path.Combine( dir, "lib" ) )
					d.Respond( Gtk.ResponseType.Ok );
				else if( chooser.CurrentFolder != dir )
					chooser.SetCurrentFolder( dir );
				else
					chooser.CurrentName = "lib";
			} );
			Gui.menu( "Add new project", controller.HolderProjects );
			// The new project is written as lib.sp in the chosen folder and becomes the
			// workspace's first project.
			Assert.AreEqual( "lib", Project.Load( Path.Combine( dir, "lib.sp" ) ).Name );
			Assert.AreEqual( "lib", controller.Workspace.getProject( 0 ).Name );
			Assert.Contains( "lib", Gui.TreeRows );
			Assert.AreEqual( "demo[*] - Sol manager", Gui.Title );
		}

		[Test]
		public void projectMenu()
		{
			// The third argument pairs a file name with its content, separated by '|'; the
			// expected rows show Main.cs in the project.
			Project app = addProject( "app", "exe", "Main.cs|class M { static void Main() {} }" );
			addProject( "lib", "library" );
			sol.Workspace.ProjectRecord rec = controller.Workspace.getProjectRecord( app );
			File.WriteAllText( Path.Combine( dir, "app/A.cs" ), "" );

			Gui.answer( "Add files", delegate( Gtk.Dialog d, Glade.XML xml ) {
				Gtk.FileChooser chooser = (Gtk.FileChooser)d;
				if( chooser.Filename == Path.Combine( dir, "app/A.cs" ) )
					d.Respond( Gtk.ResponseType.Ok );
				else
					chooser.SelectFilename( Path.Combine( dir, "app/A.cs" ) );
			} );
			Gui.menu( "Add files...", rec );
			Assert.Contains( "A.cs", Gui.TreeRows );
			Gui.answer( "Create folder", delegate( Gtk.Dialog d, Glade.XML xml ) {
				( (Gtk.Entry)xml.GetWidget( "entry" ) ).Text = "src";
				d.Respond( Gtk.ResponseType.Ok );
			} );
			Gui.menu( "Create folder", rec );
			// The new folder is listed before the files, and A.cs before Main.cs.
			Assert.AreEqual( new string[] { "Workspace <demo>", "Projects", "app", "src", "A.cs", "Main.cs", "lib", "Configurations", "Debug" }, Gui.TreeRows );

			// app depends on lib
			Gui.answer( "Project dependencies", delegate( Gtk.Dialog d, Glade.XML xml ) {
				// The dependency list shows one row per project with a check box in its first
				// column.
				Gtk.TreeView view = (Gtk.TreeView)xml.GetWidget( "treeviewProjects" );
				string path = Gui.row( view.Model, "lib" );
				Gtk.TreeIter iter;
				view.Model.GetIterFromString( out iter, path );
				// Setting the cell data for the "lib" row prepares the renderer for that row, so
				// the Activate call below toggles lib's box and not another row's.
				view.Columns[ 0 ].CellSetCellData( view.Model, iter, false, false );
				view.Columns[ 0 ].CellRenderers[ 0 ].Activate( null, view, path, new Gdk.Rectangle(), new Gdk.Rectangle(), 0 );
				d.Respond( Gtk.ResponseType.Close );
			} );
			Gui.menu( "Manage dependencies", rec );
			// the rename saves the workspace
			Gui.answer( "Rename project", delegate( Gtk.Dialog d, Glade.XML xml ) {
				( (Gtk.Entry)xml.GetWidget( "entry" ) ).Text = "main";
				d.Respond( Gtk.ResponseType.Ok );
			} );
			Gui.menu( "Rename", rec );
			// The rename writes main.sp in the project's folder and deletes app.sp.
			Assert.IsTrue( File.Exists( Path.Combine( dir, "app/main.sp" ) ) );
			Assert.IsFalse( File.Exists( Path.Combine( dir, "app/app.sp" ) ) );
			sol.Workspace saved = sol.Workspace.Load( file );
			Assert.AreEqual( "main", saved.getProject( 0 ).Name );
			// The workspace reloaded from disk has the new name and the dependency, so the
			// dependency was set before the rename's save.
			Assert.IsTrue( saved.IsDependsOn( saved.getProject( 0 ), saved.getProject( 1 ), false ) );

			// Building one project writes only its own main.mk, even though it depends on lib, and
			// writes no top-level Makefile.
			Gui.menu( "Build", rec );
			Assert.IsTrue( File.Exists( Path.Combine( dir, "app/main.mk" ) ) );
			Assert.IsFalse( File.Exists( Path.Combine( dir, "lib/lib.mk" ) ) );
			Assert.IsFalse( File.Exists( Path.Combine( dir, "Makefile" ) ) );

			// Removing the project leaves only lib, both in the model and in the tree, and marks
			// the workspace changed.
			Gui.menu( "Remove from workspace", rec );
			Assert.AreEqual( 1, controller.Workspace.NumProjects );
			Assert.AreEqual( new string[] { "Workspace <demo>", "Projects", "lib", "Configurations", "Debug" }, Gui.TreeRows );
			Assert.AreEqual( "demo[*] - Sol manager", Gui.Title );
		}

		[Test]
		public void folderAndItemMenus()
		{
			Project p = addProject( "app", "exe", "Main.cs|" );
			File.WriteAllText( Path.Combine( dir, "app/A.cs" ), "" );
			Gui.answer( "Create folder", delegate( Gtk.Dialog d, Glade.XML xml ) {
				( (Gtk.Entry)xml.GetWidget( "entry" ) ).Text = "src";
				d.Respond( Gtk.ResponseType.Ok );
			} );
			Gui.menu( "Create folder", controller.Workspace.getProjectRecord( p ) );
			// The new folder is at index 1 of the root folder, after Main.cs, in the model.
			Folder src = (Folder)p.RootFolder[ 1 ];
			Gui.answer( "Create folder", delegate( Gtk.Dialog d, Glade.XML xml ) {
				( (Gtk.Entry)xml.GetWidget( "entry" ) ).Text = "gen";
				d.Respond( Gtk.ResponseType.Ok );
			} );
			// A folder created from the src folder's menu is nested inside src.
			Gui.menu( "Create folder", src );
			Gui.answer( "Add files", delegate( Gtk.Dialog d, Glade.XML xml ) {
				Gtk.FileChooser chooser = (Gtk.FileChooser)d;
				if( chooser.Filename == Path.Combine( dir, "app/A.cs" ) )
					d.Respond( Gtk.ResponseType.Ok );
				else
					chooser.SelectFilename( Path.Combine( dir, "app/A.cs" ) );
			} );
			// Adding files from the src menu puts A.cs inside src, after gen.
			Gui.menu( "Add files...", src );
			Assert.AreEqual( new string[] { "Workspace <demo>", "Projects", "app", "src", "gen", "A.cs", "Main.cs", "Configurations", "Debug" }, Gui.TreeRows );

			// Two items are removed at once: Main.cs from the root folder and A.cs, which sits at
			// index 1 of src after gen.
			Gui.menu( "Remove from project", p.RootFolder[ 0 ], src[ 1 ] );
			Assert.AreEqual( new string[] { "Workspace <demo>", "Projects", "app", "src", "gen", "Configurations", "Debug" }, Gui.TreeRows );
			// Only gen is left in src.
			Assert.AreEqual( 1, src.NumItems );
		}

		[Test]
		public void newConfiguration()
		{
			Project p = addProject( "app", "exe" );
			// The workspace's Debug properties get a compiler value so the checks below can tell
			// whether properties were copied.
			controller.Workspace.getConfigProperties( "Debug" ).SetProperty( "Compiler", "gmcs" );
			// a .NET configuration with default properties, then two copied from "Debug": the workspace's properties only, and all
			foreach( string name in new string[] { "Plain", "Shared", "Copy" } )
			{
				// The wizard runs in three steps: the first Next leaves the start page, the second
				// takes the template choice and the third the name.
				Gui.answer( "New configuration", delegate( Gtk.Dialog d, Glade.XML xml ) {
					Gtk.Button next = (Gtk.Button)xml.GetWidget( "buttonNext" );
					next.Click();
					( (Gtk.RadioButton)xml.GetWidget( "radio_TemplateCopy" ) ).Active = name != "Plain";
					( (Gtk.CheckButton)xml.GetWidget( "checkbox_OnlyWorkspace" ) ).Active = name == "Shared";
					next.Click();
					( (Gtk.Entry)xml.GetWidget( "entry_ConfigName" ) ).Text = name;
					next.Click();
				} );
				Gui.menu( "Add new configuration", controller.HolderConfigs );
			}
			// The plain configuration is a .NET one with no compiler value and no project
			// properties.
			Assert.AreEqual( "sol.ConfigNET", controller.Workspace.getConfiguration( "Plain" ).GetType().FullName );
			Assert.IsNull( controller.Workspace.getConfigProperties( "Plain" ).GetProperty( "Compiler" ) );
			Assert.AreEqual( 0, p.getConfigProperties( "Plain" ).Properties.Count );
			// "Shared" copies only the workspace's properties, while "Copy" also copies the
			// project's Target from Debug.
			Assert.AreEqual( "gmcs", controller.Workspace.getConfigProperties( "Shared" ).GetProperty( "Compiler" ) );
			Assert.AreEqual( 0, p.getConfigProperties( "Shared" ).Properties.Count );
			Assert.AreEqual( "gmcs", controller.Workspace.getConfigProperties( "Copy" ).GetProperty( "Compiler" ) );
			Assert.AreEqual( "exe", p.getConfigProperties( "Copy" ).GetProperty( "Target" ) );
			Assert.AreEqual( new string[] { "Workspace <demo>", "Projects", "app", "Configurations", "Debug", "Plain", "Shared", "Copy" }, Gui.TreeRows );
			Assert.AreEqual( "demo[*] - Sol manager", Gui.Title );
		}

		[Test]
		public void removeConfiguration()
		{
			// Release is removed with its property sets kept and Debug with them removed, as
			// removeSets shows.
			Project p = addProject( "app", "exe" );
			addConfiguration( "Release" );
			foreach( string name in new string[] { "Release", "Debug" } )
			{
				bool removeSets = name == "Debug";
				Gui.answer( "Remove configuration \"" + name + "\"", delegate( Gtk.Dialog d, Glade.XML xml ) {
					( (Gtk.CheckButton)xml.GetWidget( "removeallcheck" ) ).Active = removeSets;
					d.Respond( Gtk.ResponseType.Ok );
				} );
				Gui.menu( "Remove", controller.Workspace.getConfiguration( name ) );
				Assert.IsNull( controller.Workspace.getConfiguration( name ) );
			}
			// Release's property sets outlive its configuration in the workspace and in the
			// project, while Debug's are gone from both.
			Assert.IsNotNull( controller.Workspace.getConfigProperties( "Release" ) );
			Assert.IsNotNull( p.getConfigProperties( "Release" ) );
			Assert.IsNull( controller.Workspace.getConfigProperties( "Debug" ) );
			Assert.IsNull( p.getConfigProperties( "Debug" ) );
			// With both configurations removed, the Configurations heading has no rows under it.
			Assert.AreEqual( new string[] { "Workspace <demo>", "Projects", "app", "Configurations" }, Gui.TreeRows );
		}

		[Test]
		public void configurationsDialog()
		{
			Project p = addProject( "app", "exe" );
			controller.onSaveWorkspace();
			string opened = null;
			Gui.answer( "Manage configurations", delegate( Gtk.Dialog d, Glade.XML xml ) {
				// Gui.edit gives back the value the cell held when it was opened, so the check
				// below sees the Target before the edit.
				opened = Gui.edit( (Gtk.TreeView)xml.GetWidget( "propertiesView" ), 1, "Target", "library" );
				d.Respond( Gtk.ResponseType.Close );
			} );
			Gui.menu( "Properties", controller.Workspace.getProjectRecord( p ) );
			Assert.AreEqual( "exe", opened );
			// Closing the dialog keeps the edit in the Debug properties and marks the workspace
			// changed.
			Assert.AreEqual( "library", p.getConfigProperties( "Debug" ).GetProperty( "Target" ) );
			Assert.AreEqual( "demo[*] - Sol manager", Gui.Title );

			// a list's dialog, closed unchanged, gives back the lines it opened on
			Gui.answer( "Edit list", delegate( Gtk.Dialog d, Glade.XML xml ) {
				d.Respond( Gtk.ResponseType.Ok );
			} );
			// The list dialog is built directly with two lines and answered with Ok without
			// changes.
			solManager.Workspace.Configs.Editors.ListEditorDlg list = new solManager.Workspace.Configs.Editors.ListEditorDlg( new string[] { "DEBUG", "TRACE" } );
			Assert.IsTrue( list.run() );
			Assert.AreEqual( new string[] { "DEBUG", "TRACE" }, list.Lines );

			// with no configuration the dialog lists no properties, as after "Clear value"
			controller.Workspace.removeConfiguration( controller.Workspace.getConfiguration( "Debug" ) );
			// The configurations controller is built directly with the project record as its
			// selection, after the only configuration has been removed.
			solManager.Workspace.Configs.Controller configs = new solManager.Workspace.Configs.Controller(
				controller, new object[] { controller.Workspace.getProjectRecord( p ) } );
			solManager.Workspace.Configs.View view = (solManager.Workspace.Configs.View)Gui.field( configs, "view" );
			view.updateProperties();
			Assert.AreEqual( 0, view.getActiveConfigNames().Length );
			Assert.AreEqual( 0, view.propertiesStore.IterNChildren() );
		}

		[Test]
		public void itemProperties()
		{
			Project p = addProject( "app", "exe", "notes.txt|notes" );
			Item item = p.RootFolder[ 0 ];
			item.Type = "None";
			solManager.Workspace.View view = solManager.Workspace.View.Get();
			Gtk.TreeView props = (Gtk.TreeView)Gui.field( view, "itempropsview" );
			// what a click on a row of the workspace tree shows
			MethodInfo show = typeof( solManager.Workspace.View ).GetMethod( "updateItemProperties", BindingFlags.NonPublic | BindingFlags.Instance );
			show.Invoke( view, new object[] { item } );
			string[] opened = new string[ 4 ];
			// The values seen on opening trace the edits: Type was "None", the first exclusion
			// edit opens at False and the second at True after it.
			opened[ 0 ] = Gui.edit( props, 1, "Type", "EmbeddedResource" );
			opened[ 1 ] = Gui.edit( props, 1, "Excluded from build", "True" );
			opened[ 2 ] = Gui.edit( props, 1, "Excluded from build", "False" );
			// The project record's own "Excluded from build" row opens at False, independent of
			// the item's.
			show.Invoke( view, new object[] { controller.Workspace.getProjectRecord( p ) } );
			opened[ 3 ] = Gui.edit( props, 1, "Excluded from build", "True" );
			Assert.AreEqual( new string[] { "None", "False", "True", "False" }, opened );
			Assert.AreEqual( "demo[*] - Sol manager", Gui.Title );

			// Saving, closing and reopening shows that the edits were written to the files and not
			// only kept in the open workspace.
			controller.onSaveWorkspace();
			controller.onCloseWorkspace();
			controller.onOpenWorkspace( file );
			p = controller.Workspace.getProject( 0 );
			Configuration debug = controller.Workspace.getConfiguration( "Debug" );
			Assert.AreEqual( "EmbeddedResource", p.RootFolder[ 0 ].Type );
			// The item was excluded and then included again, so Debug does not skip it, while the
			// project itself is skipped.
			Assert.IsFalse( debug.isSkipped( p.RootFolder[ 0 ] ) );
			Assert.IsTrue( debug.isSkipped( p ) );
		}

		[Test]
		public void addExistingProjectActions()
		{
			addConfiguration( "Release" );
			addConfiguration( "Test" );
			controller.invalidate();
			// properties for three configurations of the workspace and one that it does not use
			Project p = new Project( "lib" );
			// The project's property sets match the workspace's three configurations plus "Old",
			// which the workspace lacks.
			foreach( string name in new string[] { "Debug", "Release", "Test", "Old" } )
			{
				ConfigProperties cp = new ConfigProperties( new string[] { "NET" } );
				cp.SetProperty( "Target", "library" );
				p.addConfigProperties( name, cp );
			}
			string path = Path.Combine( dir, "lib.sp" );
			p.save( path );

			string[] opened = new string[ 3 ];
			Gui.answer( "Add existing project", delegate( Gtk.Dialog d, Glade.XML xml ) {
				( (Gtk.Entry)xml.GetWidget( "prjentry" ) ).Text = path;
				Gtk.Button next = (Gtk.Button)xml.GetWidget( "buttonNext" );
				next.Click();
				Gtk.TreeView actions = (Gtk.TreeView)xml.GetWidget( "configsetupview" );
				// Release's row opens at the default "Keep unchanged" before it is set to
				// overwrite.
				opened[ 0 ] = Gui.edit( actions, 1, "Release", "Create new (overwrite old)" );
				Gui.edit( actions, 1, "Test", "Create new (overwrite old)" );
				// Test is set twice, so its second opening shows "Create new (overwrite old)"
				// before it becomes "rename old".
				opened[ 1 ] = Gui.edit( actions, 1, "Test", "Create new (rename old)" );
				opened[ 2 ] = Gui.edit( actions, 1, "Old", "Remove" );
				next.Click();
			} );
			Gui.menu( "Add existing project", controller.HolderProjects );
			// Old's row also opens at "Keep unchanged", which is the default for every row.
			Assert.AreEqual( new string[] { "Keep unchanged", "Create new (overwrite old)", "Keep unchanged" }, opened );

			p = controller.Workspace.getProject( 0 );
			// Kept sets stay as they were, an overwritten one loses its Target, and a renamed one
			// keeps its values under the suffix "_old".
			Assert.AreEqual( "library", p.getConfigProperties( "Debug" ).GetProperty( "Target" ) );
			Assert.IsNull( p.getConfigProperties( "Release" ).GetProperty( "Target" ) );
			Assert.IsNull( p.getConfigProperties( "Test" ).GetProperty( "Target" ) );
			Assert.AreEqual( "library", p.getConfigProperties( "Test_old" ).GetProperty( "Target" ) );
			// The removed set is gone from the project.
			Assert.IsNull( p.getConfigProperties( "Old" ) );
			Assert.Contains( "lib", Gui.TreeRows );
		}
	}
}
