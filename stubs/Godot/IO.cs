// Stand-in for the Godot 3 engine's C# API: user:// and res:// files, ConfigFile, JSON, and the
// engine-wide singletons (Engine, OS, GD, AudioServer) and OpenSimplexNoise.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Godot
{
    public static class ProjectSettings
    {
        /// <summary>Stand-in only: the folders that user:// and res:// stand for, set by the host.</summary>
        public static string UserDir { get; set; } = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TowerDefense");
        public static string ResDir { get; set; } = AppContext.BaseDirectory;

        public static string GlobalizePath(string path)
        {
            if (path.StartsWith("user://"))
                return System.IO.Path.Combine(UserDir, path.Substring(7));
            if (path.StartsWith("res://"))
                return System.IO.Path.Combine(ResDir, path.Substring(6));
            return path;
        }
    }

    public class File : Reference
    {
        public enum ModeFlags
        {
            Read = 1,
            Write = 2,
            ReadWrite = 3,
            WriteRead = 7,
        }

        private string path;
        private string content = "";
        private StringBuilder written;

        public bool FileExists(string p) => System.IO.File.Exists(ProjectSettings.GlobalizePath(p));

        public Error Open(string p, ModeFlags flags)
        {
            Close();
            path = ProjectSettings.GlobalizePath(p);
            if (flags == ModeFlags.Read || flags == ModeFlags.ReadWrite)
            {
                if (!System.IO.File.Exists(path))
                    return Error.FileNotFound;
                content = System.IO.File.ReadAllText(path);
                if (flags == ModeFlags.Read)
                    return Error.Ok;
            }
            written = new StringBuilder(flags == ModeFlags.ReadWrite ? content : "");
            return Error.Ok;
        }

        public void Close()
        {
            // Stored lines reach the disk only here, all at once, so a File left without Close or
            // another Open saves nothing; Godot's File also closes and saves when it is freed.
            if (written != null)
                System.IO.File.WriteAllText(path, written.ToString());
            written = null;
        }

        public string GetAsText(bool skipCr = false) => skipCr ? content.Replace("\r", "") : content;
        /// <summary>
        /// In Read mode written is null and the line is dropped silently, where Godot reports an
        /// error for writing to a file opened only for reading.
        /// </summary>
        public void StoreLine(string s) => written?.Append(s).Append('\n');
    }

    public class Directory : Reference
    {
        public bool DirExists(string p) => System.IO.Directory.Exists(ProjectSettings.GlobalizePath(p));

        public Error MakeDir(string p)
        {
            // CreateDirectory also makes missing parent folders and succeeds on an existing one,
            // and Ok is always returned; Godot's MakeDir needs the parent to exist and returns
            // Error.AlreadyExists for an existing folder.
            System.IO.Directory.CreateDirectory(ProjectSettings.GlobalizePath(p));
            return Error.Ok;
        }
    }

    /// <summary>An INI-like file of sections; int, float, bool and string values come back as the same C# types.</summary>
    public class ConfigFile : Reference
    {
        private readonly List<(string section, string key, object value)> values = new List<(string, string, object)>();

        public object GetValue(string section, string key, object @default = null)
        {
            var i = values.FindIndex(v => v.section == section && v.key == key);
            return i < 0 ? @default : values[i].value;
        }

        public void SetValue(string section, string key, object value)
        {
            var i = values.FindIndex(v => v.section == section && v.key == key);
            if (i < 0)
                values.Add((section, key, value));
            else
                values[i] = (section, key, value);
        }

        public Error Save(string p)
        {
            var sb = new StringBuilder();
            foreach (var group in values.GroupBy(v => v.section))
            {
                sb.Append('[').Append(group.Key).Append("]\n\n");
                foreach (var v in group)
                    sb.Append(v.key).Append('=').Append(Format(v.value)).Append('\n');
                sb.Append('\n');
            }
            System.IO.File.WriteAllText(ProjectSettings.GlobalizePath(p), sb.ToString());
            return Error.Ok;
        }

        public Error Load(string p)
        {
            string file = ProjectSettings.GlobalizePath(p);
            if (!System.IO.File.Exists(file))
                return Error.FileNotFound;
            values.Clear();
            string section = "";
            foreach (var raw in System.IO.File.ReadAllLines(file))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (line.Contains('='))
                {
                    int eq = line.IndexOf('=');
                    values.Add((section, line.Substring(0, eq), Parse(line.Substring(eq + 1))));
                }
            }
            return Error.Ok;
        }

        private static string Format(object v)
        {
            switch (v)
            {
                case bool b:
                    return b ? "true" : "false";
                case float f:
                    return FloatText(f);
                case double d:
                    return FloatText((float)d);
                case string s:
                    return JsonSerializer.Serialize(s);
                default:
                    // Any other type, such as Vector2 or Color, is written as its ToString text,
                    // which Parse then fails on during Load; Godot writes these in its own
                    // constructor syntax and reads them back.
                    return System.Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        private static string FloatText(float f)
        {
            var s = f.ToString("R", CultureInfo.InvariantCulture);
            return s.Contains('.') || s.Contains('E') ? s : s + ".0";
        }

        private static object Parse(string s)
        {
            if (s == "true" || s == "false")
                return s == "true";
            if (s.StartsWith("\""))
                return JsonSerializer.Deserialize<string>(s);
            if (s.Contains('.') || s.Contains('E') || s.Contains('e'))
                return float.Parse(s, CultureInfo.InvariantCulture);
            return int.Parse(s, CultureInfo.InvariantCulture);
        }
    }

    public class JSONParseResult : Reference
    {
        public object Result { get; set; }
        public Error Error { get; set; }
        public string ErrorString { get; set; } = "";
    }

    /// <summary>JSON text of dictionaries, arrays and values; numbers are parsed as float, as in Godot.</summary>
    public static class JSON
    {
        public static string Print(object value)
        {
            var sb = new StringBuilder();
            Write(sb, value);
            return sb.ToString();
        }

        private static void Write(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null:
                    sb.Append("null");
                    break;
                case bool b:
                    sb.Append(b ? "true" : "false");
                    break;
                case string s:
                    sb.Append(JsonSerializer.Serialize(s));
                    break;
                case Enum e:
                    sb.Append(System.Convert.ToInt64(e));
                    break;
                case float f:
                    sb.Append(f.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case double d:
                    sb.Append(d.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case IConvertible c when !(c is char):
                    sb.Append(c.ToString(CultureInfo.InvariantCulture));
                    break;
                case Godot.Collections.IPairs d:
                    sb.Append('{');
                    sb.Append(string.Join(",", d.Pairs().Select(kv => Print(kv.Key.ToString()) + ":" + Print(kv.Value))));
                    sb.Append('}');
                    break;
                case System.Collections.IEnumerable list:
                    sb.Append('[');
                    sb.Append(string.Join(",", list.Cast<object>().Select(Print)));
                    sb.Append(']');
                    break;
                default:
                    sb.Append(JsonSerializer.Serialize(v.ToString()));
                    break;
            }
        }

        public static JSONParseResult Parse(string json)
        {
            try
            {
                using var doc = JsonDocument.Parse(json);
                return new JSONParseResult { Result = From(doc.RootElement), Error = Error.Ok };
            }
            catch (JsonException e)
            {
                // A syntax error gives Error.Failed here, where Godot reports Error.ParseError.
                return new JSONParseResult { Error = Error.Failed, ErrorString = e.Message };
            }
        }

        private static object From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var d = new Godot.Collections.Dictionary();
                    foreach (var p in e.EnumerateObject())
                        d.Add(p.Name, From(p.Value));
                    return d;
                case JsonValueKind.Array:
                    return new Godot.Collections.Array(e.EnumerateArray().Select(From));
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return (float)e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }

    public static class Engine
    {
        public static bool EditorHint => false;
        public static int TargetFps { get; set; }
        /// <summary>Runs script code; an exception is printed and the engine goes on, as Godot does.</summary>
        internal static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
            {
                GD.PrintErr("Unhandled exception: " + e.InnerException);
            }
            catch (Exception e)
            {
                GD.PrintErr("Unhandled exception: " + e);
            }
        }
    }

    public static class OS
    {
        public static bool RequestPermissions() => true;
    }

    public static class AudioServer
    {
        private static readonly Dictionary<int, float> volumes = new Dictionary<int, float>();

        public static void SetBusVolumeDb(int busIdx, float volumeDb) => volumes[busIdx] = volumeDb;
        public static float GetBusVolumeDb(int busIdx) => volumes.TryGetValue(busIdx, out var v) ? v : 0;
    }

    public static class GD
    {
        private static Random random = new Random();

        public static void Print(params object[] what) => Console.WriteLine(string.Concat(what));
        public static void PrintErr(params object[] what) => Console.Error.WriteLine(string.Concat(what));
        public static void PushWarning(string message) => Console.Error.WriteLine("WARNING: " + message);
        public static void Randomize() => random = new Random();
        public static float Randf() => (float)random.NextDouble();
        public static uint Randi() => (uint)random.NextInt64(0, uint.MaxValue + 1L);
        public static float Linear2Db(float linear) => (float)(Math.Log10(linear) * 20);
    }

    /// <summary>Smooth fractal gradient noise in [-1, 1], summed over octaves.</summary>
    public class OpenSimplexNoise : Resource
    {
        public int Seed { get; set; }
        public int Octaves { get; set; } = 3;
        public float Period { get; set; } = 64;
        public float Persistence { get; set; } = 0.5f;
        public float Lacunarity { get; set; } = 2;

        public float GetNoise2d(float x, float y)
        {
            float sum = 0, amplitude = 1, max = 0, period = Period <= 0 ? 1 : Period;
            for (int o = 0; o < Math.Max(1, Octaves); o++)
            {
                sum += amplitude * Gradient(x / period, y / period, o);
                max += amplitude;
                amplitude *= Persistence;
                period /= Lacunarity;
            }
            return Mathf.Clamp(sum / max, -1, 1);
        }

        /// <summary>
        /// This is gradient noise on a square grid, not the OpenSimplex algorithm, so a given seed
        /// and point give other values than in Godot.
        /// </summary>
        private float Gradient(float x, float y, int octave)
        {
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            float Dot(int ix, int iy)
            {
                uint h = (uint)(ix * 374761393 + iy * 668265263 + Seed * 982451653 + octave * 1274126177);
                h = (h ^ (h >> 13)) * 1274126177;
                float angle = (h & 0xffff) / 65536f * Mathf.Pi * 2;
                return Mathf.Cos(angle) * (x - ix) + Mathf.Sin(angle) * (y - iy);
            }
            float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);
            float top = Mathf.Lerp(Dot(x0, y0), Dot(x0 + 1, y0), Fade(fx));
            float bottom = Mathf.Lerp(Dot(x0, y0 + 1), Dot(x0 + 1, y0 + 1), Fade(fx));
            return Mathf.Lerp(top, bottom, Fade(fy)) * 1.4f;
        }
    }
}
