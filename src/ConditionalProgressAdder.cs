/*
 * Runs the version-gated add in base._Ready only while the stored progress for requiredKey equals
 * requiredValue.
 */
using Godot;

public class ConditionalProgressAdder : VersionProgressAdder {
	
	[Export] private string requiredKey;
	[Export] private int requiredValue;

	public override void _Ready()
	{
		if (ProgressData.GetProgress(requiredKey) == requiredValue)
			base._Ready();
	}
}
