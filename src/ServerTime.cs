using System;
using System.Globalization;

/// <summary>
/// A point in time on the server's clock (UTC). The server sends it as RFC 3339 text, e.g.
/// "2016-05-01T12:30:00Z", which JSON fields of this type are read from; the text is kept so it
/// can be sent back as it came. Empty or unreadable text makes an invalid time. Comparisons with
/// "now" use ProfileManager.GetServerTime().
/// </summary>
public class ServerTime
{
	static readonly string[] ssukFormats = { "d/M/yyyy H:mm:ss", "d/M/yyyy H:mm", "d/M/yyyy", "d/M/yy H:mm:ss", "d/M/yy H:mm", "d/M/yy" };

	string		raw;
	DateTime	time;
	bool		valid;

	public ServerTime( DateTime dateTime )
	{
		Set( dateTime );
	}

	public ServerTime( string serverText )
	{
		raw = serverText;
		DateTime parsed = DateTime.MinValue;
		valid = !string.IsNullOrEmpty( serverText ) &&
			DateTime.TryParse( serverText, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out parsed );
		time = parsed;
	}

	/// <summary>
	/// Seconds since 1970-01-01 UTC; 0 gives that epoch, earlier than any server time.
	/// </summary>
	public ServerTime( long unixSeconds )
	{
		Set( new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ).AddSeconds( unixSeconds ) );
	}

	public static implicit operator ServerTime( string serverText )
	{
		return ( serverText == null ) ? null : new ServerTime( serverText );
	}

	void Set( DateTime dateTime )
	{
		time = DateTime.SpecifyKind( dateTime, DateTimeKind.Utc );
		valid = true;
		raw = ToString();
	}

	/// <summary>
	/// Sets the time from a spreadsheet date in UK order, day/month/year with an optional
	/// hours:minutes[:seconds], read as UTC; e.g. "25/12/2016 18:30". Empty or other text leaves
	/// the time invalid.
	/// </summary>
	public void SetFromSSUKDate( string date )
	{
		DateTime parsed;
		if( !string.IsNullOrEmpty( date ) &&
			DateTime.TryParseExact( date.Trim(), ssukFormats, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out parsed ) )
		{
			Set( parsed );
		}
		else
		{
			raw = date;
			time = DateTime.MinValue;
			valid = false;
		}
	}

	public bool IsValid()
	{
		return valid;
	}

	/// <summary>
	/// The time in UTC; DateTime.MinValue when invalid.
	/// </summary>
	public DateTime Time()
	{
		return time;
	}

	public DateTime LocalTime()
	{
		return time.ToLocalTime();
	}

	/// <summary>
	/// The text this time came from, as the server sent it.
	/// </summary>
	public string RawString()
	{
		return raw;
	}

	/// <summary>
	/// Time from now until this time: positive while it is in the future.
	/// </summary>
	public TimeSpan SpanToServer()
	{
		return time - ServerNow();
	}

	/// <summary>
	/// Time from this time until now: positive once it is in the past.
	/// </summary>
	public TimeSpan SpanFromServer()
	{
		return ServerNow() - time;
	}

	public TimeSpan AbsSpanFromServer()
	{
		return SpanFromServer().Duration();
	}

	public bool IsInTheFuture()
	{
		return time > ServerNow();
	}

	public bool IsInThePast()
	{
		return time < ServerNow();
	}

	/// <summary>
	/// True when this time is later than other.
	/// </summary>
	public bool IsInTheFuture( ServerTime other )
	{
		return time > other.time;
	}

	/// <summary>
	/// RFC 3339 text in UTC, the same for equal times (ServerTimeEqualityComparer relies on it);
	/// empty when invalid.
	/// </summary>
	public override string ToString()
	{
		if( !valid )
		{
			return string.Empty;
		}
		return time.ToString( "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFF'Z'", CultureInfo.InvariantCulture ).Replace( ".Z", "Z" );
	}

	static DateTime ServerNow()
	{
		return MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
	}
}
