using Godot;
using System.Collections.Generic;

public class ResearchData : Data {
	public const string FILE_PATH = "user://research.td";
    public const string TECH_KEY = "Tech";
    private static Godot.Collections.Dictionary<string, bool> researches = new Godot.Collections.Dictionary<string, bool>();

    public override void _Ready() {
		Log.I(this);
		string json = ReadJson(FILE_PATH);
        if (json != "")
            researches = new Godot.Collections.Dictionary<string, bool>((Godot.Collections.Dictionary)JSON.Parse(json).Result);
        else
            researches = new Godot.Collections.Dictionary<string, bool>();
        // Each SetState writes the file, so loading saves twice.
        SetState("MG", true);
        SetState("Solar", true);
        Log.I(this);
        Log.Line();
    }

    
    public override void _ExitTree() {
        Save();
    }

    public override void _Notification(int what) {
        if (what == NotificationWmQuitRequest) {
            Save();
        }
    }

	public static void Save() {
        Save(FILE_PATH, researches);
    }

    public static void SetState(string id, bool isEnabled) {
        if (researches.ContainsKey(id)) researches[id] = isEnabled;
        else researches.Add(id, isEnabled);

        Save();
    }

    public static bool GetState(string id) {
        // Unknown ids read as false and are not inserted.
        return researches.ContainsKey(id) && researches[id];
    }

    public static void Clear() {
        researches.Clear();
        SetState("MG", true);
        SetState("Solar", true);
        Save();
    }
}
