// Stand-in for the Godot 3 engine's C# API: Node, its tree callbacks, paths and groups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public class Node : Object
    {
        public enum PauseModeEnum
        {
            Inherit,
            Stop,
            Process,
        }

        public const int NotificationPredelete = 1;
        public const int NotificationWmQuitRequest = 1006;

        private readonly List<Node> children = new List<Node>();
        private readonly HashSet<string> groups = new HashSet<string>();
        private Node parent;
        private SceneTree tree;
        private bool isReady;
        /// <summary>
        /// Processing starts on for every node here; Godot turns it on by itself only for nodes
        /// whose script defines _Process.
        /// </summary>
        private bool processing = true;
        private string name = "";

        public string Name
        {
            get => name;
            set => name = value ?? "";
        }

        public string Filename { get; set; } = "";
        public PauseModeEnum PauseMode { get; set; } = PauseModeEnum.Inherit;

        public virtual void _EnterTree() { }
        public virtual void _ExitTree() { }
        public virtual void _Ready() { }
        public virtual void _Process(float delta) { }
        public virtual void _Input(InputEvent @event) { }
        public virtual void _UnhandledInput(InputEvent @event) { }

        /// <summary>The engine's own per-frame work for this node (timers, tweens, players).</summary>
        internal virtual void InternalProcess(float delta) { }

        /// <summary>The engine's own clean-up when this node leaves the tree.</summary>
        internal virtual void OnExitedTree() { }

        // ---- tree ----

        public SceneTree GetTree() => tree;
        public bool IsInsideTree() => tree != null;
        public Viewport GetViewport() => tree?.Root;
        public Node GetParent() => parent;
        public T GetParent<T>() where T : class => (T)(object)parent;
        public T GetParentOrNull<T>() where T : class => parent as T;
        public int GetChildCount() => children.Count;
        public Godot.Collections.Array GetChildren() => new Godot.Collections.Array(children.Cast<object>());
        internal IReadOnlyList<Node> Children => children;

        public void AddChild(Node node, bool legibleUniqueName = false)
        {
            if (node.parent != null)
            {
                GD.PrintErr($"AddChild: {node.Name} already has a parent.");
                return;
            }
            // legibleUniqueName is ignored: an empty or taken name always becomes the base name
            // plus the first free number from 2, so a second "Enemy" becomes "Enemy2", whereas
            // Godot without legible names makes an '@'-marked name.
            if (node.Name == "" || children.Any(c => c.Name == node.Name))
            {
                string baseName = node.Name == "" ? node.GetType().Name : node.Name;
                int i = 2;
                while (children.Any(c => c.Name == baseName + i))
                    i++;
                node.Name = baseName + i;
            }
            node.parent = this;
            children.Add(node);
            if (tree != null)
            {
                node.PropagateEnterTree(tree);
                node.PropagateReady();
            }
        }

        public void RemoveChild(Node node)
        {
            if (node.parent != this)
            {
                GD.PrintErr($"RemoveChild: {node.Name} is not a child of {Name}.");
                return;
            }
            if (node.tree != null)
                node.PropagateExitTree();
            children.Remove(node);
            node.parent = null;
        }

        internal void PropagateEnterTree(SceneTree t)
        {
            tree = t;
            Engine.Guard(_EnterTree);
            foreach (var c in children.ToArray())
            {
                if (c.parent == this && c.tree == null)
                    c.PropagateEnterTree(t);
            }
        }

        internal void PropagateReady()
        {
            foreach (var c in children.ToArray())
            {
                if (c.parent == this)
                    c.PropagateReady();
            }
            if (!isReady && tree != null)
            {
                isReady = true;
                Engine.Guard(_Ready);
            }
        }

        internal void PropagateExitTree()
        {
            for (int i = children.Count - 1; i >= 0; i--)
            {
                if (i < children.Count && children[i].tree != null)
                    children[i].PropagateExitTree();
            }
            Engine.Guard(_ExitTree);
            OnExitedTree();
            tree = null;
        }

        public void QueueFree()
        {
            SceneTree.QueueDelete(this);
        }

        public bool IsQueuedForDeletion() => SceneTree.IsQueuedForDeletion(this);

        public override void Free()
        {
            if (IsFreed)
                return;
            parent?.RemoveChild(this);
            FreeTree();
        }

        private void FreeTree()
        {
            foreach (var c in children.ToArray())
                c.FreeTree();
            Notification(NotificationPredelete);
            IsFreed = true;
            ClearConnections();
        }

        // ---- paths ----

        public NodePath GetPath()
        {
            // Outside the tree this still builds a path up to the topmost ancestor; Godot prints
            // an error and returns an empty path.
            var names = new List<string>();
            for (var n = this; n != null; n = n.parent)
                names.Add(n.Name);
            names.Reverse();
            return "/" + string.Join("/", names);
        }

        public Node GetNodeOrNull(NodePath path)
        {
            string p = path;
            if (string.IsNullOrEmpty(p))
                return null;
            Node n = this;
            if (p.StartsWith("/"))
            {
                n = tree?.Root;
                var parts = p.Substring(1).Split('/');
                if (n == null || parts[0] != n.Name)
                    return null;
                p = string.Join("/", parts.Skip(1));
            }
            foreach (var part in p.Split('/'))
            {
                if (n == null)
                    return null;
                if (part == "" || part == ".")
                    continue;
                n = part == ".." ? n.parent : n.children.FirstOrDefault(c => c.Name == part);
            }
            return n;
        }

        public Node GetNode(NodePath path)
        {
            var n = GetNodeOrNull(path);
            if (n == null)
                GD.PrintErr($"GetNode: node not found: '{path}' from {(IsInsideTree() ? GetPath() : Name)}.");
            return n;
        }

        public T GetNode<T>(NodePath path) where T : class => (T)(object)GetNode(path);
        public T GetNodeOrNull<T>(NodePath path) where T : class => GetNodeOrNull(path) as T;

        // ---- groups and processing ----

        public void AddToGroup(string group) => groups.Add(group);
        public bool IsInGroup(string group) => groups.Contains(group);

        public void SetProcess(bool enable) => processing = enable;
        public bool IsProcessing() => processing;

        /// <summary>Whether the node runs now: always, unless the tree is paused and its pause mode stops it.</summary>
        public bool CanProcess()
        {
            if (tree == null)
                return false;
            if (!tree.Paused)
                return true;
            for (var n = this; n != null; n = n.parent)
            {
                if (n.PauseMode != PauseModeEnum.Inherit)
                    return n.PauseMode == PauseModeEnum.Process;
            }
            return false;
        }

        /// <summary>This node and all under it, parents before children, in child order.</summary>
        internal IEnumerable<Node> SelfAndDescendants()
        {
            yield return this;
            foreach (var c in children.ToArray())
            {
                foreach (var d in c.SelfAndDescendants())
                    yield return d;
            }
        }
    }
}
