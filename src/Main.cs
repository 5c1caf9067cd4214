using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Godot;

/// <summary>
/// The start: does the host's part over the Godot stand-in. It loads the autoloads and the first
/// scene, runs the frames in real time and hands on typed commands as the player's touches.
/// </summary>
public class Start
{
    public const float FrameTime = 1f / 60f;

    public SceneTree Tree { get; private set; }

    private readonly Vector2[] fingers = new Vector2[10];
    private readonly Stopwatch clock = Stopwatch.StartNew();
    private double nextFrame;

    public static void Main(string[] args)
    {
        int i = Array.IndexOf(args, "--user-dir");
        var start = Boot(i >= 0 && i + 1 < args.Length ? args[i + 1] : null);

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!lines.IsCompleted)
        {
            if (lines.TryTake(out var line))
            {
                Console.Write(start.Do(line));
            }
            else
            {
                start.Frame();
            }
        }
        start.Tree.Quit();
    }

    /// <summary>
    /// Maps user:// to the folder, adds the autoloads under /root in order and changes to the
    /// default scene.
    /// </summary>
    public static Start Boot(string userDir)
    {
        ProjectSettings.UserDir = userDir ?? ProjectSettings.UserDir;
        System.IO.Directory.CreateDirectory(ProjectSettings.UserDir);
        Scenes.Register();

        var start = new Start { Tree = new SceneTree() };
        foreach (var autoload in new Node[] { new GlobalData(), new LevelData(), new ProgressData(), new ResearchData(), new TipData(), new ChallengeData(), new Icons(), new MusicManager() })
        {
            autoload.Name = autoload.GetType().Name;
            start.Tree.Root.AddChild(autoload);
        }
        start.Tree.ChangeScene(GlobalData.GetLastScenePath());
        start.Tree.Flush();
        return start;
    }

    /// <summary>
    /// Runs one frame, then waits until the next sixtieth of a second.
    /// </summary>
    public void Frame()
    {
        Tree.Idle(FrameTime);
        nextFrame = Math.Max(nextFrame + FrameTime, clock.Elapsed.TotalSeconds);
        var left = nextFrame - clock.Elapsed.TotalSeconds;
        if (left > 0)
        {
            Thread.Sleep(TimeSpan.FromSeconds(left));
        }
    }

    /// <summary>
    /// Carries out one typed command and returns what it prints.
    /// </summary>
    public string Do(string line)
    {
        var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0)
        {
            return "";
        }
        float F(int k) => float.Parse(a[k], CultureInfo.InvariantCulture);
        switch (a[0])
        {
            case "touch":
            case "release":
                fingers[int.Parse(a[1])] = new Vector2(F(2), F(3));
                Tree.Input(new InputEventScreenTouch { Index = int.Parse(a[1]), Position = new Vector2(F(2), F(3)), Pressed = a[0] == "touch" });
                break;
            case "move":
                var to = new Vector2(F(2), F(3));
                Tree.Input(new InputEventScreenDrag { Index = int.Parse(a[1]), Position = to, Relative = to - fingers[int.Parse(a[1])] });
                fingers[int.Parse(a[1])] = to;
                break;
            case "press":
                if (!(Find(a[1]) is Control c))
                {
                    return "no control at " + a[1] + "\n";
                }
                var at = c.RectGlobalPosition + c.RectSize / 2;
                Tree.GuiInput(c, new InputEventScreenTouch { Position = at, Pressed = true });
                Tree.GuiInput(c, new InputEventScreenTouch { Position = at, Pressed = false });
                break;
            case "slide":
                if (!(Find(a[1]) is Slider s))
                {
                    return "no slider at " + a[1] + "\n";
                }
                s.EmitSignal("drag_started");
                var before = s.Value;
                s.Value = double.Parse(a[2], CultureInfo.InvariantCulture);
                Tree.Idle(FrameTime);
                s.EmitSignal("drag_ended", s.Value != before);
                break;
            case "wait":
                for (int i = 0; i < Math.Round(F(1) / FrameTime); i++)
                {
                    Frame();
                }
                break;
            case "show":
                var root = a.Length > 1 ? Find(a[1]) : Tree.CurrentScene;
                return root == null ? "nothing to show\n" : Show(root);
            default:
                return "unknown command: " + a[0] + "\n";
        }
        Tree.Flush();
        return "";
    }

    /// <summary>
    /// A path from /root, with or without the leading "/root/".
    /// </summary>
    public Node Find(string path) => Tree.Root.GetNodeOrNull(path.StartsWith("/") ? path : "/root/" + path);

    /// <summary>
    /// The tree under a node, a node a line: name, class, and where it has them whether it is
    /// hidden, its text, value, disabled or pressed state and position.
    /// </summary>
    public static string Show(Node root)
    {
        var sb = new StringBuilder();
        void Walk(Node n, int depth)
        {
            sb.Append(' ', depth * 2).Append(n.Name).Append(" [").Append(n.GetType().Name).Append(']');
            if (n is CanvasItem ci && !ci.Visible)
            {
                sb.Append(" hidden");
            }
            if (n is Label l && l.Text != "")
            {
                sb.Append(" text=\"").Append(l.Text.Replace("\n", "\\n")).Append('"');
            }
            if (n is Godot.Range r)
            {
                sb.Append(" value=").Append(r.Value.ToString(CultureInfo.InvariantCulture));
            }
            if (n is BaseButton b)
            {
                sb.Append(b.Disabled ? " disabled" : "").Append(b.Pressed ? " pressed" : "");
            }
            if (n is Node2D n2)
            {
                sb.Append(" pos=").Append(n2.Position);
            }
            if (n is Control co)
            {
                sb.Append(" pos=").Append(co.RectPosition);
            }
            sb.Append('\n');
            foreach (Node c in n.GetChildren())
            {
                Walk(c, depth + 1);
            }
        }
        Walk(root, 0);
        return sb.ToString();
    }
}
