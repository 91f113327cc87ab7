/*
 * Generates makefiles that build C# projects with the Mono compiler, reading every property
 * through getValue, which takes the project's value and falls back to the workspace's. isValid
 * checks that properties which may not be empty have values and that LOCAL references name
 * projects of the workspace. processWorkspace writes one top-level makefile: its targets are
 * project names, and its rules run each project's .mk file with $(MAKE) after the projects it
 * depends on. processProject collects the project's sources and resources and turns references
 * into assembly paths. It then writes a single rule that compiles them into the output file.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

using sol.Types;

namespace sol
{
	/// <summary>
	/// Configuration of C# projects built by the Mono C# compiler through generated makefiles
	/// </summary>
	public class ConfigNET : Configuration
	{
		/// <summary>
		/// Overrides the title and default filter that RelativeFilePath reports, for the MakeFile
		/// property.
		/// </summary>
		public class EMakeFile : RelativeFilePathSave
		{
			public override string getTitle()
			{
				return "Select workspace makefile";
			}

			public override string getDefaultFilter()
			{
				return "Makefile";
			}
		}

		public class EOutputFile : RelativeFilePathSave
		{
			public override string getTitle()
			{
				return "Select output file";
			}
		}

		/// <summary>
		/// The four choices become the -target: value in processProject; StringChoice.fromString
		/// sets the index to -1 for any other text.
		/// </summary>
		public class ETarget : StringChoice
		{
			public ETarget()
				: base( new string[] { "exe", "winexe", "library", "module" } )
			{
			}
		}

		/// <summary>
		/// References separated by ';': GAC=name,version,culture,token, LOCAL=project id or FILE=path
		/// </summary>
		public class EReference : Basic
		{
		}

		/// <summary>
		/// Registers each property with its category, scope and whether it may be empty; isValid
		/// walks this same map, so MakeFile, OutputFile and Target, created with canBeEmpty false,
		/// must have values.
		/// </summary>
		public ConfigNET()
		{
			Info.Description = ".NET: Mono C# compiler and makefiles";
			// processProject passes Compile items to the compiler as sources and EmbeddedResource
			// items as -resource: options; items of other types are not collected.
			Info.ItemTypes = new string[] { "Compile", "EmbeddedResource", "None" };
			Info.FileFilters = new string[] { "C# source files|*.cs", "Resource files|*.resources,*.resx" };
			Info.Subsets = new string[] { "NET" };

			Properties[ "MakeFile" ] = new PropertyDesc( "Build", "Workspace makefile, relative to the working folder", typeof( EMakeFile ), PropertyScope.Workspace, false );
			Properties[ "Compiler" ] = new PropertyDesc( "Build", "C# compiler command (mcs when empty)", typeof( string ), PropertyScope.Workspace, true );
			Properties[ "OutputFile" ] = new PropertyDesc( "Output", "Assembly to build, relative to the working folder", typeof( EOutputFile ), PropertyScope.Project, false );
			Properties[ "Target" ] = new PropertyDesc( "Output", "Kind of assembly", typeof( ETarget ), PropertyScope.Project, false );
			Properties[ "Defines" ] = new PropertyDesc( "Compiler", "Conditional compilation symbols, one a line", typeof( sol.Types.List ), PropertyScope.Project, true );
			Properties[ "References" ] = new PropertyDesc( "Compiler", "Referenced assemblies and projects", typeof( EReference ), PropertyScope.Project, true );
			Properties[ "Options" ] = new PropertyDesc( "Compiler", "Further compiler options", typeof( string ), PropertyScope.Project, true );
		}

		/// <summary>
		/// Value of a property for the project: the project's own, else the workspace's
		/// </summary>
		private string getValue( Project project, string name )
		{
			// Reads the project's ConfigProperties under this configuration's Name; a null or
			// empty value falls back to the workspace's, and a value missing in both yields "", so
			// callers can use Length and Split without null checks.
			string val = project.getConfigProperties( Name ).GetProperty( name );
			if( val == null || val.Length == 0 )
				val = project.Workspace.getConfigProperties( Name ).GetProperty( name );
			return val == null ? "" : val;
		}

		private string[] getReferences( Project project )
		{
			// Empty entries are dropped, so "GAC=a;;LOCAL=b;" gives two references and an empty
			// property gives none.
			return getValue( project, "References" ).Split( new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries );
		}

		public override bool isValid( Project project )
		{
			// A project excluded from build is reported valid without checking its properties.
			if( isSkipped( project ) )
				return true;

			bool valid = true;
			foreach( Map.Pair pair in Properties.pairs )
			{
				// Every failure is logged before returning, so one call reports all properties
				// that lack a value.
				if( !( (PropertyDesc)pair.Value ).CanBeEmpty && getValue( project, (string)pair.Key ).Length == 0 )
				{
					Log.message( "Project \"{0}\": property {1} has no value", project.Name, pair.Key );
					valid = false;
				}
			}
			foreach( string reference in getReferences( project ) )
			{
				// Substring(6) strips "LOCAL="; the rest is parsed as a Guid that must belong to a
				// project record of the same workspace.
				if( reference.StartsWith( "LOCAL=" ) && project.Workspace.getProjectRecord( new Guid( reference.Substring( 6 ) ) ) == null )
				{
					Log.message( "Project \"{0}\": referenced project {1} is not in the workspace", project.Name, reference.Substring( 6 ) );
					valid = false;
				}
			}
			return valid;
		}

		private void write( string workingFolder, string solPath, StringBuilder text )
		{
			// solPath uses '/' and is relative to the working folder, so it is converted to the
			// system separator before combining.
			string path = Path.Combine( workingFolder, Util.ConvertToSystemPath( solPath ) );
			try {
				File.WriteAllText( path, text.ToString() );
			} catch( System.Exception e ) {
				// A write failure is rethrown as sol.Exception with the full path and the original
				// message.
				throw new sol.Exception( string.Format( "Unable to write {0}: {1}", path, e.Message ) );
			}
			Log.message( "Written {0}", solPath );
		}

		/// <summary>Makefile of the project, beside its project file</summary>
		private string getMakeFile( Workspace.ProjectRecord rec )
		{
			// For a project file "Core.sp" in folder "lib" this gives "lib/Core.mk";
			// processWorkspace and processProject both call it, so the workspace rule names the
			// file the project's makefile is written to.
			return Util.Combine( rec.RelativePath, Path.GetFileNameWithoutExtension( rec.Name ) + ".mk" );
		}

		/// <summary>
		/// Writes the workspace makefile: it runs each project's makefile after those of the projects it depends on
		/// </summary>
		public override void processWorkspace( Workspace workspace )
		{
			ArrayList targets = new ArrayList();
			StringBuilder rules = new StringBuilder();
			for( int i=0; i<workspace.NumProjects; i++ )
			{
				Project p = workspace.getProject( i );
				if( isSkipped( p ) )
					continue;
				targets.Add( p.Name );
				// The rule's target is the project name, and its prerequisites are the names of
				// the projects it depends on directly.
				rules.Append( "\n" + p.Name + ":" );
				for( int j=0; j<workspace.NumProjects; j++ )
				{
					Project dep = workspace.getProject( j );
					// Only direct dependencies are listed (recursive false); make reaches indirect
					// ones through their own rules, and skipped dependencies are left out because
					// they get no rule.
					if( workspace.IsDependsOn( p, dep, false ) && !isSkipped( dep ) )
						rules.Append( " " + dep.Name );
				}
				// Index i selects the same record as getProject(i); the recipe line starts with a
				// tab, as make requires.
				rules.Append( "\n\t$(MAKE) -f " + getMakeFile( workspace.getProjectRecord( i ) ) + "\n" );
			}

			string all = string.Join( " ", (string[])targets.ToArray( typeof( string ) ) );
			StringBuilder text = new StringBuilder();
			text.AppendFormat( "# Generated by Sol manager for configuration \"{0}\"\n", Name );
			// Example: projects A and B, with B depending on A, give ".PHONY: all A B", "all: A
			// B", then rules "A:" and "B: A". Phony targets are always run, so each sub-make
			// decides for itself whether its output is out of date.
			text.Append( ".PHONY: all " + all + "\n\nall: " + all + "\n" + rules );
			// The file name is read straight from the workspace's ConfigProperties rather than
			// through getValue.
			write( workspace.WorkingFolder, workspace.getConfigProperties( Name ).GetProperty( "MakeFile" ), text );
		}

		/// <summary>Assembly file of a GAC=name,version,culture,token reference, in Mono's GAC</summary>
		private string getGacFile( string reference )
		{
			string[] parts = reference.Split( ',' );
			// The reference is name,version,culture,token; a culture of "neutral" becomes empty in
			// the folder name.
			string culture = parts[ 2 ] == "neutral" ? "" : parts[ 2 ];
			// The GAC folder is found from the location of the running corlib: two directory
			// levels up, then "gac".
			string gac = Path.Combine( Path.GetDirectoryName( Path.GetDirectoryName( typeof( object ).Assembly.Location ) ), "gac" );
			return Path.Combine( Path.Combine( Path.Combine( gac, parts[ 0 ] ), parts[ 1 ] + "_" + culture + "_" + parts[ 3 ] ), parts[ 0 ] + ".dll" );
		}

		/// <summary>
		/// Walks the folder tree depth first and prefixes each path with the project's folder; an
		/// item without a type counts as a source when its name ends in .cs.
		/// </summary>
		private void addItems( Folder folder, string projectPath, ArrayList sources, ArrayList resources )
		{
			for( int i=0; i<folder.NumItems; i++ )
			{
				Item item = folder[ i ];
				if( item is Folder )
					addItems( (Folder)item, projectPath, sources, resources );
				else if( isSkipped( item ) )
					continue;
				else if( item.Type == "Compile" || ( item.Type.Length == 0 && item.Name.EndsWith( ".cs" ) ) )
					sources.Add( Util.Combine( projectPath, item.Name ) );
				else if( item.Type == "EmbeddedResource" )
					resources.Add( Util.Combine( projectPath, item.Name ) );
			}
		}

		/// <summary>
		/// Writes the project's makefile: it compiles the project's items into its output file
		/// </summary>
		public override void processProject( Project project )
		{
			// A skipped project gets no makefile, and processWorkspace also leaves it out of the
			// all target.
			if( isSkipped( project ) )
			{
				Log.message( "Project \"{0}\" is excluded from build", project.Name );
				return;
			}

			Workspace workspace = project.Workspace;
			Workspace.ProjectRecord rec = workspace.getProjectRecord( project );
			ArrayList sources = new ArrayList();
			ArrayList resources = new ArrayList();
			// Item names are relative to the project's folder; prefixing rec.RelativePath makes
			// them relative to the working folder, where the makefile is run.
			addItems( project.RootFolder, rec.RelativePath, sources, resources );

			string output = getValue( project, "OutputFile" );
			string compiler = getValue( project, "Compiler" );
			// Example: with Compiler empty, Target library and OutputFile bin/Core.dll, the
			// command starts "mcs -target:library -out:bin/Core.dll".
			StringBuilder command = new StringBuilder( compiler.Length == 0 ? "mcs" : compiler );
			command.Append( " -target:" + getValue( project, "Target" ) + " -out:" + output );
			sol.Types.List defines = new sol.Types.List();
			// Defines holds one symbol per line; List.fromString drops carriage returns and blank
			// lines.
			defines.fromString( getValue( project, "Defines" ) );
			foreach( string define in defines.Items )
				command.Append( " -define:" + define );

			// Prerequisites are the sources and resources, plus the outputs of referenced local
			// projects, so make rebuilds when any of them changes.
			ArrayList prerequisites = new ArrayList( sources );
			prerequisites.AddRange( resources );
			foreach( string reference in getReferences( project ) )
			{
				// Takes the text after the first '='; an entry without '=' gives IndexOf -1, so
				// the whole entry is used, and a FILE= path goes to -r: unchanged.
				string val = reference.Substring( reference.IndexOf( '=' ) + 1 );
				if( reference.StartsWith( "GAC=" ) )
					val = getGacFile( val );
				else if( reference.StartsWith( "LOCAL=" ) )
				{
					// A LOCAL reference becomes the other project's OutputFile, read with that
					// project's own fallback; it is also a prerequisite, so this project rebuilds
					// after that output changes.
					val = getValue( workspace.getProjectRecord( new Guid( val ) ).Project, "OutputFile" );
					prerequisites.Add( val );
				}
				command.Append( " -r:" + val );
			}
			foreach( string resource in resources )
				command.Append( " -resource:" + resource );
			string options = getValue( project, "Options" );
			if( options.Length > 0 )
				command.Append( " " + options );
			// Sources come last on the command line, after all options.
			command.Append( " " + string.Join( " ", (string[])sources.ToArray( typeof( string ) ) ) );

			// "bin/Core.dll" gives "bin"; an output without a folder gives "", and mkdir is then
			// given ".".
			string outputFolder = Path.GetDirectoryName( output );
			StringBuilder text = new StringBuilder();
			text.AppendFormat( "# Generated by Sol manager for project \"{0}\", configuration \"{1}\"; run from the working folder\n", project.Name, Name );
			// The output file is the target and the prerequisites follow the colon; the
			// tab-indented recipe lines create the output folder and then run the compiler.
			text.Append( output + ": " + string.Join( " ", (string[])prerequisites.ToArray( typeof( string ) ) ) + "\n" );
			text.Append( "\tmkdir -p " + ( outputFolder.Length == 0 ? "." : outputFolder ) + "\n" );
			text.Append( "\t" + command + "\n" );
			write( workspace.WorkingFolder, getMakeFile( rec ), text );
		}
	}
}
