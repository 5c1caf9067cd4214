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
		var dict = (Godot.Collections.Dictionary)JSON.Parse(json).Result;
		for (int i = 0; i < dict.Count; i++) {
			set.UnitList.Add(new UnitInfo((string)dict["path"], (Vector2)dict["pos"]));
		}
		return set;
	}
	public virtual string ToJson() {
		Godot.Collections.Dictionary<string, object> dict = new Godot.Collections.Dictionary<string, object>();
		foreach (UnitInfo unitInfo in UnitList) {
			dict.Add("path", unitInfo.PathToPrefab);
            dict.Add("pos", unitInfo.Position);
        }

		return JSON.Print(dict);
	}
}

public class UnitInfo {
    private string pathToPrefab;
    private Vector2 position;

    public string PathToPrefab => pathToPrefab;
    public Vector2 Position => position;

    public UnitInfo(string pathToPrefab, Vector2 position) {
		this.pathToPrefab = pathToPrefab;
		this.position = position;
	}
}
