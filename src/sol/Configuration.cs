/*
 * Base class of build configurations: subclasses fill Info and the Properties map of PropertyDesc
 * entries and implement isValid, processWorkspace and processProject. Exclusion from build is
 * stored in each project's ConfigProperties under this configuration's Name. It is kept there as a
 * "Skipped" flag and a ';'-joined list of excluded item Guids.
 */
using System;
using System.Collections;

namespace sol
{
	/// <summary>
	/// A build configuration. Plug-ins subclass it; the plug-in manager creates them.
	/// </summary>
	public abstract class Configuration
	{
		public class ConfigInfo
		{
			public string Description = "";
			public string[] ItemTypes = new string[ 0 ];
			/// <summary>"Name|*.a,*.b" entries</summary>
			public string[] FileFilters = new string[ 0 ];
			public string[] Subsets = new string[ 0 ];
		}

		// Properties of a project's ConfigProperties that no PropertyDesc shows
		private const string skippedProperty = "Skipped";
		private const string skippedItemsProperty = "SkippedItems";

		private string name = "";
		private ConfigInfo info = new ConfigInfo();
		private Map properties = new Map();

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public ConfigInfo Info
		{
			get { return info; }
		}

		/// <summary>Property name -> PropertyDesc</summary>
		public Map Properties
		{
			get { return properties; }
		}

		public virtual Compatibility isCompatible( Configuration config )
		{
			// Only an instance of exactly the same runtime type counts as fully compatible; a
			// subclass or a base class gives None.
			return config.GetType() == GetType() ? Compatibility.Full : Compatibility.None;
		}

		public abstract bool isValid( Project project );

		public abstract void processWorkspace( Workspace workspace );

		public abstract void processProject( Project project );

		public virtual ConfigProperties createConfigProperties()
		{
			// New ConfigProperties start with no values and take their sets from Info.Subsets.
			return new ConfigProperties( info.Subsets );
		}

		/// <summary>Ids of the project's items excluded from build</summary>
		private ArrayList getSkippedItems( Project project )
		{
			string ids = project.getConfigProperties( name ).GetProperty( skippedItemsProperty );
			// A missing property reads as an empty list, and empty entries from stray ';' are
			// dropped.
			return new ArrayList( ( ids == null ? "" : ids ).Split( new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries ) );
		}

		public bool isSkipped( Item item )
		{
			// The project is reached through the chain of parent folders, so the item must be
			// inside a project's tree.
			return getSkippedItems( item.Parent.Project ).Contains( item.Id.ToString() );
		}

		public bool isSkipped( Project project )
		{
			// Only the exact text "True" counts; a missing property means not skipped.
			return project.getConfigProperties( name ).GetProperty( skippedProperty ) == "True";
		}

		public void setItemSkippedStatus( Item item, bool skipped )
		{
			Project project = item.Parent.Project;
			ArrayList ids = getSkippedItems( project );
			// Removing the id first keeps it in the list at most once, whether the item is marked
			// again or unmarked.
			ids.Remove( item.Id.ToString() );
			if( skipped )
				ids.Add( item.Id.ToString() );
			project.getConfigProperties( name ).SetProperty( skippedItemsProperty, string.Join( ";", (string[])ids.ToArray( typeof( string ) ) ) );
		}

		public void setProjectSkippedStatus( Project project, bool skipped )
		{
			project.getConfigProperties( name ).SetProperty( skippedProperty, skipped ? "True" : "False" );
		}
	}
}
