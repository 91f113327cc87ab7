using System;
using System.Diagnostics;
using System.IO;
using NUnit.Framework;

using sol;

namespace solManager.Tests
{
	[TestFixture]
	public class ConfigNETTests : WorkspaceFixture
	{
		/// <summary>
		/// Runs a program in 'dir' and returns its standard output; a nonzero exit code fails the
		/// test, with the output in the message.
		/// </summary>
		static string run( string command, string args, string dir )
		{
			ProcessStartInfo info = new ProcessStartInfo( command, args );
			info.WorkingDirectory = dir;
			// Standard output can only be redirected when the shell is not used.
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			Process proc = Process.Start( info );
			// The output is read to the end before waiting, so a child that fills the pipe is not
			// left blocked while the test waits for it.
			string output = proc.StandardOutput.ReadToEnd();
			proc.WaitForExit();
			Assert.AreEqual( 0, proc.ExitCode, command + " " + args + " failed:\n" + output );
			return output;
		}

		[Test]
		public void configurationSurvivesSaveAndOpen()
		{
			Project p = addProject( "app", "exe", "Main.cs|class M {}" );
			// The first item of "app" is excluded in "Debug"; reopening must keep that mark.
			controller.Workspace.getConfiguration( "Debug" ).setItemSkippedStatus( p.RootFolder[ 0 ], true );
			// "lib" loses its "Debug" properties before the save, which the last assertion depends
			// on.
			addProject( "lib", "library" ).removeConfigProperties( "Debug" );
			controller.onSaveWorkspace();
			controller.onCloseWorkspace();

			controller.onOpenWorkspace( file );
			Configuration config = controller.Workspace.getConfiguration( "Debug" );
			Assert.AreEqual( "sol.ConfigNET", config.GetType().FullName );
			Assert.AreEqual( "Debug", controller.ActiveConfiguration );
			Assert.AreEqual( "Makefile", controller.Workspace.getConfigProperties( "Debug" ).GetProperty( "MakeFile" ) );
			Project app = controller.Workspace.getProject( 0 );
			Assert.AreEqual( "exe", app.getConfigProperties( "Debug" ).GetProperty( "Target" ) );
			Assert.IsTrue( config.isSkipped( app.RootFolder[ 0 ] ) );
			// a project without properties for a configuration gets them on open
			Assert.IsNotNull( controller.Workspace.getProject( 1 ).getConfigProperties( "Debug" ) );
		}

		[Test]
		public void buildWorkspace()
		{
			Project lib = addProject( "lib", "library",
				"Lib.cs|public class Lib { public static string Hello() { return \"hello from lib\"; } }" );
			Project app = addProject( "app", "exe",
				"Main.cs|class M { static void Main() {\n#if LOUD\nSystem.Console.WriteLine( Lib.Hello() + \" \" + new System.Xml.XmlDocument().GetType().Name );\n#endif\n} }",
				"Broken.cs|this does not compile" );
			// excluded from build, so neither compiled nor checked
			Project extra = addProject( "extra", "library", "Extra.cs|this does not compile either" );
			// An empty OutputFile makes validation reject a project; here the project is excluded
			// from build, so it must not stop the others.
			extra.getConfigProperties( "Debug" ).SetProperty( "OutputFile", "" );
			Configuration config = controller.Workspace.getConfiguration( "Debug" );
			config.setItemSkippedStatus( app.findByName( "Broken.cs" ), true );
			config.setProjectSkippedStatus( extra, true );
			ConfigProperties cp = app.getConfigProperties( "Debug" );
			// Reference entries are separated by ';'. A local project is named by its Id; the GAC
			// entry gives name, version, culture and token, comma-separated.
			cp.SetProperty( "References", "LOCAL=" + lib.Id + ";GAC=System.Xml,4.0.0.0,neutral,b77a5c561934e089" );
			// One define per line; LOUD turns on the line in Main that prints, so the run checks
			// both references.
			cp.SetProperty( "Defines", "DEBUG\nLOUD" );
			controller.Workspace.getProjectRecord( app ).addDependancy( lib.Id );

			controller.onBuildWorkspace();
			Assert.IsFalse( File.ReadAllText( Path.Combine( dir, "Makefile" ) ).Contains( "extra" ) );
			Assert.IsFalse( File.Exists( Path.Combine( dir, "extra/extra.mk" ) ) );
			// The excluded project still counts: three added, three processed.
			StringAssert.Contains( "Processed 3 projects.", Gui.LogText );

			run( "make", "", dir );
			// This output needs Main built with LOUD and linked to lib and System.Xml, and
			// Broken.cs left out.
			Assert.AreEqual( "hello from lib XmlDocument\n", run( "mono", "bin/app.exe", dir ) );
		}

		[Test]
		public void validateWorkspace()
		{
			addProject( "lib", "library" );
			Project app = addProject( "app", "exe" );
			app.getConfigProperties( "Debug" ).SetProperty( "OutputFile", "" );

			controller.onValidateWorkspace();
			StringAssert.Contains( "Project \"lib\" is Ok.", Gui.LogText );
			StringAssert.Contains( "Project \"app\": property OutputFile has no value", Gui.LogText );
			StringAssert.Contains( "Error! Project \"app\" is not valid.", Gui.LogText );
		}
	}
}
