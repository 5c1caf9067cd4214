using Godot;
using System.Collections.Generic;

public class TipData : Data {

    public const string FILE_PATH = "user://tipper.td";
    private static Godot.Collections.Dictionary<string, bool> datas = new Godot.Collections.Dictionary<string, bool>();

    public override void _Ready() {
        Log.I(this);
        string json = ReadJson(FILE_PATH);
        if (json != "")
            datas = new Godot.Collections.Dictionary<string, bool>((Godot.Collections.Dictionary)JSON.Parse(json).Result);
        Log.I(this);
        Log.Line();
    }

    public static bool IsTipped(string id) {
        // An unknown id is inserted as false and is unsaved until the next SetTipped or Save.
        if (!datas.ContainsKey(id))
            datas.Add(id, false);
        return datas[id];
    }

    public static void SetTipped(string id) {
        if (!datas.ContainsKey(id)) 
            datas.Add(id, true);
        else 
            datas[id] = true;
        

        Save();
    }

    public static void Save() {
        Save(FILE_PATH, datas);
    }
}
