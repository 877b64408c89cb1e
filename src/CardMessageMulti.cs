using System.Collections.Generic;

/// <summary>
/// A message carrying lists of strings, ints and internal IDs. Each argument goes, in order, into
/// the list of its own kind; lists not given are sent empty. Internal IDs travel as their text.
/// </summary>
public class CardMessageMulti : CardMessageRequest
{
	public string[]	Strs;
	public int[]	Ints;
	public string[]	IIDs;

	public CardMessageMulti() : this( null, null, null ) {}
	public CardMessageMulti( string s ) : this( new string[] { s }, null, null ) {}
	public CardMessageMulti( string[] strs ) : this( strs, null, null ) {}
	public CardMessageMulti( int i ) : this( null, new int[] { i }, null ) {}
	public CardMessageMulti( int[] ints ) : this( null, ints, null ) {}
	public CardMessageMulti( MetaID id ) : this( null, null, new MetaID[] { id } ) {}
	public CardMessageMulti( MetaID[] ids ) : this( null, null, ids ) {}
	public CardMessageMulti( string s, int i ) : this( new string[] { s }, new int[] { i }, null ) {}
	public CardMessageMulti( string s, int[] ints ) : this( new string[] { s }, ints, null ) {}
	public CardMessageMulti( string s, MetaID[] ids ) : this( new string[] { s }, null, ids ) {}
	public CardMessageMulti( string[] strs, int i ) : this( strs, new int[] { i }, null ) {}
	public CardMessageMulti( string[] strs, int[] ints ) : this( strs, ints, null ) {}
	public CardMessageMulti( int i, string s ) : this( new string[] { s }, new int[] { i }, null ) {}
	public CardMessageMulti( MetaID id, string s ) : this( new string[] { s }, null, new MetaID[] { id } ) {}
	public CardMessageMulti( MetaID id, string[] strs ) : this( strs, null, new MetaID[] { id } ) {}
	public CardMessageMulti( MetaID id, int i ) : this( null, new int[] { i }, new MetaID[] { id } ) {}
	public CardMessageMulti( MetaID id, MetaID[] ids ) : this( null, null, Prepend( id, ids ) ) {}

	public CardMessageMulti( string[] strs, int[] ints, MetaID[] ids )
	{
		Strs = strs ?? new string[0];
		Ints = ints ?? new int[0];
		IIDs = new string[ ( ids != null ) ? ids.Length : 0 ];
		for( int i = 0; i < IIDs.Length; ++i )
		{
			// A missing ID is sent as an empty string.
			IIDs[i] = ( (object)ids[i] != null ) ? (string)ids[i] : string.Empty;
		}
	}

	static MetaID[] Prepend( MetaID id, MetaID[] ids )
	{
		List<MetaID> all = new List<MetaID>();
		all.Add( id );
		if( ids != null )
		{
			all.AddRange( ids );
		}
		return all.ToArray();
	}
}
