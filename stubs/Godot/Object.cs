// Stand-in for the Godot 3 engine's C# API: Object with signals, calls and properties by name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Godot
{
    /// <summary>
    /// Imitates Godot's Object: signals, connections and calls or properties reached by name
    /// through reflection, with values converted on the way in. ToSignal awaiters hang on one-shot
    /// callback connections that the next emission removes.
    /// </summary>
    public enum Error
    {
        Ok = 0,
        Failed = 1,
        FileNotFound = 7,
        InvalidParameter = 31,
    }

    public enum PropertyHint
    {
        None,
        Range,
        Enum,
        File,
        Dir,
        MultilineText,
        ResourceType,
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "")
        {
        }
    }

    [AttributeUsage(AttributeTargets.Delegate)]
    public class SignalAttribute : Attribute
    {
    }

    public class NodePath
    {
        private readonly string path;

        public NodePath(string path)
        {
            this.path = path ?? "";
        }

        public bool IsEmpty() => path == "";
        public static implicit operator NodePath(string s) => new NodePath(s);
        public static implicit operator string(NodePath p) => p?.path;
        public override string ToString() => path;
    }

    public class Object
    {
        private class Connection
        {
            public Object Target;
            public string Method;
            public object[] Binds;
            public Action<object[]> Callback;
        }

        private readonly Dictionary<string, List<Connection>> connections = new Dictionary<string, List<Connection>>();

        /// <summary>Signals every Godot class emits by itself, by the class that declares them.</summary>
        private static readonly Dictionary<Type, string[]> engineSignals = new Dictionary<Type, string[]>
        {
            { typeof(Timer), new[] { "timeout" } },
            { typeof(SceneTreeTimer), new[] { "timeout" } },
            { typeof(BaseButton), new[] { "pressed", "toggled" } },
            { typeof(Area2D), new[] { "area_entered", "area_exited", "input_event" } },
            { typeof(Tween), new[] { "tween_all_completed" } },
            { typeof(AudioStreamPlayer), new[] { "finished" } },
            { typeof(AudioStreamPlayer2D), new[] { "finished" } },
            { typeof(Slider), new[] { "drag_started", "drag_ended" } },
            { typeof(Control), new[] { "gui_input" } },
        };

        internal bool IsFreed { get; set; }

        public static bool IsInstanceValid(Object obj) => obj != null && !obj.IsFreed;

        public virtual void Free()
        {
            // This only marks the object as freed. Unlike Godot, no memory is released, and the
            // object stays usable through ordinary references.
            IsFreed = true;
        }

        public virtual void _Notification(int what)
        {
        }

        public void Notification(int what)
        {
            Engine.Guard(() => _Notification(what));
        }

        // ---- signals ----

        public bool HasSignal(string signal)
        {
            for (var t = GetType(); t != null; t = t.BaseType)
            {
                if (engineSignals.TryGetValue(t, out var names) && names.Contains(signal))
                    return true;
                if (t.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic)
                    .Any(n => n.Name == signal && n.GetCustomAttribute<SignalAttribute>() != null))
                    return true;
            }
            return false;
        }

        public Error Connect(string signal, Object target, string method, Godot.Collections.Array binds = null, uint flags = 0)
        {
            if (!HasSignal(signal))
            {
                GD.PrintErr($"Connect: {GetType().Name} has no signal '{signal}'.");
                return Error.InvalidParameter;
            }
            if (IsConnected(signal, target, method))
            {
                GD.PrintErr($"Connect: '{signal}' of {GetType().Name} is already connected to '{method}'.");
                return Error.InvalidParameter;
            }
            // The flags are ignored, so deferred or one-shot connections behave like plain ones
            // here. In Godot, those flags defer the call or drop the connection after its first
            // emission.
            List(signal).Add(new Connection { Target = target, Method = method, Binds = binds?.ToArray() ?? new object[0] });
            return Error.Ok;
        }

        public void Disconnect(string signal, Object target, string method)
        {
            if (!IsConnected(signal, target, method))
            {
                GD.PrintErr($"Disconnect: '{signal}' of {GetType().Name} is not connected to '{method}'.");
                return;
            }
            List(signal).RemoveAll(c => c.Target == target && c.Method == method);
        }

        public bool IsConnected(string signal, Object target, string method) =>
            connections.TryGetValue(signal, out var list) && list.Any(c => c.Target == target && c.Method == method);

        /// <summary>Calls back once on the next emission; ToSignal rests on it.</summary>
        internal void ConnectOnce(string signal, Action<object[]> callback)
        {
            List(signal).Add(new Connection { Callback = callback });
        }

        public void EmitSignal(string signal, params object[] args)
        {
            if (!connections.TryGetValue(signal, out var list))
                return;
            foreach (var c in list.ToArray())
            {
                if (c.Callback != null)
                {
                    list.Remove(c);
                    c.Callback(args);
                    continue;
                }
                if (!IsInstanceValid(c.Target))
                {
                    list.Remove(c);
                    continue;
                }
                c.Target.Call(c.Method, args.Concat(c.Binds).ToArray());
            }
        }

        public SignalAwaiter ToSignal(Object source, string signal) => new SignalAwaiter(source, signal);

        private List<Connection> List(string signal)
        {
            if (!connections.TryGetValue(signal, out var list))
                connections[signal] = list = new List<Connection>();
            return list;
        }

        internal void ClearConnections() => connections.Clear();

        // ---- calls and properties by name ----

        /// <summary>Calls the method named in C# or in Godot's snake_case; an exception is printed, as Godot does.</summary>
        public object Call(string method, params object[] args)
        {
            var m = FindMethod(GetType(), method, args.Length);
            if (m == null)
            {
                GD.PrintErr($"Call: {GetType().Name} has no method '{method}' taking {args.Length} argument(s).");
                return null;
            }
            var ps = m.GetParameters();
            var values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                values[i] = i < args.Length ? Convert(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
            object result = null;
            Engine.Guard(() => result = m.Invoke(this, values));
            return result;
        }

        public void CallDeferred(string method, params object[] args)
        {
            SceneTree.Deferred(() => { if (IsInstanceValid(this)) Call(method, args); });
        }

        public void SetDeferred(string property, object value)
        {
            SceneTree.Deferred(() => { if (IsInstanceValid(this)) Set(property, value); });
        }

        /// <summary>Sets a field or property by its C# or snake_case name; "prop:x" sets one component.</summary>
        public void Set(string property, object value)
        {
            int colon = property.IndexOf(':');
            if (colon >= 0)
            {
                object whole = Get(property.Substring(0, colon));
                SetMember(whole, property.Substring(colon + 1), value);
                Set(property.Substring(0, colon), whole);
                return;
            }
            SetMember(this, property, value);
        }

        public object Get(string property)
        {
            int colon = property.IndexOf(':');
            if (colon >= 0)
            {
                object whole = Get(property.Substring(0, colon));
                return GetMember(whole, property.Substring(colon + 1));
            }
            return GetMember(this, property);
        }

        private static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();

        private static MethodInfo FindMethod(Type type, string name, int argc)
        {
            if (methodCache.TryGetValue((type, name, argc), out var cached))
                return cached;
            MethodInfo best = null;
            foreach (var n in new[] { name, ToPascal(name) })
            {
                for (var t = type; t != null && best == null; t = t.BaseType)
                {
                    var candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == n && !m.IsGenericMethodDefinition)
                        .ToList();
                    best = candidates.FirstOrDefault(m => m.GetParameters().Length == argc)
                        ?? candidates.FirstOrDefault(m => m.GetParameters().Count(p => !p.IsOptional) <= argc && m.GetParameters().Length >= argc);
                }
                if (best != null)
                    break;
            }
            return methodCache[(type, name, argc)] = best;
        }

        internal static string ToPascal(string snake) =>
            string.Concat(snake.Split('_').Where(s => s != "").Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1)));

        private static readonly Dictionary<(Type, string), MemberInfo> memberCache = new Dictionary<(Type, string), MemberInfo>();

        private static MemberInfo FindMember(Type type, string name)
        {
            if (!memberCache.TryGetValue((type, name), out var found))
                memberCache[(type, name)] = found = LookUpMember(type, name);
            return found;
        }

        private static MemberInfo LookUpMember(Type type, string name)
        {
            foreach (var n in new[] { name, ToPascal(name) })
            {
                for (var t = type; t != null; t = t.BaseType)
                {
                    const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    MemberInfo m = (MemberInfo)t.GetProperty(n, flags) ?? t.GetField(n, flags);
                    if (m != null)
                        return m;
                }
            }
            return null;
        }

        private static void SetMember(object target, string name, object value)
        {
            switch (FindMember(target.GetType(), name))
            {
                case PropertyInfo p:
                    p.SetValue(target, Convert(value, p.PropertyType));
                    break;
                case FieldInfo f:
                    f.SetValue(target, Convert(value, f.FieldType));
                    break;
                default:
                    GD.PrintErr($"Set: {target.GetType().Name} has no property '{name}'.");
                    break;
            }
        }

        private static object GetMember(object target, string name)
        {
            switch (FindMember(target.GetType(), name))
            {
                case PropertyInfo p:
                    return p.GetValue(target);
                case FieldInfo f:
                    return f.GetValue(target);
                default:
                    GD.PrintErr($"Get: {target.GetType().Name} has no property '{name}'.");
                    return null;
            }
        }

        /// <summary>Converts a value the way the engine's Variant does when it reaches a C# member.</summary>
        internal static object Convert(object value, Type type)
        {
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (type == typeof(NodePath) && value is string path)
                return new NodePath(path);
            if (type.IsEnum)
                return Enum.ToObject(type, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            return value;
        }
    }

    /// <summary>What ToSignal returns: awaiting it resumes when the signal is next emitted.</summary>
    public class SignalAwaiter : INotifyCompletion
    {
        private bool completed;
        private object[] result;
        private Action continuation;

        public SignalAwaiter(Object source, string signal)
        {
            source.ConnectOnce(signal, args =>
            {
                result = args;
                completed = true;
                continuation?.Invoke();
            });
        }

        public SignalAwaiter GetAwaiter() => this;
        public bool IsCompleted => completed;
        public void OnCompleted(Action c) => continuation = c;
        public object[] GetResult() => result;
    }
}
