using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Godot;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A start of the game in this process, as the program would run it, with a fresh user:// folder
/// unless one is given. The scripts' static state is set back first, as a new process would have it.
/// </summary>
public sealed class Play : IDisposable
{
    private readonly StringWriter errors = new StringWriter();

    public Start Start { get; }
    public string UserDir { get; }

    /// <summary>The scripts' static fields as the program starts with them.</summary>
    private static readonly (FieldInfo field, object value)[] initial = typeof(Start).Assembly.GetTypes()
        .Where(t => !t.ContainsGenericParameters)
        .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        .Where(f => !f.IsLiteral && !f.IsInitOnly)
        .Select(f => (f, f.GetValue(null) is Array a ? a.Clone() : f.GetValue(null)))
        .ToArray();

    public Play(string userDir = null)
    {
        UserDir = userDir ?? System.IO.Directory.CreateTempSubdirectory("td").FullName;
        foreach (var (field, value) in initial)
        {
            // Values stay; arrays and collections start again empty, as they begin.
            field.SetValue(null, value switch
            {
                null or string or ValueType or Delegate => value,
                Array a => a.Clone(),
                _ => Activator.CreateInstance(value.GetType()),
            });
        }
        Console.SetError(errors);
        Start = Start.Boot(UserDir);
        Wait(0.05f);
    }

    public Play Do(params string[] commands)
    {
        foreach (var c in commands)
            Start.Do(c);
        return this;
    }

    public Play Wait(float seconds) => Do(FormattableString.Invariant($"wait {seconds}"));

    public T Get<T>(string path) where T : class => Start.Find(path) as T;

    public Node Scene => Start.Tree.CurrentScene;

    /// <summary>Where a world point is on the screen, through the current camera.</summary>
    public Vector2 ScreenOf(Vector2 world)
    {
        var cam = Start.Tree.Root.GetCamera();
        return cam == null ? world : (world - cam.GlobalPosition) / cam.Zoom + Start.Tree.Root.Size / 2;
    }

    /// <summary>A finger pressed and lifted on a world point.</summary>
    public Play Tap(Vector2 world)
    {
        var p = ScreenOf(world);
        return Do(FormattableString.Invariant($"touch 0 {p.x} {p.y}"), FormattableString.Invariant($"release 0 {p.x} {p.y}"));
    }

    public Play Tap(string path) => Tap(Get<Node2D>(path).GlobalPosition);

    /// <summary>Enters a level from the map as a player does: tap its mark, press the panel's button.</summary>
    public Play EnterLevel(string id = "1-1")
    {
        Tap("PlanetSystem/Levels/" + id).Do("press PlanetSystem/UI/LevelInfoPanel/H/Btns/Btn").Wait(0.6f);
        Assert.IsType<Game>(Scene.GetNode("Game"));
        return this;
    }

    /// <summary>Lets the frames run until the condition holds, for at most the given seconds.</summary>
    public bool Until(Func<bool> condition, float seconds)
    {
        for (float t = 0; t < seconds; t += Start.FrameTime)
        {
            if (condition())
                return true;
            Start.Frame();
        }
        return condition();
    }

    public string Errors => errors.ToString();

    /// <summary>No script threw while the test ran.</summary>
    public void Dispose()
    {
        Console.SetError(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
        Assert.DoesNotContain("Unhandled exception", Errors);
    }
}
