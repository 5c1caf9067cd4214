/*
 * On ready, marks the ore cells under this sprite in the parent HTileMap, centered on the cell
 * that contains its position.
 */
using Godot;

public class Ore : Sprite
{
	[Export]
	public int height;
	[Export]
	public int width;

	private HTileMap map;
	public override void _Ready()
	{
		map = GetNode<HTileMap>("..");
		map.OccupyOreRect(map.GetCell(Position), height, width);
	}
}
