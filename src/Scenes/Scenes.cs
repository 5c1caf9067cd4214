using System;
using Godot;

/// <summary>
/// The scenes and prefabs that the code names, built in C# in place of .tscn files: only the nodes
/// that the scripts look up, with the exported values and signal connections a scene would hold.
/// </summary>
public static partial class Scenes
{
    public const string Map = "res://Scene/PlanetSystem.tscn";
    public const string ResearchScene = "res://Scene/Research.tscn";
    public const string Level1 = "res://Scene/Level/1-1.tscn";
    public const string Level2 = "res://Scene/Level/1-2.tscn";
    public const string ChallengeScreen = "res://Scene/Challenges.tscn";
    public const string UnitInfo = "res://Scene/UnitInfo.tscn";
    public const string Challenges = "res://Prefab/Game/Challenge/Challenges.tscn";
    public const string ChallengeEntryPrefab = "res://Prefab/UI/ChallengeEntry.tscn";
    public const string InfoEntryPrefab = "res://Prefab/UI/InfoEntry.tscn";
    public const string DamageTextPrefab = "res://Prefab/UI/DamageText.tscn";
    public const string WarnerPoint = "res://Prefab/UI/WarnerPoint.tscn";
    public const string WarnerArrow = "res://Prefab/UI/WarnerArrow.tscn";
    public const string Explosion = "res://Prefab/Effect/Explosion.tscn";
    public const string HitEffect = "res://Prefab/Effect/Hit.tscn";
    public const string BuildEffect = "res://Prefab/Effect/Build.tscn";
    public const string InfinitePackPrefab = "res://Prefab/Game/InfinitePack.tscn";

    public static void Register()
    {
        ResourceLoader.RegisterScene(Map, MapScene);
        ResourceLoader.RegisterScene(ResearchScene, Research);
        ResourceLoader.RegisterScene(Level1, () => Level("1-1", 1));
        ResourceLoader.RegisterScene(Level2, () => Level("1-2", 2));
        ResourceLoader.RegisterScene(ChallengeScreen, ChallengeScreenScene);
        ResourceLoader.RegisterScene(UnitInfo, UnitInfoScene);
        ResourceLoader.RegisterScene(Challenges, ChallengeList);
        ResourceLoader.RegisterScene(ChallengeEntryPrefab, ChallengeEntry);
        ResourceLoader.RegisterScene(InfoEntryPrefab, InfoEntry);
        ResourceLoader.RegisterScene(DamageTextPrefab, DamageText);
        ResourceLoader.RegisterScene(WarnerPoint, () => N<WarnerNode>("Point").With(N<AnimationPlayer>("Ani")));
        ResourceLoader.RegisterScene(WarnerArrow, () => N<Sprite>("Arrow"));
        ResourceLoader.RegisterScene(Explosion, () => Particles(Explosion));
        ResourceLoader.RegisterScene(HitEffect, () => Particles(HitEffect));
        ResourceLoader.RegisterScene(BuildEffect, () => Particles(""));
        ResourceLoader.RegisterScene(InfinitePackPrefab, InfinitePack);
        RegisterUnits();
    }

    /// <summary>
    /// A node of type T with its name and exported values, set by name as a scene sets them.
    /// </summary>
    public static T N<T>(string name, params object[] values) where T : Node, new() => new T { Name = name }.Values(values);

    /// <summary>
    /// Sets exported values by name, in pairs of name and value.
    /// </summary>
    public static T Values<T>(this T node, params object[] values) where T : Godot.Object
    {
        for (int i = 0; i < values.Length; i += 2)
        {
            node.Set((string)values[i], values[i + 1]);
        }
        return node;
    }

    public static T With<T>(this T parent, params Node[] children) where T : Node
    {
        foreach (var c in children)
        {
            parent.AddChild(c);
        }
        return parent;
    }

    public static PackedScene S(string path) => ResourceLoader.Load<PackedScene>(path);

    public static Node I(string path, string name = null)
    {
        var n = S(path).Instance();
        n.Name = name ?? n.Name;
        return n;
    }

    public static Texture Tex(string name) => ResourceLoader.Load<Texture>("res://Asset/Texture/UI/Icon_" + name + ".png");

    public static Godot.Collections.Array<T> A<T>(params T[] items) => new Godot.Collections.Array<T>(items);

    public static CollisionShape2D Circle(float radius) => N<CollisionShape2D>("Col", "Shape", new CircleShape2D { Radius = radius });

    /// <summary>
    /// A range circle; its fade runs in build mode, while the tree is paused.
    /// </summary>
    public static CircleLine RangeLine(string name = "Circle") =>
        N<CircleLine>(name, "circleResolusion", 32, "useGlobalCenter", false).With(N<Tween>("Tween", "PauseMode", Node.PauseModeEnum.Process));

    private static ParticleEffect Particles(string path) =>
        N<ParticleEffect>("Effect", "packedScenePath", path, "selfDestruction", true, "playOnAwake", true, "Lifetime", 0.5f);

    private static Node DamageText()
    {
        return N<DamageText>("DamageText", "packedScenePath", DamageTextPrefab, "upLength", 30f, "duration", 0.6f).With(N<Tween>("Tween"));
    }

    /// <summary>
    /// Connects a button's "pressed" to a method, as a scene does.
    /// </summary>
    public static T OnPressed<T>(this T button, Godot.Object target, string method, params object[] binds) where T : BaseButton
    {
        button.Connect("pressed", target, method, new Godot.Collections.Array(binds));
        return button;
    }
}
