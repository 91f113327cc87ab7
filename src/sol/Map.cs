using System.Collections;

namespace sol
{
	/// <summary>
	/// Key/value list that keeps the order in which keys were added
	/// </summary>
	public class Map
	{
		public class Pair
		{
			public object Key;
			public object Value;

			public Pair( object key, object value )
			{
				Key = key;
				Value = value;
			}
		}

		private ArrayList list = new ArrayList();

		public int Count
		{
			get { return list.Count; }
		}

		public IEnumerable pairs
		{
			get { return list; }
		}

		public object getKey( int i )
		{
			return ( (Pair)list[ i ] ).Key;
		}

		public object getValue( int i )
		{
			return ( (Pair)list[ i ] ).Value;
		}

		public void RemoveAt( int i )
		{
			list.RemoveAt( i );
		}

		private int indexOf( object key )
		{
			for( int i=0; i<list.Count; i++ )
			{
				if( getKey( i ).Equals( key ) )
					return i;
			}
			return -1;
		}

		public bool ContainsKey( object key )
		{
			return indexOf( key ) != -1;
		}

		/// <summary>
		/// Value of the key, null when absent. Setting replaces the value or adds the key at the end.
		/// </summary>
		public object this[ object key ]
		{
			get
			{
				int i = indexOf( key );
				return i == -1 ? null : getValue( i );
			}
			set
			{
				int i = indexOf( key );
				if( i == -1 )
					list.Add( new Pair( key, value ) );
				else
					( (Pair)list[ i ] ).Value = value;
			}
		}

		public void Remove( object key )
		{
			int i = indexOf( key );
			if( i != -1 )
				list.RemoveAt( i );
		}

		public void CopyTo( ref Map map )
		{
			map = new Map();
			foreach( Pair pair in list )
				map.list.Add( new Pair( pair.Key, pair.Value ) );
		}
	}
}
