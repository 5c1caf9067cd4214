// Stand-in for the Godot 3 engine's C# API: Timer, Tween, AnimationPlayer and the audio players.
// Tweens move values in a straight line whatever their transition; nothing is heard.
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public class Timer : Node
    {
        private bool stopped = true;

        public float WaitTime { get; set; } = 1;
        public bool OneShot { get; set; }
        public bool Paused { get; set; }
        public float TimeLeft { get; private set; }

        public void Start(float timeSec = -1)
        {
            if (timeSec > 0)
                WaitTime = timeSec;
            TimeLeft = WaitTime;
            stopped = false;
        }

        public void Stop()
        {
            stopped = true;
            TimeLeft = 0;
        }

        internal override void InternalProcess(float delta)
        {
            if (stopped || Paused)
                return;
            TimeLeft -= delta;
            if (TimeLeft > 0)
                return;
            if (OneShot)
                Stop();
            else
                TimeLeft += WaitTime;
            EmitSignal("timeout");
        }
    }

    public class Tween : Node
    {
        public enum TransitionType { Linear, Sine, Quint, Quart, Quad, Expo, Elastic, Cubic, Circ, Bounce, Back }
        public enum EaseType { In, Out, InOut, OutIn }

        private class Step
        {
            public Object Target;
            public string Property;
            public object From, To;
            public float Duration, Delay;
            public string Callback;
            public object[] Args;
            public bool Done;
        }

        private readonly List<Step> steps = new List<Step>();
        private float time;
        private bool active;

        public bool Repeat { get; set; }

        /// <summary>A null start value means the property's value now.</summary>
        public bool InterpolateProperty(Object @object, NodePath property, object initialVal, object finalVal, float duration,
            TransitionType transType = TransitionType.Linear, EaseType easeType = EaseType.InOut, float delay = 0)
        {
            // No ease or transition curve is applied in this stub. Godot applies them.
            object current = @object.Get(property);
            steps.Add(new Step
            {
                Target = @object,
                Property = property,
                From = Object.Convert(initialVal ?? current, current.GetType()),
                To = Object.Convert(finalVal, current.GetType()),
                Duration = duration,
                Delay = delay,
            });
            return true;
        }

        public bool InterpolateCallback(Object @object, float duration, string callback,
            object arg1 = null, object arg2 = null, object arg3 = null, object arg4 = null, object arg5 = null)
        {
            var args = new[] { arg1, arg2, arg3, arg4, arg5 }.TakeWhile(a => a != null).ToArray();
            steps.Add(new Step { Target = @object, Callback = callback, Args = args, Delay = duration });
            return true;
        }

        public bool Start()
        {
            active = true;
            return true;
        }

        public bool StopAll()
        {
            active = false;
            // The steps are dropped here, unlike Godot, where StopAll only halts the tweens and
            // keeps them for ResumeAll.
            steps.Clear();
            time = 0;
            return true;
        }

        public bool IsActive() => active && steps.Any(s => !s.Done);

        internal override void InternalProcess(float delta)
        {
            if (!active || steps.Count == 0)
                return;
            time += delta;
            foreach (var s in steps.ToList())
            {
                if (s.Done || time < s.Delay || !steps.Contains(s))
                    continue;
                if (!IsInstanceValid(s.Target))
                {
                    s.Done = true;
                    continue;
                }
                if (s.Callback != null)
                {
                    s.Done = true;
                    s.Target.Call(s.Callback, s.Args);
                    continue;
                }
                float t = s.Duration <= 0 ? 1 : Mathf.Min(1, (time - s.Delay) / s.Duration);
                s.Target.Set(s.Property, Lerp(s.From, s.To, t));
                s.Done = t >= 1;
            }
            if (!active || steps.Any(s => !s.Done))
                return;
            if (Repeat)
            {
                time = 0;
                steps.ForEach(s => s.Done = false);
            }
            else
            {
                active = false;
                steps.Clear();
                time = 0;
            }
            EmitSignal("tween_all_completed");
        }

        private static object Lerp(object from, object to, float t)
        {
            if (t >= 1)
                return to;
            switch (from)
            {
                case float f:
                    return f + ((float)to - f) * t;
                case double d:
                    return d + ((double)to - d) * t;
                case Vector2 v:
                    return v.LinearInterpolate((Vector2)to, t);
                case Color c:
                    return c.LinearInterpolate((Color)to, t);
                // Other types, such as int or Vector3, keep their start value until the step ends
                // in this stub, unlike Godot, which interpolates them.
                default:
                    return from;
            }
        }
    }

    public class AnimationPlayer : Node
    {
        public string CurrentAnimation { get; private set; } = "";

        public void Play(string name = "", float customBlend = -1, float customSpeed = 1, bool fromEnd = false)
        {
            // Only the name is recorded: no track runs and no animation_finished signal follows,
            // unlike Godot.
            CurrentAnimation = name;
        }

        public void Stop(bool reset = true)
        {
            CurrentAnimation = "";
        }
    }

    /// <summary>Music: it plays until stopped.</summary>
    public class AudioStreamPlayer : Node
    {
        public bool Playing { get; private set; }
        public bool StreamPaused { get; set; }
        public float VolumeDb { get; set; }

        public void Play(float fromPosition = 0) => Playing = true;
        public void Stop() => Playing = false;
    }

    /// <summary>A sound effect: with no sound to play, it is finished on the next frame.</summary>
    public class AudioStreamPlayer2D : Node2D
    {
        public bool Playing { get; private set; }

        public void Play(float fromPosition = 0) => Playing = true;

        internal override void InternalProcess(float delta)
        {
            if (!Playing)
                return;
            Playing = false;
            EmitSignal("finished");
        }
    }
}
