/*
 * Converts between world, screen and grid cell coordinates and tracks which cells hold buildings
 * and which hold ore, answering whether a cell or a rectangle of cells can be built on. Building
 * cells come and go through Occupy and Release, while ore cells are only ever added. A building
 * cell that is also ore stops counting as free ore. The screen and global variants just convert to
 * a cell first.
 */
using System;
using System.Collections.Generic;
using Godot;

public class HTileMap : Node
{
	[Export]
	public float CellSize { get; private set; } = 64;

	[Export]
	public int circleResolusion;

	/// <summary>
	/// Instance is set on entering the tree, before any _Ready, but Tilemap only once this node's
	/// _Ready runs.
	/// </summary>
	public static HTileMap Instance { get; private set; }
	public static TileMap Tilemap { get; private set; }

	/// <summary>
	/// Plain lists, so each lookup scans every stored cell.
	/// </summary>
	private List<Vector2> occupiedCells = new List<Vector2>();
	private List<Vector2> oreCells = new List<Vector2>();
	/// <summary>
	/// Read from Base in _Ready, so Base.Instance must exist by then.
	/// </summary>
	private float maxBuildDistance;

	public override void _EnterTree()
	{
		Instance = this;
	}

	public override void _Ready()
	{
		Tilemap = GetNode<TileMap>("Tiles");
		maxBuildDistance = Base.Instance.MaxBuildRange;
	}

	/// <summary>
	/// Floors each axis so negative positions map correctly: with CellSize 64, (100, -10) becomes
	/// cell (1, -1).
	/// </summary>
	public Vector2 GetCell(Vector2 pos) => (pos / (CellSize * Vector2.One)).Floor();
	public Vector2 GetCellByScreen(Vector2 mousePos) => GetCell(MainCamera.ScreenToGlobal(mousePos));
	public Vector2 GetCellCenter(Vector2 cellPos) => cellPos * CellSize + Vector2.One * CellSize / 2;
	public Vector2 GetCellCorner(Vector2 cellPos) => cellPos * CellSize;
	public Vector2 GetCellCenterByScreen(Vector2 mousePos) => GetCellCenter(GetCellByScreen(mousePos));
	public Vector2 GetCellCenterByGlobal(Vector2 pos) => GetCellCenter(GetCell(pos));
	/// <summary>
	/// Odd sizes shift half a cell right or down from the cell corner: with CellSize 64, width 3
	/// and height 2 give corner plus (32, 0), matching the rectangle methods, which span x-1 to x+1
	/// for width 3 and x-1 to x for width 2.
	/// </summary>
	public Vector2 GetBuildingCenter(Vector2 cellPos, int height, int width) => GetCellCorner(cellPos) + Vector2.Right * (width % 2) * CellSize / 2 + Vector2.Down * (height % 2) * CellSize / 2;
	public Vector2 GetBuildingCenterByScreen(Vector2 mousePos, int height, int width) => GetBuildingCenter(GetCellByScreen(mousePos), height, width);
	public Vector2 GetBuildingCenterByGlobal(Vector2 pos, int height, int width) => GetBuildingCenter(GetCell(pos), height, width);

	public Vector2 GetCellCornerByScreen(Vector2 mousePos) => GetCellCorner(GetCellByScreen(mousePos));
	public Vector2 GetCellCornerByGlobal(Vector2 pos) => GetCellCorner(GetCell(pos));

	public bool IsBuildingOccupied(Vector2 cellPos)
	{
		return occupiedCells.Contains(cellPos);
	}

	public bool IsOreOccupied(Vector2 cellPos)
	{
		return oreCells.Contains(cellPos);
	}

	public bool IsOccupied(Vector2 cellPos)
	{
		return occupiedCells.Contains(cellPos) || oreCells.Contains(cellPos);
	}

	public bool IsOccupiedByGlobal(Vector2 pos) => IsOccupied(GetCell(pos));
	public bool IsOccupiedByScreen(Vector2 mousePos) => IsOccupied(GetCellByScreen(mousePos));

	/// <summary>
	/// The rectangle starts width/2 and height/2 cells up and left of the center, using integer
	/// division; a cell blocks if it holds a building or free ore.
	/// </summary>
	public bool IsRectOccupied(Vector2 centerCell, int height, int width)
	{
		var s = centerCell;
		s.x -= width / 2;
		s.y -= height / 2;
		for (int i = 0; i < height; i++)
		{
			for (int j = 0; j < width; j++)
			{
				var p = s + Vector2.Down * i + Vector2.Right * j;
				if (IsOccupied(p) || IsOre(p)) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// With isOre the cell must be ore without a building, otherwise it must hold neither; the
	/// range test uses cell coordinates, so cell (3, 4) is at distance 5 from cell (0, 0).
	/// </summary>
	public bool CanBuild(Vector2 pos, bool isOre = false)
	{
		return (isOre ? IsOre(pos) : !IsOccupied(pos)) && pos.LengthSquared() <= maxBuildDistance * maxBuildDistance;
	}
	public bool CanBuildByScreen(Vector2 mousePos, bool isOre = false) => CanBuild(GetCellByScreen(mousePos), isOre);
	public bool CanBuildByGlobal(Vector2 globalPos, bool isOre = false) => CanBuild(GetCell(globalPos), isOre);

	/// <summary>
	/// Only the center cell gets the range test; the other cells only need to be empty.
	/// </summary>
	public bool CanBuildRect(Vector2 centerCell, int height, int width) => CanBuild(centerCell) && !IsRectOccupied(centerCell, height, width);
	public bool CanBuildRectByScreen(Vector2 mousePos, int height, int width) => CanBuild(GetCellByScreen(mousePos)) && !IsRectOccupied(GetCellByScreen(mousePos), height, width);
	public bool CanBuildRectByGlobal(Vector2 globalPos, int height, int width) => CanBuild(GetCell(globalPos)) && !IsRectOccupied(GetCell(globalPos), height, width);

	public bool IsOccupiedRectByMouse(Vector2 mousePos, int height, int width) => IsRectOccupied(GetCellByScreen(mousePos), height, width);

	/// <summary>
	/// Skipping known cells keeps the list free of duplicates, so one Release clears a cell.
	/// </summary>
	public void Occupy(Vector2 cellPos)
	{
		if (!IsBuildingOccupied(cellPos))
		{
			occupiedCells.Add(cellPos);
		}
	}

	public void OccupyByScreen(Vector2 mousePos) => Occupy(GetCellByScreen(mousePos));
	public void OccupyByGlobal(Vector2 pos) => Occupy(GetCell(pos));

	public void OccupyRect(Vector2 centerCell, int height, int width)
	{
		var s = centerCell;
		s.x -= width / 2;
		s.y -= height / 2;
		for (int i = 0; i < height; i++)
		{
			for (int j = 0; j < width; j++)
			{
				Occupy(s + Vector2.Down * i + Vector2.Right * j);
			}
		}
	}

	public void OccupyOreRect(Vector2 centerCell, int height, int width)
	{
		var s = centerCell;
		s.x -= width / 2;
		s.y -= height / 2;
		for (int i = 0; i < height; i++)
		{
			for (int j = 0; j < width; j++)
			{
				var p = s + Vector2.Down * i + Vector2.Right * j;
				if (!oreCells.Contains(p))
					oreCells.Add(p);
			}
		}
	}

	/// <summary>
	/// Only building cells are released; ore entries stay.
	/// </summary>
	public void Release(Vector2 cellPos)
	{
		if (occupiedCells.Contains(cellPos))
		{
			occupiedCells.Remove(cellPos);
		}
	}

	public void ReleaseRect(Vector2 centerCell, int height, int width)
	{
		var s = centerCell;
		s.x -= width / 2;
		s.y -= height / 2;
		for (int i = 0; i < height; i++)
		{
			for (int j = 0; j < width; j++)
			{
				Release(s + Vector2.Down * i + Vector2.Right * j);
			}
		}
	}

	public void ReleaseRectByGlobal(Vector2 pos, int height, int width) => ReleaseRect(GetCell(pos), height, width);

	/// <summary>
	/// Ore under a building is not reported as ore.
	/// </summary>
	public bool IsOre(Vector2 cellPos)
	{
		return oreCells.Contains(cellPos) && !occupiedCells.Contains(cellPos);
	}

	public bool IsOreByGlobal(Vector2 pos) => IsOre(GetCell(pos));
	public bool IsOreByMouse(Vector2 mousePos) => IsOre(GetCellByScreen(mousePos));
}
