// Stand-in for the Godot 3 engine's C# API: canvas items, 2D nodes, areas with circle shapes and
// their overlaps, point queries, cameras and tile maps. Nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    /// <summary>
    /// Imitates Godot 3 canvas items, 2D nodes, circle-shaped areas, point queries, cameras and
    /// tile maps without rendering anything. A node's world transform comes from folding its parent
    /// Node2D chain. Area overlaps are recomputed only by the scene tree's frame step. Only
    /// CircleShape2D children count as collision shapes here.
    /// </summary>
    public class CanvasItem : Node
    {
        public bool Visible { get; set; } = true;
        public Color Modulate { get; set; } = Colors.White;
        public Color SelfModulate { get; set; } = Colors.White;

        public bool IsVisibleInTree()
        {
            for (Node n = this; n is CanvasItem c; n = n.GetParent())
            {
                if (!c.Visible)
                    return false;
            }
            return true;
        }

        public Rect2 GetViewportRect() => new Rect2(Vector2.Zero, GetViewport()?.Size ?? new Vector2(1280, 720));
        public Vector2 GetGlobalMousePosition() => Viewport.LastPointer;
        public World2D GetWorld2d() => new World2D(GetTree());

        public virtual void _Draw() { }
        /// <summary>
        /// The body is empty, so nothing is queued for drawing, unlike Godot, where a call inside
        /// _Draw draws a filled circle.
        /// </summary>
        public void DrawCircle(Vector2 position, float radius, Color color) { }
    }

    public class Node2D : CanvasItem
    {
        public Vector2 Position { get; set; }
        public float Rotation { get; set; }
        public Vector2 Scale { get; set; } = Vector2.One;
        public int ZIndex { get; set; }

        /// <summary>Origin, rotation and scale in the world; a parent that is not a Node2D starts a new frame.</summary>
        private (Vector2 origin, float rotation, Vector2 scale) Global()
        {
            if (!(GetParent() is Node2D p))
                return (Position, Rotation, Scale);
            var (o, r, s) = p.Global();
            return (o + (Position * s).Rotated(r), r + Rotation, s * Scale);
        }

        public Vector2 GlobalPosition
        {
            get => Global().origin;
            set => Position = GetParent() is Node2D p ? p.ToLocal(value) : value;
        }

        public float GlobalRotation
        {
            get => Global().rotation;
            set => Rotation = value - (GetParent() is Node2D p ? p.GlobalRotation : 0);
        }

        public Vector2 GlobalScale => Global().scale;

        public Vector2 ToGlobal(Vector2 local)
        {
            var (o, r, s) = Global();
            return o + (local * s).Rotated(r);
        }

        public Vector2 ToLocal(Vector2 global)
        {
            var (o, r, s) = Global();
            return (global - o).Rotated(-r) / s;
        }

        public void Rotate(float radians) => Rotation += radians;
        public void Translate(Vector2 offset) => Position += offset;
    }

    public class Sprite : Node2D
    {
        public Texture Texture { get; set; }
    }

    public class Particles2D : Node2D
    {
        public bool Emitting { get; set; } = true;
        public float Lifetime { get; set; } = 1;

        /// <summary>
        /// This only sets Emitting, unlike Godot, where Restart also clears live particles and
        /// starts the emission cycle again.
        /// </summary>
        public void Restart() => Emitting = true;
    }

    public class Line2D : Node2D
    {
        public Vector2[] Points { get; set; } = new Vector2[0];

        public void SetPointPosition(int i, Vector2 position)
        {
            var copy = (Vector2[])Points.Clone();
            copy[i] = position;
            Points = copy;
        }
    }

    public class Camera2D : Node2D
    {
        public Vector2 Zoom { get; set; } = Vector2.One;
        public bool Current { get; set; }
        public int LimitLeft { get; set; } = -10000000;
        public int LimitTop { get; set; } = -10000000;
        public int LimitRight { get; set; } = 10000000;
        public int LimitBottom { get; set; } = 10000000;
    }

    public class CanvasLayer : Node
    {
        public int Layer { get; set; } = 1;
    }

    public class ParallaxBackground : CanvasLayer
    {
    }

    public class ParallaxLayer : Node2D
    {
    }

    public class Shape2D : Resource
    {
    }

    public class CircleShape2D : Shape2D
    {
        public float Radius { get; set; } = 10;
    }

    public class CollisionShape2D : Node2D
    {
        public Shape2D Shape { get; set; }
        public bool Disabled { get; set; }
    }

    public class CollisionObject2D : Node2D
    {
        public uint CollisionLayer { get; set; } = 1;
        public uint CollisionMask { get; set; } = 1;
        public bool InputPickable { get; set; } = true;
    }

    public class Area2D : CollisionObject2D
    {
        private List<Area2D> overlaps = new List<Area2D>();

        public bool Monitoring { get; set; } = true;
        public bool Monitorable { get; set; } = true;

        public virtual void _InputEvent(Object viewport, InputEvent @event, int shapeIdx) { }

        public Godot.Collections.Array GetOverlappingAreas() =>
            new Godot.Collections.Array(overlaps.Where(a => IsInstanceValid(a)).Cast<object>());

        /// <summary>The enabled circles under this area, in the world.</summary>
        private List<(Vector2 center, float radius, int index)> Circles()
        {
            var list = new List<(Vector2, float, int)>();
            int i = 0;
            foreach (var s in Children.OfType<CollisionShape2D>())
            {
                if (!s.Disabled && s.Shape is CircleShape2D c)
                    list.Add((s.GlobalPosition, c.Radius * Mathf.Abs(s.GlobalScale.x), i));
                i++;
            }
            return list;
        }

        internal int ShapeIndexAt(Vector2 point)
        {
            foreach (var (center, radius, index) in Circles())
            {
                if ((point - center).LengthSquared() <= radius * radius)
                    return index;
            }
            return -1;
        }

        internal override void OnExitedTree() => overlaps.Clear();

        /// <summary>One physics step: every monitoring area learns which monitorable areas its circles
        /// now touch, and gets area_entered and area_exited for the changes.</summary>
        internal static void StepOverlaps(SceneTree tree)
        {
            var areas = tree.Root.SelfAndDescendants().OfType<Area2D>().Where(a => !a.IsFreed).ToList();
            var circles = areas.ToDictionary(a => a, a => a.Circles());
            foreach (var a in areas)
            {
                if (a.IsFreed || !a.IsInsideTree())
                    continue;
                if (!a.Monitoring)
                {
                    a.overlaps.Clear();
                    continue;
                }
                var now = areas.Where(b => b != a && !b.IsFreed && b.IsInsideTree() && b.Monitorable
                    && (b.CollisionLayer & a.CollisionMask) != 0
                    && circles[a].Any(x => circles[b].Any(y => (x.center - y.center).Length() < x.radius + y.radius))).ToList();
                var before = a.overlaps;
                a.overlaps = now;
                foreach (var b in before.Where(b => !now.Contains(b)).ToList())
                    a.EmitSignal("area_exited", b);
                foreach (var b in now.Where(b => !before.Contains(b)).ToList())
                {
                    if (a.overlaps.Contains(b))
                        a.EmitSignal("area_entered", b);
                }
            }
        }
    }

    public class World2D : Object
    {
        public World2D(SceneTree tree)
        {
            DirectSpaceState = new Physics2DDirectSpaceState(tree);
        }

        public Physics2DDirectSpaceState DirectSpaceState { get; }
    }

    public class Physics2DDirectSpaceState : Object
    {
        private readonly SceneTree tree;

        public Physics2DDirectSpaceState(SceneTree tree)
        {
            this.tree = tree;
        }

        /// <summary>The areas whose shape holds the point and whose layer meets the mask, each as a
        /// dictionary with "collider" and "shape".</summary>
        public Godot.Collections.Array IntersectPoint(Vector2 point, int maxResults = 32, Godot.Collections.Array exclude = null,
            uint collisionLayer = 2147483647, bool collideWithBodies = true, bool collideWithAreas = false)
        {
            var result = new Godot.Collections.Array();
            foreach (var a in tree.Root.SelfAndDescendants().OfType<Area2D>())
            {
                if (result.Count >= maxResults)
                    break;
                if (a.IsFreed || (a.CollisionLayer & collisionLayer) == 0 || (exclude != null && exclude.Contains(a)))
                    continue;
                int idx = a.ShapeIndexAt(point);
                if (idx >= 0)
                    result.Add(new Godot.Collections.Dictionary { { "collider", a }, { "shape", idx } });
            }
            return result;
        }
    }

    public class TileMap : Node2D
    {
        private readonly SortedDictionary<(int, int), int> cells = new SortedDictionary<(int, int), int>();

        public void SetCell(int x, int y, int tile)
        {
            if (tile < 0)
                cells.Remove((x, y));
            else
                cells[(x, y)] = tile;
        }

        public Godot.Collections.Array GetUsedCellsById(int id) =>
            new Godot.Collections.Array(cells.Where(c => c.Value == id).Select(c => (object)new Vector2(c.Key.Item1, c.Key.Item2)));

        /// <summary>
        /// The body is empty, so no autotile bitmask is recomputed, unlike Godot.
        /// </summary>
        public void UpdateBitmaskArea(Vector2 position) { }
    }
}
