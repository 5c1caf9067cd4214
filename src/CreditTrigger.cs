/*
 * Watches the host Player's credit and fires CreditReached when it reaches targetValue, announcing
 * the goal as msg followed by the number when ready.
 */
using Godot;

public class CreditTrigger : Component<Player>
{
	[Signal]
	public delegate void CreditReached();

	[Signal]
	public delegate void MessageSent(string msg);

	[Export]
	private int targetValue = 10;

	[Export]
	private string msg = "目标资源： ";

	public override void _Ready()
	{
		Host.Connect(nameof(Player.CreditChanged), this, nameof(OnCreditChanged));
		EmitSignal(nameof(MessageSent), msg + targetValue);
	}

	private void OnCreditChanged(int val)
	{
		// Disconnecting makes this fire at most once: with targetValue 10, a change to 12 fires it
		// and a later 15 does nothing.
		if (val >= targetValue)
		{
			EmitSignal(nameof(CreditReached));
			Host.Disconnect(nameof(Player.CreditChanged), this, nameof(OnCreditChanged));
		}
	}
}
