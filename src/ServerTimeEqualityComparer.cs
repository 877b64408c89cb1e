/*
 * Treats ServerTime values as equal when their string forms match, hashing that same string so
 * equal values share a hash.
 */
using System.Collections.Generic;

public class ServerTimeEqualityComparer : IEqualityComparer<ServerTime>
{
    public bool Equals(ServerTime x, ServerTime y)
    {
		string xs = x.ToString();
		string ys = y.ToString();
		bool eq = (xs == ys);
		return eq;
    }

    public int GetHashCode(ServerTime x)
    {
		string st = x.ToString();
		int code = UnityEngine.Animator.StringToHash(st);
		return code;
    }
}
