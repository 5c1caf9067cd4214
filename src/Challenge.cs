/*
 * Tracks achievements. ChallengeData loads the saved per-key completion flags from a JSON file,
 * listens for ProgressData changes and adds the challenge list scene as a child. Challenges enter
 * a static map through Register. Each progress change checks every unfinished challenge; a newly
 * met one is flagged true, its title is queued in FinishedQueue, ChallengeAchieved is emitted and
 * the whole flag map is saved. Challenge holds display data plus one progress key and its
 * threshold.
 */
using Godot;

public class ChallengeData : Data
{
    public const string FILE_PATH = "user://challenge.td";

    private static Godot.Collections.Dictionary<string, bool> states = new Godot.Collections.Dictionary<string, bool>();
    public static System.Collections.Generic.Dictionary<string, Challenge> challenges
        = new System.Collections.Generic.Dictionary<string, Challenge>();
    public static System.Collections.Generic.Queue<string> FinishedQueue { get; private set; }
        = new System.Collections.Generic.Queue<string>();

    private const string challengeListPath = "res://Prefab/Game/Challenge/Challenges.tscn";
    private static ChallengeData Instance;

    [Signal] public delegate void ChallengeAchieved(string key, Challenge c);

    public override void _EnterTree()
    {
        Instance = this;
    }

    public override void _Ready()
    {
        Log.I(this, "开始读取");
        string jsonStr = ReadJson(FILE_PATH);
        // An empty file means nothing is saved yet, so every challenge starts unfinished.
        if (jsonStr != "")
        {
            states = new Godot.Collections.Dictionary<string, bool>((Godot.Collections.Dictionary)JSON.Parse(jsonStr).Result);
        }
        Log.I(this, "完成读取");

        Log.Line("开始满足内容并保存");
        ProgressData.Listen(this, "OnProgressChanged");
        AddChild(ResourceLoader.Load<PackedScene>(challengeListPath).Instance());
    }

    public static void Register(string key, Challenge c)
    {
        // Dictionary.Add throws on a repeated key, so each challenge key can be registered only
        // once.
        challenges.Add(key, c);
    }

    private static void Save()
    {
        Save(FILE_PATH, states);
    }

    public static bool GetState(string key)
    {
        // Unknown keys are stored as unfinished, so later saves include them as well.
        if (!states.ContainsKey(key))
            states.Add(key, false);

        return states[key];
    }

    public static void Listen(Node target, string method)
    {
        // Instance is set in _EnterTree, so this works only after a ChallengeData node has entered
        // the tree.
        Instance.Connect(nameof(ChallengeAchieved), target, method);
    }

    private void OnProgressChanged(string key, int value)
    {
        foreach (var item in challenges)
        {
            if (GetState(item.Key))
                continue;

            if (item.Value.Check(key, value))
            {
                states[item.Key] = true;
                // Titles stay queued until something dequeues them; nothing here removes them.
                FinishedQueue.Enqueue(item.Value.Title);
                EmitSignal(nameof(ChallengeAchieved), item.Key, item.Value);
                Save();
            }
        }
    }
}

public class Challenge : Object
{
    public string Title { get; private set; }
    public string Desc { get; private set; }
    public string Hint { get; private set; }
    public Texture Icon { get; private set; }

    private string progressKey;
    private int progressValue;

    public Challenge(string title, string progressKey, int progressValue, string desc, string hint, Texture icon)
    {
        Title = title;
        this.progressKey = progressKey;
        this.progressValue = progressValue;
        Desc = desc;
        Hint = hint;
        Icon = icon;
    }

    public bool Check(string key, int value)
    {
        // A challenge is met when the key matches and the value reaches the threshold; with
        // threshold 10, values 10 and 12 pass and 9 fails.
        return progressKey == key && value >= progressValue;
    }
}
