/*
 * When enabled, paints ore tiles into the parent TileMap from randomly seeded simplex noise,
 * deferred until after ready. Cells from -width to width-1 on both axes get tile oreID where the
 * noise is at least percent and HTileMap holds nothing there.
 */
using Godot;

public class OreSpawner : Node
{
	[Export]
	private bool enabled;

	[Export]
	private int oreID;

	[Export]
	private int width = 30;

	[Export]
	private int octaves;

	[Export]
	private float period;

	[Export]
	private float percent;

	OpenSimplexNoise noise = new OpenSimplexNoise();
	private TileMap map;
	private HTileMap hMap;
	public override void _Ready()
	{
		if (!enabled) return;

		hMap = HTileMap.Instance;
		map = GetParent<TileMap>();
		noise.Seed = (int)GD.Randi();
		noise.Octaves = octaves;
		noise.Period = period;
		CallDeferred(nameof(SpawnOre));
	}

	private void SpawnOre()
	{
		for (int i = -width; i < width; i++)
		{
			for (int j = -width; j < width; j++)
			{
				if (!hMap.IsOccupied(new Vector2(i, j)) && noise.GetNoise2d(i, j) >= percent)
				{
					map.SetCell(i, j, oreID);
					// Updating the bitmask lets the autotiles around the new tile adjust.
					map.UpdateBitmaskArea(new Vector2(i, j));
				}
			}
		}
	}
}
