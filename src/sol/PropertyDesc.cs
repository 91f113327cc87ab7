namespace sol
{
	public enum PropertyScope
	{
		Project,
		Workspace
	}

	public enum Compatibility
	{
		None,
		Partial,
		Full
	}

	/// <summary>
	/// Description of a configuration property
	/// </summary>
	public class PropertyDesc
	{
		public string Category;
		public string Description;
		/// <summary>A sol.Types class, or string for plain text</summary>
		public System.Type Type;
		public PropertyScope Scope;
		public bool CanBeEmpty;
		public bool IsHidden;
		public bool IsReadOnly;

		public PropertyDesc( string category, string description, System.Type type, PropertyScope scope, bool canBeEmpty )
		{
			Category = category;
			Description = description;
			Type = type;
			Scope = scope;
			CanBeEmpty = canBeEmpty;
		}
	}
}
