using UnityEngine;

/// <summary>
/// Pairs an integer event id with an untyped payload that receivers must cast.
/// </summary>
public class LTEvent {

	/// <summary>
	/// The event id
	/// </summary>
	public int id;

	/// <summary>
	/// The data carried with the event
	/// </summary>
	public object data;

	public LTEvent ( int id , object data ) {
		this.id = id;
		this.data = data;
	}
}
