/*
 * Shows one challenge as a card and keeps it current: Init binds the label nodes and the key,
 * draws once, then subscribes UpdateInfo to ChallengeData so later changes redraw it.
 */
using Godot;

public class ChallengeEntry : PanelContainer
{
	[Export]
	public string challengeKey;

	[Export(PropertyHint.MultilineText)]
	private string desc;

	[Export(PropertyHint.MultilineText)]
	private string hint;

	[Export]
	private Texture lockedTexture;

	private TextureRect icon;
	private Label title;
	private Label content;

	public void Init(string key, Challenge c)
	{
		icon = GetNode<TextureRect>("HBox/Icon");
		title = GetNode<Label>("HBox/VBox/Title");
		content = GetNode<Label>("HBox/VBox/Desc");

		challengeKey = key;
		UpdateInfo(key, c);
		ChallengeData.Listen(this, nameof(UpdateInfo));
	}

	private void UpdateInfo(string key, Challenge c)
	{
		// Listen delivers updates for every challenge, so each entry ignores keys other than its
		// own.
		if (key != challengeKey) return;

		desc = c.Desc;
		hint = c.Hint;

		title.Text = c.Title;

		if (ChallengeData.GetState(challengeKey))
		{
			Modulate = Colors.White;
			icon.Texture = c.Icon;
			content.Text = desc;
			title.Text = c.Title;
		}
		else
		{
			// Locked cards are dimmed to half brightness and show the hint, the locked texture and
			// a fixed title instead of the real ones.
			Modulate = new Color(0.5f, 0.5f, 0.5f);
			content.Text = hint;
			icon.Texture = lockedTexture;
			title.Text = "未解锁";
		}
	}
}
