using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// The island's hex grid: a rows x columns block of GridCell children starting at firstRow and
/// firstColumn. Cells are flat-topped hexes in columns; even columns sit half a cell lower than odd
/// ones, as GridLocation.GetNeighbour and Hex expect. The grid registers itself with GridManager
/// under its GameObject's name, which is how its cells find it.
/// </summary>
public class Grid : MonoBehaviour
{
	public GridInfo info = new GridInfo();

	private GridCell[,] cells;

	/// <summary>
	/// Cell centre relative to the grid's transform. Columns are cellWidth apart in x, rows
	/// cellHeight apart in -z, and each column is shifted by its even or odd z offset. The ground
	/// height is carried by the cell's ground object, so y is 0.
	/// </summary>
	public Vector3 CalculateCellPos(GridLocation location)
	{
		Vector3 pos;
		pos.x = location.column * info.cellWidth;
		pos.y = 0.0f;
		pos.z = (-location.row * info.cellHeight) + (((location.column & 1) == 0) ? info.cellZOffsetEven : info.cellZOffsetOdd);
		return pos;
	}

	/// <summary>
	/// Builds the cells from info. The cell sizes follow from info.radius (centre to corner):
	/// columns 1.5 radius apart, rows sqrt(3) radius apart, odd columns raised half a row. Any
	/// cells of an earlier Create are destroyed first.
	/// </summary>
	public void Create()
	{
		ReleaseCells();

		info.cellWidth = info.radius * (1 + Mathf.Cos(Mathf.PI / 3f));
		info.cellHeight = info.radius * (2 * Mathf.Sin(Mathf.PI / 3f));
		info.cellZOffsetEven = 0.0f;
		info.cellZOffsetOdd = 0.5f * info.cellHeight;
		info.gridWidth = info.columns * info.cellWidth;
		info.gridHeight = info.rows * info.cellHeight;

		MonoSingletonAuto<GridManager>.Instance.Register(gameObject.name, this);

		if (info.rows < 1 || info.columns < 1)
		{
			return;
		}

		cells = new GridCell[info.rows, info.columns];

		for (int r = info.firstRow; r < info.firstRow + info.rows; ++r)
		{
			for (int c = info.firstColumn; c < info.firstColumn + info.columns; ++c)
			{
				GameObject cellObj = new GameObject(string.Format("Cell_{0:D2}_{1:D2}", r, c));
				cellObj.transform.parent = transform;

				GridLocation location = new GridLocation(r, c);
				cellObj.transform.localPosition = CalculateCellPos(location);

				GridCell cell = cellObj.AddComponent<GridCell>();
				cell.Location = location;
				cell.Parent = this;
				cell.CellObj = cellObj;

				cells[r - info.firstRow, c - info.firstColumn] = cell;
			}
		}
	}

	private void ReleaseCells()
	{
		if (cells == null)
		{
			return;
		}

		foreach (GridCell cell in cells)
		{
			if (cell != null)
			{
				Destroy(cell.gameObject);
			}
		}
		cells = null;
	}

	void OnDestroy()
	{
		if (MonoSingletonAuto<GridManager>.ValidInstance())
		{
			MonoSingletonAuto<GridManager>.Instance.DeRegister(this);
		}
	}

	/// <summary>
	/// Takes absolute row and column numbers; anything outside the grid, or before Create, gives
	/// null.
	/// </summary>
	public GridCell Cell(int row, int column)
	{
		if (cells == null ||
			row < info.firstRow || row >= (info.firstRow + info.rows) ||
			column < info.firstColumn || column >= (info.firstColumn + info.columns))
		{
			return null;
		}
		return cells[row - info.firstRow, column - info.firstColumn];
	}

	public GridCell Cell(GridLocation location)
	{
		return Cell(location.row, location.column);
	}

	/// <summary>
	/// Every cell, indexed [row - firstRow, column - firstColumn]; an empty array before Create.
	/// </summary>
	public GridCell[,] Cells()
	{
		return cells ?? new GridCell[0, 0];
	}

	/// <summary>
	/// The cell at each location, in order; null where a location is off the grid.
	/// </summary>
	public List<GridCell> Cells(List<GridLocation> locations)
	{
		List<GridCell> result = new List<GridCell>(locations.Count);
		foreach (GridLocation location in locations)
		{
			result.Add(Cell(location));
		}
		return result;
	}

	/// <summary>
	/// Removes the route cost adjustments, so every cell costs only what its ground or building
	/// costs.
	/// </summary>
	public void ClearPathCostExtra()
	{
		foreach (GridCell cell in Cells())
		{
			if (cell != null)
			{
				cell.PathCostExtra = 0.0f;
			}
		}
	}

	/// <summary>
	/// Clears the building, wall and HQ path flags of every cell; heightLocked is kept.
	/// </summary>
	public void ClearPathFlags()
	{
		int pathFlags = (int)(GridCell.FlagsType.pathBuilding | GridCell.FlagsType.pathWall | GridCell.FlagsType.pathHQ);
		foreach (GridCell cell in Cells())
		{
			if (cell != null)
			{
				cell.Flags &= ~pathFlags;
			}
		}
	}
}
