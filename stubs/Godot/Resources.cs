// Stand-in for the Godot 3 engine's C# API: resources, scenes and the loader, and input events.
// A scene is a builder that the host registers under its res:// path.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public class Reference : Object
    {
    }

    public class Resource : Reference
    {
        public string ResourcePath { get; set; } = "";
    }

    public class Texture : Resource
    {
    }

    public class ImageTexture : Texture
    {
    }

    /// <summary>No scene gives a curve its points, so it is the empty curve.</summary>
    public class Curve : Resource
    {
        public float Interpolate(float offset) => 0;
    }

    public class PackedScene : Resource
    {
        private readonly Func<Node> builder;

        public PackedScene(Func<Node> builder)
        {
            this.builder = builder;
        }

        /// <summary>Builds the scene's nodes, with their values and connections, and names its file.</summary>
        public Node Instance()
        {
            var root = builder();
            root.Filename = ResourcePath;
            return root;
        }

        public T Instance<T>() where T : class => (T)(object)Instance();
    }

    public static class ResourceLoader
    {
        private static readonly Dictionary<string, Resource> cache = new Dictionary<string, Resource>();

        /// <summary>Stand-in only: the host registers each scene's builder under its path.</summary>
        public static void RegisterScene(string path, Func<Node> builder)
        {
            cache[path] = new PackedScene(builder) { ResourcePath = path };
        }

        /// <summary>One object per path: a registered scene, or a texture for an image file.</summary>
        public static Resource Load(string path, string typeHint = "", bool noCache = false)
        {
            if (cache.TryGetValue(path, out var r))
                return r;
            if (path.EndsWith(".png") && System.IO.File.Exists(ProjectSettings.GlobalizePath(path)))
                return cache[path] = new ImageTexture { ResourcePath = path };
            GD.PrintErr($"ResourceLoader: cannot load '{path}'.");
            return null;
        }

        public static T Load<T>(string path, string typeHint = "", bool noCache = false) where T : class => Load(path) as T;
    }

    public class InputEvent : Resource
    {
    }

    public class InputEventScreenTouch : InputEvent
    {
        public int Index { get; set; }
        public Vector2 Position { get; set; }
        public bool Pressed { get; set; }
    }

    public class InputEventScreenDrag : InputEvent
    {
        public int Index { get; set; }
        public Vector2 Position { get; set; }
        public Vector2 Relative { get; set; }
    }
}
