/*
 * UnitSet converts a list of UnitInfo entries, each holding a prefab path and a 2D position, to
 * and from a JSON array of objects. Each object has a "path" string and a two-element "pos" array.
 */
using Godot;
using System.Collections.Generic;

public class LevelSaver : Node {
	private UnitSet unitSet;
	[Export] private string key;

	public override void _Ready()
	{
	}

	public void Save() {

	}
}

public class UnitSet {
	public List<UnitInfo> UnitList { get; private set; } = new List<UnitInfo>();
	public static UnitSet FromJson(string json) {
		UnitSet set = new UnitSet();
		var list = (Godot.Collections.Array)JSON.Parse(json).Result;
		foreach (Godot.Collections.Dictionary dict in list) {
			var pos = (Godot.Collections.Array)dict["pos"];
			// For example, {"path":"Unit.tscn","pos":[3,4]} becomes a UnitInfo at (3, 4).
			set.UnitList.Add(new UnitInfo((string)dict["path"], new Vector2((float)pos[0], (float)pos[1])));
		}
		return set;
	}
	public virtual string ToJson() {
		var list = new Godot.Collections.Array();
		foreach (UnitInfo unitInfo in UnitList) {
			Godot.Collections.Dictionary<string, object> dict = new Godot.Collections.Dictionary<string, object>();
			dict.Add("path", unitInfo.PathToPrefab);
            // The position is split into x and y so that FromJson can read it back as pos[0] and
            // pos[1].
            dict.Add("pos", new Godot.Collections.Array { unitInfo.Position.x, unitInfo.Position.y });
            list.Add(dict);
        }

		return JSON.Print(list);
	}
}

public class UnitInfo {
    /// <summary>
    /// Both values are set only by the constructor and exposed read-only.
    /// </summary>
    private string pathToPrefab;
    private Vector2 position;

    public string PathToPrefab => pathToPrefab;
    public Vector2 Position => position;

    public UnitInfo(string pathToPrefab, Vector2 position) {
		this.pathToPrefab = pathToPrefab;
		this.position = position;
	}
}
