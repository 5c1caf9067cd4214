// Stand-in for the Godot 3 engine's C# API: the SceneTree main loop, its root Viewport, timers and
// the synchronization context on which awaited continuations resume.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Godot
{
    /// <summary>
    /// Imitates Godot 3's SceneTree main loop and root Viewport. Each Idle call runs one frame:
    /// area overlaps, timers, processing, resumed awaits, then deferred calls and queued frees.
    /// Awaited continuations are posted to a loop-owned synchronization context and run between
    /// frames.
    /// </summary>
    public class Viewport : Node
    {
        public Vector2 Size { get; set; } = new Vector2(1280, 720);
        internal static Vector2 LastPointer;

        /// <summary>The current Camera2D, or null: the screen is then the world.</summary>
        public Camera2D GetCamera() =>
            SelfAndDescendants().OfType<Camera2D>().LastOrDefault(c => c.Current && IsInstanceValid(c));

        internal Vector2 ScreenToWorld(Vector2 screen)
        {
            var cam = GetCamera();
            // Only position and zoom are used. Camera offset, rotation, limits and smoothing are
            // ignored, unlike the canvas transform Godot applies.
            return cam == null ? screen : cam.GlobalPosition + (screen - Size / 2) * cam.Zoom;
        }
    }

    public class SceneTreeTimer : Object
    {
        public float TimeLeft { get; set; }
        internal bool ProcessWhilePaused;
    }

    public class SceneTree : Object
    {
        private static readonly Queue<Action> deferred = new Queue<Action>();
        private static readonly List<Node> deleteQueue = new List<Node>();
        private readonly List<SceneTreeTimer> timers = new List<SceneTreeTimer>();
        private readonly LoopContext context = new LoopContext();

        public Viewport Root { get; } = new Viewport { Name = "root" };
        public Node CurrentScene { get; set; }
        public bool Paused { get; set; }

        /// <summary>Makes the tree and installs its synchronization context on the calling thread.</summary>
        public SceneTree()
        {
            lock (deferred)
                deferred.Clear();
            deleteQueue.Clear();
            SynchronizationContext.SetSynchronizationContext(context);
            Root.PropagateEnterTree(this);
            Root.PropagateReady();
        }

        internal static void Deferred(Action a)
        {
            lock (deferred)
                deferred.Enqueue(a);
        }

        internal static bool IsQueuedForDeletion(Node n) => deleteQueue.Contains(n);

        internal static void QueueDelete(Node n)
        {
            if (!deleteQueue.Contains(n))
                deleteQueue.Add(n);
        }

        public Error ChangeScene(string path)
        {
            var scene = ResourceLoader.Load<PackedScene>(path);
            if (scene == null)
                return Error.FileNotFound;
            Deferred(() =>
            {
                if (IsInstanceValid(CurrentScene))
                    CurrentScene.Free();
                CurrentScene = scene.Instance();
                Root.AddChild(CurrentScene);
            });
            return Error.Ok;
        }

        public Error ReloadCurrentScene() => ChangeScene(CurrentScene.Filename);

        public SceneTreeTimer CreateTimer(float timeSec, bool pauseModeProcess = true)
        {
            var t = new SceneTreeTimer { TimeLeft = timeSec, ProcessWhilePaused = pauseModeProcess };
            timers.Add(t);
            return t;
        }

        public Godot.Collections.Array GetNodesInGroup(string group) =>
            new Godot.Collections.Array(Root.SelfAndDescendants().Where(n => n.IsInGroup(group)).Cast<object>());

        /// <summary>
        /// Unlike Godot, this does not end the main loop. It only sends the window-manager
        /// quit-request notification to every node, which Godot sends when closing the window is
        /// requested.
        /// </summary>
        public void Quit()
        {
            foreach (var n in Root.SelfAndDescendants().ToList())
                n.Notification(Node.NotificationWmQuitRequest);
        }

        // ---- one frame ----

        /// <summary>Runs one frame: area overlaps, timers, node processing, resumed awaits, deferred calls, frees.</summary>
        public void Idle(float delta)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            if (!Paused)
                Area2D.StepOverlaps(this);

            foreach (var t in timers.ToList())
            {
                if (Paused && !t.ProcessWhilePaused)
                    continue;
                t.TimeLeft -= delta;
                if (t.TimeLeft <= 0)
                {
                    timers.Remove(t);
                    t.EmitSignal("timeout");
                }
            }

            foreach (var n in Root.SelfAndDescendants().ToList())
            {
                if (n.IsFreed || !n.CanProcess())
                    continue;
                n.InternalProcess(delta);
                if (n.IsProcessing() && !n.IsFreed)
                    Engine.Guard(() => n._Process(delta));
            }

            context.RunPending();
            Flush();
        }

        /// <summary>Runs the deferred calls, then frees the nodes queued for deletion, until neither is left.</summary>
        public void Flush()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                Action next = null;
                lock (deferred)
                {
                    if (deferred.Count > 0)
                        next = deferred.Dequeue();
                }
                if (next != null)
                {
                    Engine.Guard(next);
                    guard = 0;
                    continue;
                }
                if (deleteQueue.Count == 0)
                    return;
                var n = deleteQueue[0];
                deleteQueue.RemoveAt(0);
                n.Free();
                guard = 0;
            }
        }

        // ---- input ----

        /// <summary>Delivers an event as Godot does: _Input on every node, then _UnhandledInput, then the
        /// areas under the point get _InputEvent.</summary>
        public void Input(InputEvent e)
        {
            Viewport.LastPointer = (e as InputEventScreenTouch)?.Position ?? (e as InputEventScreenDrag)?.Position ?? Viewport.LastPointer;
            CallInput(e);
            foreach (var n in Root.SelfAndDescendants().ToList())
            {
                if (!n.IsFreed && n.CanProcess())
                    Engine.Guard(() => n._UnhandledInput(e));
            }
            Vector2? screen = (e as InputEventScreenTouch)?.Position ?? (e as InputEventScreenDrag)?.Position;
            if (screen == null)
                return;
            var world = Root.ScreenToWorld(screen.Value);
            foreach (var a in Root.SelfAndDescendants().OfType<Area2D>().ToList())
            {
                if (a.IsFreed || !a.InputPickable || !a.CanProcess() || !a.IsVisibleInTree())
                    continue;
                int idx = a.ShapeIndexAt(world);
                if (idx < 0)
                    continue;
                Engine.Guard(() => a._InputEvent(Root, e, idx));
                a.EmitSignal("input_event", Root, e, idx);
            }
        }

        /// <summary>A tap on a control: _Input on every node, then the control's own GUI input.</summary>
        public void GuiInput(Control c, InputEvent e)
        {
            CallInput(e);
            if (c.IsFreed || !c.CanProcess() || !c.IsVisibleInTree() || c.MouseFilter == Control.MouseFilterEnum.Ignore)
                return;
            Engine.Guard(() => c._GuiInput(e));
            c.EmitSignal("gui_input", e);
            c.InternalGuiInput(e);
        }

        private void CallInput(InputEvent e)
        {
            foreach (var n in Root.SelfAndDescendants().ToList())
            {
                if (!n.IsFreed && n.CanProcess())
                    Engine.Guard(() => n._Input(e));
            }
        }

        /// <summary>Resumes awaited code on the loop's thread, between frames, as Godot does.</summary>
        private class LoopContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> pending = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => pending.Enqueue((d, state));

            public void RunPending()
            {
                int count = pending.Count;
                for (int i = 0; i < count && pending.TryDequeue(out var item); i++)
                    Engine.Guard(() => item.Item1(item.Item2));
            }
        }
    }
}
