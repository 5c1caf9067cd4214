/*
 * One row of the info list, showing an optional icon, a name and a value.
 */
using Godot;

public class InfoEntry : HBoxContainer
{
	public TextureRect icon;
	public Label dataName;
	public Label value;

	public void Init(string name, string value, Texture icon = null, float iconSize = 48f)
	{
		// Child nodes are looked up on the first Init only, while the fields are still null.
		if (dataName is null)
		{
			this.icon = GetNode<TextureRect>("Icon");
			this.dataName = GetNode<Label>("Name");
			this.value = GetNode<Label>("Value");
		}
		dataName.Text = name;
		this.value.Text = value;
		// A null icon leaves whatever texture the row already had; a given icon is forced to a
		// square of iconSize.
		if (icon != null)
		{
			this.icon.Texture = icon;
			this.icon.RectMinSize = new Vector2(iconSize, iconSize);
			this.icon.RectSize = new Vector2(iconSize, iconSize);
		}
	}

	public void Init(InfoEntryContent content)
	{
		Init(content.name, content.value.ToString(), content.icon, content.iconSize);
	}
}
