using System;

/// <summary>
/// Player-written text (names, mottos, chat). Server replies are ASCII, so such text travels
/// percent-encoded as UTF-8 ("Zoë" is "Zo%C3%AB"): Encode and SendString make that form, and the
/// conversion from a string (as JSON fields of this type are read) decodes it. text holds the
/// plain text.
/// </summary>
public class MetaUTF8String
{
	public string	text;

	public MetaUTF8String( string plainText )
	{
		text = plainText;
	}

	/// <summary>
	/// The encoded form of plain text, as sent to the server.
	/// </summary>
	public static string Encode( string plainText )
	{
		return ( plainText == null ) ? null : Uri.EscapeDataString( plainText );
	}

	public string SendString()
	{
		return Encode( text );
	}

	public override string ToString()
	{
		return text;
	}

	/// <summary>
	/// Reads the encoded form, e.g. a server field or the result of Encode.
	/// </summary>
	public static implicit operator MetaUTF8String( string encoded )
	{
		return ( encoded == null ) ? null : new MetaUTF8String( Uri.UnescapeDataString( encoded ) );
	}

	public static implicit operator string( MetaUTF8String s )
	{
		return ( s == null ) ? null : s.text;
	}
}
