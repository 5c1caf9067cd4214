using Godot;
using System.Collections.Generic;

public class LevelData : Data {
	public const string FILE_PATH = "user://levels.td";
    private static Godot.Collections.Dictionary<string, LevelState> levels = new Godot.Collections.Dictionary<string, LevelState>();

    public override void _Ready() {
		Log.I(this);
        string json = ReadJson(FILE_PATH);
        if (json != "") {
            levels = new Godot.Collections.Dictionary<string, LevelState>((Godot.Collections.Dictionary)JSON.Parse(json).Result);
        } else {
            levels = new Godot.Collections.Dictionary<string, LevelState>();
			levels.Add("1-1", LevelState.Avaliable);
        }
        Log.I(this, "");
        Log.Line();
    }

    public static void Save() {
        Save(FILE_PATH, levels);
    }

    public static void SetState(string id, LevelState state) {
        if (levels.ContainsKey(id)) levels[id] = state;
        else levels.Add(id, state);

        Save();
    }
   
    public static LevelState GetState(string id) {
        // Asking about an unknown id records it as Locked. The entry reaches disk with the next
        // write.
        if (!levels.ContainsKey(id)) { levels.Add(id, LevelState.Locked); }
        return levels[id];
    }

    public static void Unlock(string id) {
        if (GetState(id) == LevelState.Locked)
            levels[id] = LevelState.Avaliable;

        Save();
    }

    public static void Clear() {
        levels.Clear();
		levels.Add("1-1", LevelState.Avaliable);
		Save();

    }
}
