/*
 * Tests the sol library without the GUI: a workspace and its projects surviving a save and load,
 * the refusal of files that are not workspaces, relative path arithmetic, dependency queries and
 * the List and StringChoice property types. Each test runs in a new temporary folder that is also
 * the current directory, because a new sol.Workspace takes the current directory as its working
 * folder and bare file names resolve there. WorkspaceFixture also uses the static addProject.
 */
using System;
using System.IO;
using NUnit.Framework;

using sol;

namespace solManager.Tests
{
	[TestFixture]
	public class SolTests
	{
		string dir;

		[SetUp]
		public void setUp()
		{
			dir = Path.Combine( Path.GetTempPath(), "soltest-" + Guid.NewGuid() );
			Directory.CreateDirectory( Path.Combine( dir, "lib" ) );
			// Workspace("test.sws") and the bare names "p.sp" or "a.sp" all land in dir from here
			// on.
			Directory.SetCurrentDirectory( dir );
		}

		[TearDown]
		public void tearDown()
		{
			// Moves the current directory out of dir before dir is deleted with everything in it.
			Directory.SetCurrentDirectory( Path.GetTempPath() );
			Directory.Delete( dir, true );
		}

		// Creates a project file and adds it to the workspace
		public static Project addProject( sol.Workspace ws, string path, string name )
		{
			new Project( name ).save( path );
			ws.addProject( path );
			// addProject appends the project's record, so the new project is always the last one.
			return ws.getProject( ws.NumProjects - 1 );
		}

		[Test]
		public void workspaceSurvivesSaveAndLoad()
		{
			sol.Workspace ws = new sol.Workspace( "test.sws" );
			Project app = addProject( ws, Path.Combine( dir, "app.sp" ), "app" );
			// The file lies in dir/lib, so getRelativeFolder gives the record the folder "lib", as
			// checked after loading.
			Project lib = addProject( ws, Path.Combine( dir, "lib/lib.sp" ), "lib" );
			Folder src = new Folder( "src" );
			app.RootFolder.addItem( src );
			Item main = new Item( "src/main.cs" );
			main.Type = "Compile";
			src.addItem( main );
			// Item names are SOL paths relative to the project's folder, so one may point outside
			// it with "..".
			lib.RootFolder.addItem( new Item( "../README" ) );
			ws.getProjectRecord( app ).addDependancy( lib.Id );
			ConfigProperties cp = new ConfigProperties( new string[] { "NET" } );
			cp.SetProperty( "Defines", "A\nB" );
			app.addConfigProperties( "Debug", cp );
			ws.addConfigProperties( "Debug", new ConfigProperties( new string[ 0 ] ) );
			ws.save();
			// ws.save writes only the .sws file; each project file is written by its index, in the
			// order added.
			ws.saveProject( 0 );
			ws.saveProject( 1 );

			// No Configuration elements were saved, so Load never asks the plug-in manager and
			// adds no ConfigProperties: the ones checked below come from the files.
			sol.Workspace loaded = sol.Workspace.Load( Path.Combine( dir, "test.sws" ) );
			Assert.AreEqual( "test", loaded.Name );
			Assert.AreEqual( dir, loaded.WorkingFolder );
			Assert.AreEqual( 2, loaded.NumProjects );
			Assert.AreEqual( "lib", loaded.getProjectRecord( 1 ).RelativePath );
			Assert.AreEqual( "lib.sp", loaded.getProjectRecord( 1 ).Name );
			Project app2 = loaded.getProject( 0 );
			Assert.AreEqual( app.Id, app2.Id );
			Assert.AreSame( loaded, app2.Workspace );
			Assert.IsTrue( loaded.IsDependsOn( app2, loaded.getProject( 1 ), false ) );
			Item main2 = app2.findByName( "src/main.cs" );
			Assert.AreEqual( "Compile", main2.Type );
			Assert.AreEqual( main.Id, main2.Id );
			Assert.AreEqual( "src", main2.Parent.Name );
			// Folder.Project climbs the parents to the root folder, which holds the project.
			Assert.AreSame( app2, main2.Parent.Project );
			Assert.IsNotNull( loaded.getProject( 1 ).findByName( "../README" ) );
			ConfigProperties cp2 = app2.getConfigProperties( "Debug" );
			Assert.AreEqual( "A\nB", cp2.GetProperty( "Defines" ) );
			Assert.IsTrue( cp2.SupportedSets.Contains( "NET" ) );
			Assert.IsNotNull( loaded.getConfigProperties( "Debug" ) );
		}

		[Test]
		public void loadRefusesOtherFiles()
		{
			new Project( "p" ).save( "p.sp" );
			File.WriteAllText( "text.sws", "not xml" );
			// p.sp is XML with another root element; "not xml" fails in XmlDocument.Load and comes
			// back as sol.Exception.
			Assert.Throws<sol.Exception>( delegate { sol.Workspace.Load( "p.sp" ); } );
			Assert.Throws<sol.Exception>( delegate { sol.Workspace.Load( "text.sws" ); } );
			Assert.Throws<sol.Exception>( delegate { Project.Load( "missing.sp" ); } );

			// no plug-in folder: no configuration types, and a workspace that names one is refused
			File.WriteAllText( "cfg.sws", "<Workspace><Configuration Name=\"Debug\" Type=\"sol.ConfigNET\" /></Workspace>" );
			// The folder does not exist, so the constructor becomes the shared instance with no
			// types, and createConfiguration("sol.ConfigNET") throws.
			new sol.Plugins.Manager( Path.Combine( dir, "Plugins" ) );
			Assert.AreEqual( 0, sol.Plugins.Manager.Get().NumConfigs );
			Assert.Throws<sol.Exception>( delegate { sol.Workspace.Load( "cfg.sws" ); } );
			// Puts back a manager over the Plugins folder beside the sol assembly, since the
			// static instance outlives this test.
			new sol.Plugins.Manager( Path.Combine( Path.GetDirectoryName( typeof( Project ).Assembly.Location ), "Plugins" ) );
		}

		[Test]
		public void relativePaths()
		{
			// resolve gives "", w, a, b and "", w, c, d.cs; two folders match, so two ".." then c
			// and d.cs.
			Assert.AreEqual( "../../c/d.cs", Util.GetRelativePath( "/w/a/b", "/w/c/d.cs" ) );
			Assert.AreEqual( "src/a.cs", Util.GetRelativePath( "/w/", "/w/src/a.cs" ) );
			Assert.AreEqual( "", Util.GetRelativePath( "/w/a", "/w/a" ) );
			// resolve folds "ws/.." away, leaving the base "", w, other, ext3.
			Assert.AreEqual( "../../imp/f1.cs", Util.GetRelativePath( "/w/ws/../other/ext3", "/w/imp/f1.cs" ) );
			Assert.AreEqual( "x.sp", Util.Combine( "", "x.sp" ) );
			Assert.AreEqual( "/w", Util.Combine( "/w", "" ) );
			Assert.AreEqual( "/w/a", Util.Combine( "/w/", "a" ) );
		}

		[Test]
		public void dependencies()
		{
			sol.Workspace ws = new sol.Workspace( "test.sws" );
			Project a = addProject( ws, "a.sp", "a" );
			Project b = addProject( ws, "b.sp", "b" );
			Project c = addProject( ws, "c.sp", "c" );
			ws.getProjectRecord( a ).addDependancy( b.Id );
			ws.getProjectRecord( b ).addDependancy( c.Id );
			Assert.IsFalse( ws.IsDependsOn( a, c, false ) );
			Assert.IsTrue( ws.IsDependsOn( a, c, true ) );
			// Only a's chain is followed; c has no dependencies.
			Assert.IsFalse( ws.IsDependsOn( c, a, true ) );

			// RemoveProject also drops b's id from a's dependency list.
			ws.RemoveProject( b );
			Assert.IsFalse( ws.IsDependsOn( a, b, false ) );
		}

		[Test]
		public void listAndStringChoice()
		{
			sol.Types.List list = new sol.Types.List();
			// "\r" is stripped and empty lines are dropped, leaving A and B.
			list.fromString( "A\r\n\nB\n" );
			Assert.AreEqual( new string[] { "A", "B" }, list.Items );
			// The setter joins and splits again, so the empty entry vanishes.
			list.Items = new string[] { "X", "", "Y" };
			Assert.AreEqual( "X\nY", list.toString() );

			sol.Types.StringChoice choice = new sol.Types.StringChoice( new string[] { "exe", "library" } );
			choice.fromString( "library" );
			Assert.AreEqual( 1, choice.CurrentIndex );
			Assert.AreEqual( "library", choice.toString() );
			choice.fromString( "dll" );
			Assert.AreEqual( -1, choice.CurrentIndex );
			Assert.AreEqual( "", choice.toString() );
		}
	}
}
