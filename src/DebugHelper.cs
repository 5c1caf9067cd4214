/*
 * A debug label that shows its parent's research cost, plus static logging helpers. The helpers
 * prefix each message with the sender's tree path and stay silent unless logging is enabled.
 */
using Godot;

public class DebugText : Label
{
    public override void _Ready()
    {
        if (!GlobalData.DebugMode)
        {
            return;
        }
        // This needs the parent to be a ResearchNode.
        Text = GetParent<ResearchNode>().cost.ToString();
       
    }
}

// 日志
public static class Log
{
    // 日志
    public static void I(Node sender, string msg = "")
    {
        // Every log method is a no-op while GlobalData.EnableLog is false.
        if (GlobalData.EnableLog)
        {
            Godot.GD.Print($"{FormatNodeInfo(sender)}: {msg}");
        }
    }

    public static void W(Node sender, string msg)
    {
        if (GlobalData.EnableLog)
        {
            Godot.GD.PushWarning($"{FormatNodeInfo(sender)}: {msg}");
        }
    }
    public static void E(Node sender, string msg)
    {
        if (GlobalData.EnableLog)
        {
            Godot.GD.PrintErr($"{FormatNodeInfo(sender)}: {msg}");
        }
    }

    static string FormatNodeInfo(Node n)
    {
        // Gives the node path when the node is in the tree. Otherwise it gives the name with a
        // marker, or "[null]".
        return n != null ? $"[{(n.IsInsideTree() ? n.GetPath().ToString() : n.Name + " (不在场景内)")}]" : "[null]";
    }

    // 打印log分割线
    public static void Line(string title = "")
    {
        if (GlobalData.EnableLog)
        {
            Godot.GD.Print("====" + title + "====");
        }
    }

    public static void PrintValidity(Node sender, Node nodeToCheck)
    {
        // Needs DebugMode, and also EnableLog through I, to print.
        if (!GlobalData.DebugMode) return;

        if (nodeToCheck == null)
        {
            I(sender, "节点: " + "[null]");
            return;
        }

        I(sender, "节点: " + FormatNodeInfo(nodeToCheck));
    }
}
