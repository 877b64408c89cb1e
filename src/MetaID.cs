/*
 * Wraps a text identifier with value equality, hashing and implicit conversions to and from string
 * and long, so IDs can be compared, used as dictionary keys and passed around as plain text. A
 * long is turned into text by Base85Encode over its BitConverter bytes.
 */
using System;
using System.Text;
using UnityEngine;

public class MetaID 
{
    // The empty id: an unset slot, not Valid().
    public static readonly MetaID None = new MetaID(string.Empty);

    string ID;

    public MetaID(string s)
    {
        ID		= s;
    }
    public MetaID(long l)
    {
        ID		= ServerDataManager.Base85Encode( System.BitConverter.GetBytes(l) );
    }


	static int debugID = -1;

    public override int GetHashCode()
    {
        // Hashes the text, which keeps hashing consistent with Equals comparing the text.
        return ID.GetHashCode();
    }

    public override bool Equals(System.Object obj)
    {
        // If parameter is null return false.
        if (obj == null)
        {
            return false;
        }

        // If parameter cannot be cast to MetaID return false.
        MetaID p = obj as MetaID;
        if ((object)p == null)
        {
            return false;
        }

        return ID == p.ID;
    }

	public override string ToString ()
	{
		return ID;
	}

	/// <summary>
	/// Null, empty and "0" all count as unset.
	/// </summary>
	public bool Valid()
	{
		if (ID == null)					return false;
		if (ID == string.Empty)			return false;
		if (ID == "0")					return false;

		return true;
	}
	
	/// <summary>
	/// Counts down from -1, so the first call yields "-2" and the next "-3". ResetDebugFreeID
	/// restarts the sequence.
	/// </summary>
	public static MetaID DebugFreeID()
	{
		debugID--;
		return new MetaID(debugID.ToString());
	}
	
	public static void ResetDebugFreeID()
	{
		debugID = -1;
	}
	
    public static implicit operator MetaID( string s )
    {
        return new MetaID(s);
    }

    public static implicit operator MetaID( long l )
    {
        return new MetaID(l);
    }

    public static bool operator == (MetaID a, MetaID b)
    {
        // The reference check covers two nulls. If only one side is null the IDs are unequal;
        // otherwise the text decides.
        if (ReferenceEquals(a, b))
        {
            return true;
        }
        if (((object)a == null) || ((object)b == null))
        {
            return false;
        }

        return a.ID == b.ID;
    }

    public static bool operator != (MetaID a, MetaID b)
    {
        return !(a == b);
    }

    public static implicit operator string( MetaID x )
    {
        return x.ID;
    }

}
