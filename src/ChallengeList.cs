/*
 * Builds one ChallengeEntry per challenge in ChallengeData.challenges when ready, so only
 * challenges registered before this _Ready appear.
 */
using Godot;

public class ChallengeList : GridContainer
{
	[Export]
	private PackedScene entry;

	public override void _Ready()
	{
		foreach (var a in ChallengeData.challenges)
		{
			var challengeEntry = entry.Instance<ChallengeEntry>();
			challengeEntry.Init(a.Key, a.Value);
			AddChild(challengeEntry);
		}
	}
}
