using System;
using System.IO;
using NUnit.Framework;

namespace solManager.Tests
{
	[TestFixture]
	public class WorkspaceControllerTests
	{
		[Test]
		public void newOpenSaveClose()
		{
			solManager.Workspace.Controller controller = Gui.Get();
			string dir = Path.Combine( Path.GetTempPath(), "soltest-" + Guid.NewGuid() );
			Directory.CreateDirectory( dir );
			string file = Path.Combine( dir, "demo.sws" );

			controller.onNewWorkspace( file );
			Assert.AreEqual( "demo - Sol manager", Gui.Title );
			Assert.AreEqual( new string[] { "Workspace <demo>", "Projects", "Configurations" }, Gui.TreeRows );

			new sol.Project( "app" ).save( Path.Combine( dir, "app.sp" ) );
			controller.Workspace.addProject( Path.Combine( dir, "app.sp" ) );
			controller.invalidate( controller.HolderProjects );
			Assert.AreEqual( "demo[*] - Sol manager", Gui.Title );
			Assert.Contains( "app", Gui.TreeRows );

			controller.onSaveWorkspace();
			Assert.AreEqual( "demo - Sol manager", Gui.Title );
			controller.onCloseWorkspace();
			Assert.IsNull( controller.Workspace );
			Assert.AreEqual( "Sol manager", Gui.Title );
			Assert.AreEqual( 0, Gui.TreeRows.Length );

			controller.onOpenWorkspace( file );
			Assert.AreEqual( "demo - Sol manager", Gui.Title );
			Assert.AreEqual( new string[] { "Workspace <demo>", "Projects", "app", "Configurations" }, Gui.TreeRows );
			Assert.AreEqual( file, controller.getRecentFiles()[ 0 ] );
			controller.onCloseWorkspace();
			Directory.SetCurrentDirectory( Path.GetTempPath() );
			Directory.Delete( dir, true );
		}
	}
}
