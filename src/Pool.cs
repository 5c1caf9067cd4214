using System.Collections.Generic;
using Godot;

/// <summary>
/// Keeps released instances by the scene they came from and hands them out again before instancing
/// new ones.
/// </summary>
public static class Pool
{
    private static Dictionary<PackedScene, Queue<Node>> pools = new Dictionary<PackedScene, Queue<Node>>();

    /// <summary>
    /// Returns an instance without a parent, after its PoolInit.
    /// </summary>
    public static T Get<T>(PackedScene scene) where T : class
    {
        Node node = null;
        if (pools.TryGetValue(scene, out var queue))
        {
            while (node == null && queue.Count > 0)
            {
                node = queue.Dequeue();
                if (!Godot.Object.IsInstanceValid(node))
                {
                    node = null;
                }
            }
        }
        if (node == null)
        {
            node = scene.Instance();
        }
        (node as IPoolable).PoolInit();
        return node as T;
    }

    public static void Release<T>(T item) where T : IPoolable
    {
        item.PoolRelease();
        var node = item as Node;
        node.GetParent()?.RemoveChild(node);

        var scene = item.GetPoolScene();
        if (scene == null)
        {
            node.QueueFree();
            return;
        }
        if (!pools.ContainsKey(scene))
        {
            pools.Add(scene, new Queue<Node>());
        }
        pools[scene].Enqueue(node);
    }
}
