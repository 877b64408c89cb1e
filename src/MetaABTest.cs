/*
 * Represents settings whose value is picked from a list of variants by a random number on a 0 to
 * 100 scale. Each subclass fills its data array from a single value or a '?'-separated string.
 * Init picks one entry through GetIndex and stores it in value. The implicit conversions let
 * callers assign literals and read the picked value as a plain int, bool or float. Reading before
 * Init returns whatever value holds, zero or false for a fresh instance.
 */
using UnityEngine;
using System;
using System.Globalization;

[Serializable]
public abstract class MetaABTest
{
	public abstract void Init (float rand);

	/// <summary>
	/// Scales rand from 0-100 onto array slots. With length 3, rand 50 gives floor(1.5) = 1, and
	/// rand 100 gives 3, clamped to 2. Negative rand clamps to 0. A length of 0 would give -1,
	/// which each Init avoids by returning early.
	/// </summary>
	public int GetIndex(int length, float rand)
	{
		int idx = (int)Mathf.Floor(length * rand/100);
		if (idx < 0)
			idx = 0;
		if (idx >= length)	// For rand == 100.0f
			idx = length - 1;
		return idx;
	}
}

[System.Serializable]
public class MetaABTestInt : MetaABTest
{
	[SerializeField]
	private int value;
	
	[SerializeField]
	private int[] data;
	
	/// <summary>
	/// Parses "5?10?20" into three variants; any piece that is not an integer, including an empty
	/// string, makes int.Parse throw.
	/// </summary>
	public MetaABTestInt (string val)
	{
		string[] values = val.Split ('?');
		data = new int[values.Length];
		for(int i=0; i<values.Length; i++) {
			data[i] = int.Parse (values [i]);
		}
	}
	
	public MetaABTestInt(int val)
	{
		data = new int[1] {val};
	}
	
	public override string ToString ()
	{
		// Formats the picked value, not the variant list.
		return ((int)this).ToString ();
	}
	
	public override void Init (float rand)
	{
		// With no variants, value keeps what it held before.
		if (data.Length == 0)
			return;
		
		value = data[GetIndex(data.Length, rand)];
	}
	
	public static implicit operator MetaABTestInt(string val)
	{
		return new MetaABTestInt(val);
	}
	
	public static implicit operator MetaABTestInt(int val)
	{
		return new MetaABTestInt(val);
	}
	
	/// <summary>
	/// Reading a null instance throws, since the field is accessed directly.
	/// </summary>
	public static implicit operator int(MetaABTestInt obj)
	{
		return obj.value;
	}
}

[System.Serializable]
public class MetaABTestBool : MetaABTest
{
	[SerializeField]
	private bool value;
	
	[SerializeField]
	private bool[] data;
	
	/// <summary>
	/// bool.Parse accepts only "true" or "false" in any letter case, ignoring surrounding
	/// whitespace, so "1?0" throws.
	/// </summary>
	public MetaABTestBool (string val)
	{
		string[] values = val.Split ('?');
		data = new bool[values.Length];
		for(int i=0; i<values.Length; i++) {
			data[i] = bool.Parse (values [i]);
		}
	}
	
	public MetaABTestBool(bool val)
	{
		data = new bool[1] {val};
	}
	
	public override string ToString ()
	{
		return ((bool)this).ToString ();
	}
	
	public override void Init (float rand)
	{
		if (data.Length == 0)
			return;
		
		value = data[GetIndex(data.Length, rand)];
	}
	
	public static implicit operator MetaABTestBool(string val)
	{
		return new MetaABTestBool(val);
	}
	
	public static implicit operator MetaABTestBool(bool val)
	{
		return new MetaABTestBool(val);
	}
	
	public static implicit operator bool(MetaABTestBool obj)
	{
		return obj.value;
	}
}

[Serializable]
public class MetaABTestFloat : MetaABTest
{
	[SerializeField]
	private float value;
	
	[SerializeField]
	private float[] data;
	
	public MetaABTestFloat (string val) 
	{
		string[] values = val.Split ('?');
		data = new float[values.Length];
		for(int i=0; i<values.Length; i++) {
			// float.Parse reads the invariant culture's decimal point, whatever the device's
			// locale.
			data[i] = float.Parse (values [i], CultureInfo.InvariantCulture);
		}
	}
	
	public MetaABTestFloat(int val)
	{
		// Widens the int into a one-element float list.
		data = new float[1] {val};
	}
	
	public MetaABTestFloat(float val)
	{
		data = new float[1] {val};
	}
	
	public MetaABTestFloat(double val)
	{
		// Narrows the double to float, which can lose precision.
		data = new float[1] {(float)val};
	}
	
	public override string ToString ()
	{
		// Formatting uses the current culture, so the decimal separator may differ from the
		// invariant one used when parsing.
		return ((float)this).ToString ();
	}
	
	public override void Init (float rand)
	{
		if (data.Length == 0)
			return;
		
		value = data[GetIndex(data.Length, rand)];
	}
	
	public static implicit operator MetaABTestFloat(string val)
	{
		return new MetaABTestFloat(val);
	}
	
	public static implicit operator MetaABTestFloat(int val)
	{
		return new MetaABTestFloat(val);
	}
	
	public static implicit operator MetaABTestFloat(float val)
	{
		return new MetaABTestFloat(val);
	}
	
	public static implicit operator MetaABTestFloat(double val)
	{
		return new MetaABTestFloat(val);
	}
	
	public static implicit operator float(MetaABTestFloat obj)
	{
		return obj.value;
	}
}
