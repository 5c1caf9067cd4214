using Godot;
using System.Collections.Generic;

public class ProgressData : Data {
    private const string FILE_PATH = "user://progress.td";

    [Signal] delegate void ProgressChanged(string key, int value);
    private static Godot.Collections.Dictionary<string, int> progresses = new Godot.Collections.Dictionary<string, int>();

    private static ProgressData Instance;

    public override void _EnterTree() {
        Instance = this;
    }

    public override void _Ready() {
        Log.I(this);
        string json = ReadJson(FILE_PATH);
        if (json != "")
            progresses = new Godot.Collections.Dictionary<string, int>((Godot.Collections.Dictionary)JSON.Parse(json).Result);
        Log.I(this, "");
        Log.Line();
    }

    public static int GetProgress(string key) {
        // An unknown key is inserted as 0 without saving, so it reaches disk only with the next
        // write.
        if (!progresses.ContainsKey(key))
            progresses.Add(key, 0);

        return progresses[key];
    }

    public static void AddProgress(string key, int amount = 1) {
        // A new key starts at amount. For example, AddProgress("k", 3) twice stores 3 and then 6.
        if (!progresses.ContainsKey(key))
            progresses.Add(key, amount);
        else
            progresses[key] += amount;

        Save(FILE_PATH, progresses);
        Emit(key);
	}

    public static void SetProgress(string key, int value) {
        if (!progresses.ContainsKey(key))
            progresses.Add(key, value);
        else
            progresses[key] = value;

        Save(FILE_PATH, progresses);
        Emit(key);
    }

    public static void Listen(Node target, string methodName) {
        Instance.Connect(nameof(ProgressChanged), target, methodName);
	}

    public static void Listen(string key, Node target, string methodName) {
        if (!progresses.ContainsKey(key))
            progresses.Add(key, 0);

        Listen(target, methodName);
		// This Emit reaches every connected listener, not only the new one, so each of them
		// receives the key's current value again.
		Emit(key);
    }

    public static void Unlisten(Node target, string methodName) {
        if (Instance.IsConnected(nameof(ProgressChanged), target, methodName))
            Instance.Disconnect(nameof(ProgressChanged), target, methodName);
    }

    private static void Emit(string key) {
        Instance.EmitSignal(nameof(ProgressChanged), key, progresses[key]);
    }

    public static void Clear() {
        progresses.Clear();
        Save(FILE_PATH, progresses);
    }
}
