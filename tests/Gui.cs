using System;
using System.Collections;
using System.IO;
using System.Reflection;
using NUnit.Framework;

using sol;

namespace solManager.Tests
{
	/// <summary>
	/// The program's workspace controller, built once for all tests, with settings that are not empty
	/// </summary>
	public class Gui
	{
		/// <summary>
		/// Built once and shared by every fixture, since Gtk.Application.Init runs here only on the
		/// first call.
		/// </summary>
		static solManager.Workspace.Controller controller;
		public static string Home;

		public static solManager.Workspace.Controller Get()
		{
			if( controller == null )
			{
				// A new settings folder for each run, so stored preferences and recent files start
				// fresh.
				Home = Path.Combine( Path.GetTempPath(), "soltest-home-" + Guid.NewGuid() );
				Directory.CreateDirectory( Home );
				new Settings( Home ).setProperty( "gacutil", "gacutil" );
				Gtk.Application.Init();
				// file choosers list no recent files, which the tests delete
				Gtk.Settings.Default.SetLongProperty( "gtk-recent-files-max-age", 0, "" );
				controller = new solManager.Workspace.Controller();
			}
			return controller;
		}

		/// <summary>
		/// Reads a private instance field by name; a wrong name makes GetField return null, and the
		/// call then throws NullReferenceException.
		/// </summary>
		internal static object field( object o, string name )
		{
			return o.GetType().GetField( name, BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( o );
		}

		public static string Title
		{
			get { return solManager.Workspace.View.GetMainWindow().Title; }
		}

		/// <summary>Names shown in the workspace tree, depth first</summary>
		public static string[] TreeRows
		{
			get
			{
				ArrayList rows = new ArrayList();
				// Column 1 holds the shown name; Foreach visits rows depth first, and returning
				// false goes on to the next row.
				Gtk.TreeStore store = (Gtk.TreeStore)field( solManager.Workspace.View.Get(), "treeStore" );
				store.Foreach( delegate( Gtk.TreeModel model, Gtk.TreePath path, Gtk.TreeIter iter ) {
					rows.Add( (string)model.GetValue( iter, 1 ) );
					return false;
				} );
				return (string[])rows.ToArray( typeof( string ) );
			}
		}

		/// <summary>Text of the Log window</summary>
		public static string LogText
		{
			get
			{
				object view = field( field( solManager.Utils.Log.Get(), "controller" ), "view" );
				return ( (Gtk.TextView)field( view, "textView" ) ).Buffer.Text;
			}
		}

		public delegate void Answer( Gtk.Dialog dialog, Glade.XML xml );

		/// <summary>
		/// Answers the next dialog titled 'title' from the main loop that runs it, as the user would,
		/// again while it stays open: a file chooser shows a file only once its folder is read.
		/// 'xml' holds the dialog's Glade widgets, null for a dialog built in code.
		/// </summary>
		public static void answer( string title, Answer answer )
		{
			// Captured by the timer: after the first match only this window is answered again.
			Gtk.Window dialog = null;
			// Polls every 20 ms from the main loop that runs the dialog. Returning true keeps
			// polling, so one dialog can be answered step by step, e.g. select a file first and
			// respond once it reads back.
			GLib.Timeout.Add( 20, delegate {
				// Stops the timer once the answered dialog is hidden; otherwise it would poll for
				// good.
				if( dialog != null && !dialog.Visible )
					return false;
				foreach( Gtk.Window w in Gtk.Window.ListToplevels() )
				{
					if( w.Visible && w.Title == title && ( dialog == null || w == dialog ) )
					{
						dialog = w;
						answer( (Gtk.Dialog)w, Glade.XML.GetWidgetTree( w ) );
					}
				}
				return true;
			} );
		}

		/// <summary>Opens the right-click menu of the objects, as the tree does, and activates its item 'label'</summary>
		public static void menu( string label, params object[] objects )
		{
			// Only visible menu windows count, so the menu just popped up is the one used. It is
			// popped down before its item is activated, as no click comes to close it. Every item
			// with a matching label is activated.
			Get().onPopupMenu( objects );
			foreach( Gtk.Window w in Gtk.Window.ListToplevels() )
			{
				Gtk.Menu popup = w.Child as Gtk.Menu;
				if( popup == null || !w.Visible )
					continue;
				popup.Popdown();
				foreach( Gtk.MenuItem item in popup.Children )
				{
					if( item.Child is Gtk.Label && ( (Gtk.Label)item.Child ).Text == label )
						item.Activate();
				}
			}
		}

		/// <summary>Path of the first row whose column 0 holds 'name'</summary>
		public static string row( Gtk.TreeModel model, string name )
		{
			string found = null;
			model.Foreach( delegate( Gtk.TreeModel m, Gtk.TreePath path, Gtk.TreeIter iter ) {
				if( (string)m.GetValue( iter, 0 ) == name )
					found = path.ToString();
				// Returning true stops Foreach at the first match; 'found' stays null when no row
				// matches.
				return found != null;
			} );
			return found;
		}

		/// <summary>
		/// Edits the cell of column 'col' in the row named 'name' as a click does: chooses 'value' in the
		/// combo editor that the cell's renderer starts. Returns the value that the combo opened on.
		/// </summary>
		public static string edit( Gtk.TreeView view, int col, string name, string value )
		{
			string path = row( view.Model, name );
			Gtk.TreeIter iter;
			view.Model.GetIterFromString( out iter, path );
			Gtk.TreeViewColumn column = view.Columns[ col ];
			// Loads the row's values into the renderers, so the editor starts on the cell's
			// current value.
			column.CellSetCellData( view.Model, iter, false, false );
			// The editor comes from the column's last renderer.
			Gtk.CellRenderer renderer = column.CellRenderers[ column.CellRenderers.Length - 1 ];
			solManager.Workspace.Configs.Editors.Editor editor = (solManager.Workspace.Configs.Editors.Editor)renderer.StartEditing(
				null, view, path, new Gdk.Rectangle(), new Gdk.Rectangle(), 0 );
			// Read before any change, so it reports the value the combo opened on.
			string opened = editor.getResult();
			Gtk.ComboBox combo = (Gtk.ComboBox)editor.Child;
			// the list that the editor opens takes the editor's focus, as the main loop goes on
			while( Gtk.Application.EventsPending() )
				Gtk.Application.RunIteration();
			combo.Model.GetIterFromString( out iter, row( combo.Model, value ) );
			combo.SetActiveIter( iter );
			// Closes the list that the pending events opened.
			combo.Popdown();
			return opened;
		}
	}

	/// <summary>
	/// Each test starts on a new workspace with the .NET configuration "Debug", created by the
	/// plug-in manager from bin/Plugins and active
	/// </summary>
	public abstract class WorkspaceFixture
	{
		protected solManager.Workspace.Controller controller;
		protected string dir;
		protected string file;

		[SetUp]
		public void setUp()
		{
			// The controller is shared; each test gets its own folder and workspace file.
			controller = Gui.Get();
			dir = Path.Combine( Path.GetTempPath(), "soltest-" + Guid.NewGuid() );
			Directory.CreateDirectory( dir );
			file = Path.Combine( dir, "demo.sws" );
			// The configuration can only be added once the workspace exists, and made active once
			// added.
			controller.onNewWorkspace( file );
			addConfiguration( "Debug" );
			controller.Workspace.getConfigProperties( "Debug" ).SetProperty( "MakeFile", "Makefile" );
			controller.ActiveConfiguration = "Debug";
			controller.invalidate();
			// Saved so the file exists for tests that reopen it, and so the title starts without
			// the "[*]" mark.
			controller.onSaveWorkspace();
		}

		[TearDown]
		public void tearDown()
		{
			// A test may have closed the workspace, or a failed open may have left none.
			if( controller.Workspace != null )
			{
				controller.onSaveWorkspace();
				controller.onCloseWorkspace();
			}
			// Moves out of 'dir' before deleting it, in case the current directory lies inside it.
			Directory.SetCurrentDirectory( Path.GetTempPath() );
			Directory.Delete( dir, true );
		}

		protected Configuration addConfiguration( string name )
		{
			// The type is created by name through the plug-in manager.
			Configuration config = sol.Plugins.Manager.Get().createConfiguration( "sol.ConfigNET" );
			config.Name = name;
			controller.Workspace.addConfiguration( config );
			return config;
		}

		// A project in its own folder, with source files "name|text" and the .NET properties for "Debug"
		protected Project addProject( string name, string target, params string[] sources )
		{
			Directory.CreateDirectory( Path.Combine( dir, name ) );
			// Each project lives in its own folder, e.g. "app" gives dir/app/app.sp.
			Project p = SolTests.addProject( controller.Workspace, Path.Combine( dir, name + "/" + name + ".sp" ), name );
			foreach( string source in sources )
			{
				// Part 0 is the file name inside the project folder, part 1 the text; text holding
				// a second '|' would be cut there.
				string[] parts = source.Split( '|' );
				File.WriteAllText( Path.Combine( dir, name + "/" + parts[ 0 ] ), parts[ 1 ] );
				p.RootFolder.addItem( new Item( parts[ 0 ] ) );
			}
			ConfigProperties cp = p.getConfigProperties( "Debug" );
			// e.g. "lib" with "library" gives "bin/lib.dll"; any other target gets ".exe".
			cp.SetProperty( "OutputFile", "bin/" + name + ( target == "library" ? ".dll" : ".exe" ) );
			cp.SetProperty( "Target", target );
			// Refreshes the projects node so the tree shows the new project.
			controller.invalidate( controller.HolderProjects );
			return p;
		}
	}
}
