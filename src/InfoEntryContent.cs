/*
 * Plain data for one info row; the value is turned to text at construction, null becoming an empty
 * string, and the shorter constructors fill the rest with empty text.
 */
using Godot;

public class InfoEntryContent
{
	public string name;
	public string value;
	public Texture icon;
	public float iconSize = 48f;

	public InfoEntryContent(string n = "", object val = null, Texture icon = null, float iconSize = 48f)
	{
		name = n;
		value = val == null ? "" : val.ToString();
		this.icon = icon;
		this.iconSize = iconSize;
	}

	public InfoEntryContent(Texture icon) : this("", "", icon) { }

	public InfoEntryContent(string title, Texture icon, float size = 48f) : this(title, "", icon, size) { }
}
