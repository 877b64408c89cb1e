/*
 * Holds string variants split on '?' at construction. Init picks one through GetIndex using the
 * given random value. The implicit string conversion and ToString both return the chosen variant,
 * which is null until Init runs.
 */
using System;
using UnityEngine;

public class MetaABTestString : MetaABTest
{
    string[]    data;
    string      value;

    public MetaABTestString(string val) { data = val.Split('?'); }
    public override string ToString( ) { return this; }

    public override void Init(float rand)
    {
        if (data.Length == 0)
            return ;
        value = data[GetIndex(data.Length, rand)];
    }

	public static implicit operator MetaABTestString(string val) { return new MetaABTestString(val); }
	public static implicit operator string(MetaABTestString obj) { return obj.value; }
}
