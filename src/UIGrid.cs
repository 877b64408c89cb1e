using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays its children out in rows and columns. Each child sits in the cell of its Row and Column,
/// spanning RowSpan rows and ColumnSpan columns. Pixel tracks have a fixed size in layout units,
/// Auto tracks fit the largest child that sits in them alone, and Star tracks share what is left
/// by weight. A grid with no definitions has one Star row and one Star column.
/// </summary>
public class UIGrid : UIElement
{
	[SerializeField] protected List<UIGridColumn> columnDefinitions = new List<UIGridColumn>();
	[SerializeField] protected List<UIGridRow> rowDefinitions = new List<UIGridRow>();

	float[] columnSizes = new float[0];
	float[] rowSizes = new float[0];

	/// <summary>
	/// The columns; assigning a list copies it and lays the grid out again.
	/// </summary>
	public List<UIGridColumn> ColumnDefinitions
	{
		get { return columnDefinitions; }
		set
		{
			columnDefinitions = value != null ? new List<UIGridColumn>(value) : new List<UIGridColumn>();
			NotifyPropertyChanged("ColumnDefinitions");
			Invalidate(InvalidateFlags.Measure);
		}
	}

	public List<UIGridRow> RowDefinitions
	{
		get { return rowDefinitions; }
		set
		{
			rowDefinitions = value != null ? new List<UIGridRow>(value) : new List<UIGridRow>();
			NotifyPropertyChanged("RowDefinitions");
			Invalidate(InvalidateFlags.Measure);
		}
	}

	UIGridLength[] Tracks(bool columns)
	{
		int count = columns ? columnDefinitions.Count : rowDefinitions.Count;
		if (count == 0)
		{
			return new UIGridLength[] { new UIGridLength(1f, UIGridUnitType.Star) };
		}
		UIGridLength[] tracks = new UIGridLength[count];
		for (int i = 0; i < count; i++)
		{
			UIGridColumn c = columns ? columnDefinitions[i] : null;
			UIGridRow r = columns ? null : rowDefinitions[i];
			tracks[i] = c != null ? c.Width : (r != null ? r.Height : new UIGridLength(1f, UIGridUnitType.Star));
		}
		return tracks;
	}

	static void Cell(UIElement child, int count, bool columns, out int first, out int span)
	{
		first = Mathf.Clamp(columns ? child.Column : child.Row, 0, count - 1);
		span = Mathf.Clamp(columns ? child.ColumnSpan : child.RowSpan, 1, count - first);
	}

	static float Sum(float[] sizes, int first, int span)
	{
		float sum = 0f;
		for (int i = first; i < first + span; i++)
		{
			sum += sizes[i];
		}
		return sum;
	}

	/// <summary>
	/// The track sizes in pixels for the space available. Auto and, when the space is unbounded,
	/// Star tracks take the largest desired size of the children sitting in them alone.
	/// </summary>
	static float[] Solve(UIGridLength[] tracks, float available, float[] content)
	{
		float scalar = UIManager.DefinitionScalar;
		float[] sizes = new float[tracks.Length];
		float used = 0f;
		float stars = 0f;
		for (int i = 0; i < tracks.Length; i++)
		{
			switch (tracks[i].GridUnitType)
			{
				case UIGridUnitType.Pixel:
					sizes[i] = tracks[i].Value * scalar;
					used += sizes[i];
					break;
				case UIGridUnitType.Auto:
					sizes[i] = content[i];
					used += sizes[i];
					break;
				case UIGridUnitType.Star:
					stars += Mathf.Max(0f, tracks[i].Value);
					break;
			}
		}
		if (stars > 0f)
		{
			if (float.IsInfinity(available))
			{
				// Unbounded: each star track takes its content, scaled so the weights still hold.
				float perStar = 0f;
				for (int i = 0; i < tracks.Length; i++)
				{
					if (tracks[i].GridUnitType == UIGridUnitType.Star && tracks[i].Value > 0f)
					{
						perStar = Mathf.Max(perStar, content[i] / tracks[i].Value);
					}
				}
				for (int i = 0; i < tracks.Length; i++)
				{
					if (tracks[i].GridUnitType == UIGridUnitType.Star)
					{
						sizes[i] = perStar * Mathf.Max(0f, tracks[i].Value);
					}
				}
			}
			else
			{
				float left = Mathf.Max(0f, available - used);
				for (int i = 0; i < tracks.Length; i++)
				{
					if (tracks[i].GridUnitType == UIGridUnitType.Star)
					{
						sizes[i] = left * Mathf.Max(0f, tracks[i].Value) / stars;
					}
				}
			}
		}
		return sizes;
	}

	protected override Size MeasureOverride(Size constraintSize)
	{
		UIGridLength[] cols = Tracks(true);
		UIGridLength[] rows = Tracks(false);
		List<UIElement> children = LayoutChildren();
		float[] colContent = new float[cols.Length];
		float[] rowContent = new float[rows.Length];

		// First pass: what each child wants with unbounded space in its content-sized tracks.
		foreach (UIElement child in children)
		{
			int c, cs, r, rs;
			Cell(child, cols.Length, true, out c, out cs);
			Cell(child, rows.Length, false, out r, out rs);
			float w = cs == 1 && cols[c].GridUnitType == UIGridUnitType.Pixel ? cols[c].Value * UIManager.DefinitionScalar : constraintSize.width;
			float h = rs == 1 && rows[r].GridUnitType == UIGridUnitType.Pixel ? rows[r].Value * UIManager.DefinitionScalar : constraintSize.height;
			if (cs == 1 && cols[c].GridUnitType == UIGridUnitType.Auto)
			{
				w = float.PositiveInfinity;
			}
			if (rs == 1 && rows[r].GridUnitType == UIGridUnitType.Auto)
			{
				h = float.PositiveInfinity;
			}
			child.Measure(new Size(w, h));
			if (cs == 1)
			{
				colContent[c] = Mathf.Max(colContent[c], child.DesiredSize.width);
			}
			if (rs == 1)
			{
				rowContent[r] = Mathf.Max(rowContent[r], child.DesiredSize.height);
			}
		}

		columnSizes = Solve(cols, constraintSize.width, colContent);
		rowSizes = Solve(rows, constraintSize.height, rowContent);

		// Second pass: each child measured in its cell.
		foreach (UIElement child in children)
		{
			int c, cs, r, rs;
			Cell(child, cols.Length, true, out c, out cs);
			Cell(child, rows.Length, false, out r, out rs);
			child.Measure(new Size(Sum(columnSizes, c, cs), Sum(rowSizes, r, rs)));
		}

		// A bounded grid wants its fixed and content tracks plus what its star tracks' content needs.
		Size desired = new Size(DesiredExtent(cols, columnSizes, colContent, constraintSize.width), DesiredExtent(rows, rowSizes, rowContent, constraintSize.height));
		return desired;
	}

	static float DesiredExtent(UIGridLength[] tracks, float[] sizes, float[] content, float available)
	{
		float sum = 0f;
		for (int i = 0; i < tracks.Length; i++)
		{
			sum += (tracks[i].GridUnitType == UIGridUnitType.Star && !float.IsInfinity(available)) ? Mathf.Min(sizes[i], content[i]) : sizes[i];
		}
		return sum;
	}

	protected override Size ArrangeOverride(Size finalSize)
	{
		UIGridLength[] cols = Tracks(true);
		UIGridLength[] rows = Tracks(false);
		float[] colContent = new float[cols.Length];
		float[] rowContent = new float[rows.Length];
		for (int i = 0; i < cols.Length; i++)
		{
			colContent[i] = i < columnSizes.Length ? columnSizes[i] : 0f;
		}
		for (int i = 0; i < rows.Length; i++)
		{
			rowContent[i] = i < rowSizes.Length ? rowSizes[i] : 0f;
		}
		float[] widths = Solve(cols, finalSize.width, colContent);
		float[] heights = Solve(rows, finalSize.height, rowContent);

		foreach (UIElement child in LayoutChildren())
		{
			int c, cs, r, rs;
			Cell(child, cols.Length, true, out c, out cs);
			Cell(child, rows.Length, false, out r, out rs);
			child.Arrange(new Rect(Sum(widths, 0, c), Sum(heights, 0, r), Sum(widths, c, cs), Sum(heights, r, rs)));
		}
		return finalSize;
	}
}
