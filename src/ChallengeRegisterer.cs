/*
 * Adds one challenge to ChallengeData when the node is ready, built from the exported fields; key
 * is the name that entries later match against.
 */
using Godot;

public class ChallengeRegisterer : Node
{
	[Export]
	private string key;

	[Export]
	private string title;

	[Export(PropertyHint.MultilineText)]
	private string desc;

	[Export(PropertyHint.MultilineText)]
	private string hint;

	[Export]
	private string progressKey;

	[Export]
	private int progressValue;

	[Export]
	private Texture icon;

	public override void _Ready()
	{
		ChallengeData.Register(key, new Challenge(title, progressKey, progressValue, desc, hint, icon));
	}
}
