using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace solManager.Tests
{
	/// <summary>
	/// The program's workspace controller, built once for all tests, with settings that are not empty
	/// </summary>
	public class Gui
	{
		static solManager.Workspace.Controller controller;

		public static solManager.Workspace.Controller Get()
		{
			if( controller == null )
			{
				string home = Path.Combine( Path.GetTempPath(), "soltest-home-" + Guid.NewGuid() );
				Directory.CreateDirectory( home );
				new Settings( home ).setProperty( "gacutil", "gacutil" );
				Gtk.Application.Init();
				controller = new solManager.Workspace.Controller();
			}
			return controller;
		}

		static object field( object o, string name )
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
	}
}
