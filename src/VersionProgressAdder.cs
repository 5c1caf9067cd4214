/*
 * Adds progress on ready only when the previous run's version code is at or below lastVersionCode.
 */
using Godot;

public class VersionProgressAdder : ProgressAdder {
	[Export] private int lastVersionCode;

	public override void _Ready()
	{
		if (GlobalData.LastVersionCode <= lastVersionCode)
			Add();
	}
}
