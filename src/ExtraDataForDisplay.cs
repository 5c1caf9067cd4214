/*
 * Holds one extra label and value row, with optional icon, placed under a DataRect; turretIndex -1
 * keeps it out of every turret's section.
 */
using Godot;

public class ExtraDataForDisplay : Node2D
{
	[Export] public string dataName;
	[Export] public string value;
	[Export] public Texture icon;
	[Export] public float iconSize = 48f;

	[Export] public int turretIndex = -1;
}
