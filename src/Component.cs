/*
 * Finds the nearest ancestor of type T when entering the tree and exposes it as Host.
 */
using Godot;
using System.Runtime.CompilerServices;

public class Component<T> : Node where T : Node
{
    public const int SEARCH_DEPTH = 5; // 向上查找的层数
    public T Host { get; private set; } // 公开的T类型父节点引用

    // try to find T in the parents
    public override void _EnterTree()
    {
        var parentPath = "..";

        // Tries "..", then "../..", and so on up to SEARCH_DEPTH levels. Host stays null if
        // nothing matches.
        for (var i = 0; i < SEARCH_DEPTH; i++)
        {
            Host = GetNodeOrNull<T>(parentPath);
            if (Host != null) break;

            parentPath += "/..";
        }
    }
}
