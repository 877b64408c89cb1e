using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays its children out in equal cells, row by row in child order. Columns (or Rows) of 0 is
/// worked out from the other and the child count; with both 0 the grid is as square as it can be.
/// </summary>
public class UIUniformGrid : UIElement
{
	[SerializeField] protected int columns;
	[SerializeField] protected int rows;

	public int Columns
	{
		get { return columns; }
		set
		{
			if (columns != value)
			{
				columns = value;
				NotifyPropertyChanged("Width");
			}
		}
	}

	public int Rows
	{
		get { return rows; }
		set
		{
			if (rows != value)
			{
				rows = value;
				NotifyPropertyChanged("Height");
			}
		}
	}

	void CellCounts(int count, out int cols, out int rowCount)
	{
		cols = columns;
		rowCount = rows;
		if (cols <= 0 && rowCount <= 0)
		{
			cols = Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(count)));
		}
		if (cols <= 0)
		{
			cols = Mathf.Max(1, Mathf.CeilToInt((float)count / rowCount));
		}
		if (rowCount <= 0)
		{
			rowCount = Mathf.Max(1, Mathf.CeilToInt((float)count / cols));
		}
	}

	protected override Size MeasureOverride(Size constraintSize)
	{
		List<UIElement> children = LayoutChildren();
		int cols, rowCount;
		CellCounts(children.Count, out cols, out rowCount);
		Size cell = new Size(constraintSize.width / cols, constraintSize.height / rowCount);
		Size largest = new Size();
		foreach (UIElement child in children)
		{
			child.Measure(cell);
			largest.width = Mathf.Max(largest.width, child.DesiredSize.width);
			largest.height = Mathf.Max(largest.height, child.DesiredSize.height);
		}
		return new Size(largest.width * cols, largest.height * rowCount);
	}

	protected override Size ArrangeOverride(Size finalSize)
	{
		List<UIElement> children = LayoutChildren();
		int cols, rowCount;
		CellCounts(children.Count, out cols, out rowCount);
		float cellWidth = finalSize.width / cols;
		float cellHeight = finalSize.height / rowCount;
		for (int i = 0; i < children.Count; i++)
		{
			children[i].Arrange(new Rect((i % cols) * cellWidth, (i / cols) * cellHeight, cellWidth, cellHeight));
		}
		return finalSize;
	}
}
