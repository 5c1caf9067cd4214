/*
 * After the scene is ready, registers every cell of the parent TileMap that uses tile oreID as a 1
 * by 1 ore cell in HTileMap, deferring each call again.
 */
using Godot;

public class OreAdder : Node
{
	[Export]
	private int oreID;
	public override void _Ready()
	{
		CallDeferred(nameof(AddOre));
	}

	private void AddOre()
	{
		var arr = GetParent<TileMap>().GetUsedCellsById(oreID);
		foreach (var av in arr)
		{
			HTileMap.Instance.CallDeferred(nameof(HTileMap.OccupyOreRect), av, 1, 1);
		}
	}
}
