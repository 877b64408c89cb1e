using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Cube-coordinate hex (q + r + s == 0) of the island grid: distances, lines, rings, neighbours and
/// conversion to and from GridLocation (even columns pushed down) and flat-topped grid-space points.
/// Directions follow GridLocation.GetNeighbour: 0 N, 1 NE, 2 SE, 3 S, 4 SW, 5 NW.
/// Equality compares coordinates only; Invalidate marks a hex as used without moving it.
/// </summary>
public class Hex
{
	public int q;
	public int r;
	public int s;

	private bool valid = true;

	private static readonly Hex[] directions = new Hex[]
	{
		new Hex(0, -1, 1),	// N
		new Hex(1, -1, 0),	// NE
		new Hex(1, 0, -1),	// SE
		new Hex(0, 1, -1),	// S
		new Hex(-1, 1, 0),	// SW
		new Hex(-1, 0, 1)	// NW
	};

	public Hex()
	{
	}

	public Hex(int q, int r, int s)
	{
		this.q = q;
		this.r = r;
		this.s = s;
	}

	public Hex(Hex other)
	{
		q = other.q;
		r = other.r;
		s = other.s;
		valid = other.valid;
	}

	public Hex(GridLocation location)
	{
		// Even columns sit half a cell lower, so (column + (column & 1)) is always even and halves
		// exactly, negative columns included.
		q = location.column;
		r = location.row - (location.column + (location.column & 1)) / 2;
		s = -q - r;
	}

	public GridLocation ToGridLocation()
	{
		return new GridLocation(r + (q + (q & 1)) / 2, q);
	}

	public bool IsValid()
	{
		return valid;
	}

	public void Invalidate()
	{
		valid = false;
	}

	public static Hex Direction(int direction)
	{
		return new Hex(directions[(6 + (direction % 6)) % 6]);
	}

	public Hex Neighbour(int direction)
	{
		return this + Direction(direction);
	}

	public static Hex Scale(Hex hex, int factor)
	{
		return new Hex(hex.q * factor, hex.r * factor, hex.s * factor);
	}

	private static int Length(Hex hex)
	{
		return (Mathf.Abs(hex.q) + Mathf.Abs(hex.r) + Mathf.Abs(hex.s)) / 2;
	}

	public static int Distance(Hex a, Hex b)
	{
		return Length(a - b);
	}

	public int DistanceTo(Hex other)
	{
		return Distance(this, other);
	}

	/// <summary>
	/// Rounds fractional cube coordinates to the nearest hex, fixing the component with the largest
	/// rounding error so that q + r + s stays 0.
	/// </summary>
	private static Hex Round(float fq, float fr, float fs)
	{
		int rq = Mathf.RoundToInt(fq);
		int rr = Mathf.RoundToInt(fr);
		int rs = Mathf.RoundToInt(fs);

		float dq = Mathf.Abs(rq - fq);
		float dr = Mathf.Abs(rr - fr);
		float ds = Mathf.Abs(rs - fs);

		if (dq > dr && dq > ds)
		{
			rq = -rr - rs;
		}
		else if (dr > ds)
		{
			rr = -rq - rs;
		}
		else
		{
			rs = -rq - rr;
		}

		return new Hex(rq, rr, rs);
	}

	/// <summary>
	/// Hex holding a point of grid space, measured from the centre of cell 0:0 with x to the right
	/// and y downwards (world -z); radius is the centre-to-corner size of a flat-topped cell.
	/// </summary>
	public static Hex PointToHex(Vector2 point, float radius)
	{
		float fq = (2.0f / 3.0f * point.x) / radius;
		float fr = (-1.0f / 3.0f * point.x + Mathf.Sqrt(3.0f) / 3.0f * point.y) / radius;
		return Round(fq, fr, -fq - fr);
	}

	/// <summary>
	/// Hexes on the straight line from a to b, both ends included; Distance(a, b) + 1 hexes. The
	/// end points are nudged a little so that lines along cell edges fall the same way each time.
	/// </summary>
	public static List<Hex> Line(Hex a, Hex b)
	{
		int n = Distance(a, b);
		List<Hex> results = new List<Hex>(n + 1);

		float aq = a.q + 1e-6f, ar = a.r + 1e-6f, as_ = a.s - 2e-6f;
		float bq = b.q + 1e-6f, br = b.r + 1e-6f, bs = b.s - 2e-6f;
		float step = 1.0f / Mathf.Max(n, 1);

		for (int i = 0; i <= n; i++)
		{
			float t = step * i;
			results.Add(Round(aq + (bq - aq) * t, ar + (br - ar) * t, as_ + (bs - as_) * t));
		}

		return results;
	}

	/// <summary>
	/// Every hex whose distance from centre lies between inner and outer, both included; empty when
	/// outer is below inner or below 0.
	/// </summary>
	public static List<Hex> InnerOuterRing(Hex centre, int inner, int outer)
	{
		List<Hex> results = new List<Hex>();
		inner = Mathf.Max(inner, 0);

		for (int dq = -outer; dq <= outer; dq++)
		{
			int rMin = Mathf.Max(-outer, -dq - outer);
			int rMax = Mathf.Min(outer, -dq + outer);
			for (int dr = rMin; dr <= rMax; dr++)
			{
				Hex offset = new Hex(dq, dr, -dq - dr);
				if (Length(offset) >= inner)
				{
					results.Add(centre + offset);
				}
			}
		}

		return results;
	}

	public static Hex operator +(Hex a, Hex b)
	{
		return new Hex(a.q + b.q, a.r + b.r, a.s + b.s);
	}

	public static Hex operator -(Hex a, Hex b)
	{
		return new Hex(a.q - b.q, a.r - b.r, a.s - b.s);
	}

	public static bool operator ==(Hex a, Hex b)
	{
		if (ReferenceEquals(a, b))
		{
			return true;
		}
		if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
		{
			return false;
		}
		return a.q == b.q && a.r == b.r && a.s == b.s;
	}

	public static bool operator !=(Hex a, Hex b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return this == (obj as Hex);
	}

	public override int GetHashCode()
	{
		return q.GetHashCode() ^ (r.GetHashCode() << 8) ^ (s.GetHashCode() << 16);
	}
}
