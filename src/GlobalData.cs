/*
 * Holds global state and player settings in static members, persisted to a ConfigFile with a
 * Global and a Setting section. _Ready stores the node as Instance, loads the file and applies its
 * values; the volume setters also push to the audio buses. It then starts a repeating one-second
 * timer that counts play time and saves at once. Every static Save goes through Instance, so this
 * node must be ready before any save.
 */
using Godot;

public class GlobalData : Node {
	public const string VERSION_NAME = "V 1.8";
	public const int VERSION_CODE = 9;
	/// <summary>
	/// These are read before Save overwrites them, so they hold the previous run's version, or -1
	/// for the code when nothing was stored.
	/// </summary>
	public static string LastVersionName { get; private set; }
	public static int LastVersionCode { get; private set; }
	private static GlobalData Instance;
	public const string FILE_PATH = "user://global.td";
	private const string CATAGORY_GLOBAL= "Global";
    private const string CATAGORY_SETTING = "Setting";
    private const string KEY_TOTAL_TIME_MINUTE = "TotalTimeMin";
    private const int INDEX_VOLUME_MASTER = 0;
    private const int INDEX_VOLUME_MUSIC = 1;
    private const int INDEX_VOLUME_EFFECT = 2;

    public static bool DebugMode { get; private set; } = false;
    public static bool EnableLog { get; private set; } = true;

    private static string lastScenePath = "";
    private static string defaultScenePath = "res://Scene/PlanetSystem.tscn";

    public static int ResearchPoint { get; set; } = 0;
    public static int MiniumResearchCost { get; set; } = 10;
    public static int PassedTime { get; private set; } = 0;
    public static bool ShowDamageText { get; set; } = false;
	public static float VolumeMaster { get; private set; } = 0.7f;
	public static float VolumeMusic { get; private set; } = 1f;
    public static float VolumeEffect { get; private set; } = 1f;
    public static float CamChaseSpeed { get; set; } = 1.2f;

	public static Timer timer;
    
    private ConfigFile config = new ConfigFile();

	/// <summary>
	/// The setter also moves the build button while BuildController.IsValid() holds. The file is
	/// updated only when Save runs.
	/// </summary>
	public static bool IsBuildButtonAtRightBottom {
		get { return isBuildButtonAtRightBottom; }
		set
		{
			isBuildButtonAtRightBottom = value;
			if (BuildController.IsValid())
				BuildController.Instance.SwitchButtonPos(value);
		}
	}
    public static bool AutoShowUpdateLog { get; set; }
    public static bool BuildShadowOffset { get; set; }
    private static bool isBuildButtonAtRightBottom = false;

    public override void _Ready() {
		Instance = this;
        CreateConfigFile();
		Read();

		// The Save at the end of _Ready writes this 9999 to the file as well.
		if (DebugMode) ResearchPoint = 9999;

		timer = new Timer();
        timer.Name = "Timer";
        timer.WaitTime = 1;
        timer.OneShot = false;
        timer.Connect("timeout", this, nameof(TimeTick));
        AddChild(timer);
        timer.Start();

		// Saving right away records VERSION_NAME and VERSION_CODE, so the next launch reads this
		// version as the last one.
		Save();
	}

	private void CreateConfigFile() {
		OS.RequestPermissions();
		Directory dir = new Directory();
        if (!dir.DirExists("user://")) dir.MakeDir("user://");

        // The result of Load is not checked. With no file the config stays empty, and each Read
        // falls back to its default.
        config.Load(FILE_PATH);
    }

    private void Read() {

        ResearchPoint = ReadGlobal("Money", 0);
        MiniumResearchCost = ReadGlobal("MiniumRC", 10);
		LastVersionName = ReadGlobal<string>("LastVersion", "");
		LastVersionCode = ReadGlobal<int>("LastVersionCode", -1);

        ShowDamageText = ReadSetting("ShowDamageText", true);
		SetMasterVolume(ReadSetting("VolumeMaster", 0.5f));
		SetMusicVolume(ReadSetting("VolumeMusic", 1f));
		SetEffectVolume(ReadSetting("VolumeEffect", 1f));
        CamChaseSpeed = ReadSetting("CamChaseSpeed", 1.2f);
		isBuildButtonAtRightBottom = ReadSetting("IsBuildButtonAtRightBottom", false);
		AutoShowUpdateLog = ReadSetting("AutoShowUpdateLog", true);
		BuildShadowOffset = ReadSetting("BuildShadowOffset", false);
    }

    public static void Save() {
		SaveGlobal("Money", ResearchPoint);
        SaveGlobal("MiniumRC", MiniumResearchCost);
		SaveGlobal("LastVersion", VERSION_NAME);
		SaveGlobal("LastVersionCode", VERSION_CODE);

		SaveSetting("ShowDamageText", ShowDamageText);
		SaveSetting("VolumeMaster", VolumeMaster);
		SaveSetting("VolumeMusic", VolumeMusic);
		SaveSetting("VolumeEffect", VolumeEffect);
		SaveSetting("CamChaseSpeed", CamChaseSpeed);
		SaveSetting("IsBuildButtonAtRightBottom", isBuildButtonAtRightBottom);
		SaveSetting("AutoShowUpdateLog", AutoShowUpdateLog);
		SaveSetting("BuildShadowOffset", BuildShadowOffset);

		Instance.config.Save(FILE_PATH);
    }

	public static void SaveAll() {
		Save();
		LevelData.Save();
		ResearchData.Save();
		TipData.Save();
	}

	private void TimeTick() {
		PassedTime++;
		// PassedTime counts seconds, so ticks 60, 120 and 180 each add one minute to TotalTimeMin.
		if (PassedTime % 60 == 0)
            ProgressData.AddProgress(KEY_TOTAL_TIME_MINUTE);
    }

    private T ReadGlobal<T>(string key) {
        return (T)config.GetValue(CATAGORY_GLOBAL, key, null);
    }

    private T ReadSetting<T>(string key) {
        return (T)config.GetValue(CATAGORY_SETTING, key, null);
    }

    private T ReadGlobal<T>(string key, T defaultVal) {
        // A missing key returns defaultVal, so a first launch gets the defaults passed in Read.
        return (T)config.GetValue(CATAGORY_GLOBAL, key, defaultVal);
    }

    private T ReadSetting<T>(string key, T defaultVal) {
        return (T)config.GetValue(CATAGORY_SETTING, key, defaultVal);
    }

    private static void SaveGlobal(string key, object val) {
        // This only changes the in-memory ConfigFile. Nothing reaches disk until Save calls
        // config.Save.
        Instance.config.SetValue(CATAGORY_GLOBAL, key, val);
    }

    private static void SaveSetting(string key, object val) {
        Instance.config.SetValue(CATAGORY_SETTING, key, val);
    }

    public static string GetLastScenePath() {
        // An empty lastScenePath means none was set this run, so the planet system scene is used.
        if (lastScenePath != "")
            return lastScenePath;
        return defaultScenePath;
    }
	
	public static void SetLastScenePath(string path) {
		lastScenePath = path;
	}

	public static void SetMasterVolume(float val) {
		VolumeMaster = val;
		// Linear2Db turns the linear value into decibels: 1 gives 0 dB and 0.5 gives about -6 dB.
		AudioServer.SetBusVolumeDb(INDEX_VOLUME_MASTER, GD.Linear2Db(val));
	}
    public static void SetMusicVolume(float val) {
        VolumeMusic = val;
        AudioServer.SetBusVolumeDb(INDEX_VOLUME_MUSIC, GD.Linear2Db(val));
	}
    public static void SetEffectVolume(float val) {
        VolumeEffect = val;
        AudioServer.SetBusVolumeDb(INDEX_VOLUME_EFFECT, GD.Linear2Db(val));
    }

    public static void Clear() {
        // Only the research fields are reset. The settings and version values are written back
        // unchanged.
        ResearchPoint = 0;
        MiniumResearchCost = 10;
        Save();
    }
}
