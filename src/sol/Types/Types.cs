using System;

namespace sol.Types
{
	/// <summary>
	/// Property value kept as its text
	/// </summary>
	public class Basic
	{
		protected string text = "";

		public virtual void fromString( string s )
		{
			text = s;
		}

		public virtual string toString()
		{
			return text;
		}
	}

	/// <summary>
	/// List of strings, one a line
	/// </summary>
	public class List : Basic
	{
		private string[] items = new string[ 0 ];

		public string[] Items
		{
			get { return items; }
			set { fromString( string.Join( "\n", value ) ); }
		}

		public override void fromString( string s )
		{
			items = s.Replace( "\r", "" ).Split( new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries );
		}

		public override string toString()
		{
			return string.Join( "\n", items );
		}
	}

	/// <summary>
	/// One value out of a fixed set
	/// </summary>
	public class StringChoice : Basic
	{
		private string[] values;
		private int current = 0;

		public StringChoice( string[] values )
		{
			this.values = values;
		}

		public int Count
		{
			get { return values.Length; }
		}

		public string this[ int i ]
		{
			get { return values[ i ]; }
		}

		/// <summary>Index of the chosen value, -1 when none</summary>
		public int CurrentIndex
		{
			get { return current; }
		}

		public override void fromString( string s )
		{
			current = Array.IndexOf( values, s );
		}

		public override string toString()
		{
			return current == -1 ? "" : values[ current ];
		}
	}

	/// <summary>
	/// Path of a file to open, relative to the working folder
	/// </summary>
	public class RelativeFilePath : Basic
	{
		public virtual string getTitle()
		{
			return "Select file";
		}

		public virtual string getDefaultFilter()
		{
			return "*";
		}

		public virtual string getDefaultExtension()
		{
			return "";
		}
	}

	/// <summary>
	/// Path of a file to save, relative to the working folder
	/// </summary>
	public class RelativeFilePathSave : RelativeFilePath
	{
	}
}
