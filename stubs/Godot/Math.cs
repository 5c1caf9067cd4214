// Stand-in for the Godot 3 engine's C# API: Vector2, Color, Colors, Rect2 and Mathf.
using System;
using System.Globalization;

namespace Godot
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 Zero => new Vector2(0, 0);
        public static Vector2 One => new Vector2(1, 1);
        public static Vector2 Up => new Vector2(0, -1);
        public static Vector2 Down => new Vector2(0, 1);
        public static Vector2 Left => new Vector2(-1, 0);
        public static Vector2 Right => new Vector2(1, 0);

        public float Length() => Mathf.Sqrt(x * x + y * y);
        public float LengthSquared() => x * x + y * y;
        public float Angle() => Mathf.Atan2(y, x);
        public float Dot(Vector2 b) => x * b.x + y * b.y;
        public float Cross(Vector2 b) => x * b.y - y * b.x;
        public float AngleTo(Vector2 to) => Mathf.Atan2(Cross(to), Dot(to));
        public Vector2 Floor() => new Vector2(Mathf.Floor(x), Mathf.Floor(y));

        public Vector2 Normalized()
        {
            float l = Length();
            return l == 0 ? Zero : new Vector2(x / l, y / l);
        }

        public Vector2 Rotated(float phi)
        {
            float c = Mathf.Cos(phi), s = Mathf.Sin(phi);
            return new Vector2(x * c - y * s, x * s + y * c);
        }

        public Vector2 LimitLength(float length = 1)
        {
            float l = Length();
            return l > 0 && l > length ? this / l * length : this;
        }

        public Vector2 LinearInterpolate(Vector2 b, float t) => this + (b - this) * t;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float s) => new Vector2(a.x * s, a.y * s);
        public static Vector2 operator *(float s, Vector2 a) => new Vector2(a.x * s, a.y * s);
        public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 operator /(Vector2 a, float s) => new Vector2(a.x / s, a.y / s);
        public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.x / b.x, a.y / b.y);
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public bool Equals(Vector2 other) => this == other;
        public override bool Equals(object obj) => obj is Vector2 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1})", x, y);
    }

    public struct Rect2
    {
        public Vector2 Position;
        public Vector2 Size;

        public Rect2(Vector2 position, Vector2 size)
        {
            Position = position;
            Size = size;
        }

        public bool HasPoint(Vector2 p) =>
            p.x >= Position.x && p.y >= Position.y && p.x < Position.x + Size.x && p.y < Position.y + Size.y;
    }

    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>"#RRGGBB" or "#RRGGBBAA", with or without the '#'.</summary>
        public Color(string code)
        {
            code = code.TrimStart('#');
            float Part(int i) => int.Parse(code.Substring(i * 2, 2), NumberStyles.HexNumber) / 255f;
            r = Part(0);
            g = Part(1);
            b = Part(2);
            a = code.Length >= 8 ? Part(3) : 1;
        }

        public static Color Color8(byte r8, byte g8, byte b8, byte a8 = 255) => new Color(r8 / 255f, g8 / 255f, b8 / 255f, a8 / 255f);

        public Color LinearInterpolate(Color c, float t) =>
            new Color(r + (c.r - r) * t, g + (c.g - g) * t, b + (c.b - b) * t, a + (c.a - a) * t);

        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public bool Equals(Color other) => this == other;
        public override bool Equals(object obj) => obj is Color c && this == c;
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2}, {3})", r, g, b, a);
    }

    public static class Colors
    {
        public static Color White => new Color(1, 1, 1);
        public static Color Red => new Color(1, 0, 0);
        public static Color Yellow => new Color(1, 1, 0);
        /// <summary>
        /// Orange and GreenYellow use rounded channels, so they don't equal Godot's colors exactly;
        /// Godot's Orange, for one, has a green of 165/255, about 0.647.
        /// </summary>
        public static Color Orange => new Color(1, 0.65f, 0);
        public static Color GreenYellow => new Color(0.68f, 1, 0.18f);
        public static Color Transparent => new Color(1, 1, 1, 0);
    }

    public static class Mathf
    {
        public const float Pi = (float)Math.PI;

        public static float Abs(float s) => Math.Abs(s);
        public static int Abs(int s) => Math.Abs(s);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Lerp(float from, float to, float weight) => from + (to - from) * weight;
        public static float Sign(float s) => s == 0 ? 0 : s < 0 ? -1 : 1;
        public static float Sqrt(float s) => (float)Math.Sqrt(s);
        public static float Sin(float s) => (float)Math.Sin(s);
        public static float Cos(float s) => (float)Math.Cos(s);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Pow(float x, float y) => (float)Math.Pow(x, y);
        public static float Floor(float s) => (float)Math.Floor(s);
        /// <summary>
        /// Halves round away from zero here (2.5 gives 3, and the same in RoundToInt); Godot's
        /// Mathf.Round calls Math.Round with no mode, which rounds halves to even (2.5 gives 2).
        /// </summary>
        public static float Round(float s) => (float)Math.Round(s, MidpointRounding.AwayFromZero);
        public static int RoundToInt(float s) => (int)Math.Round(s, MidpointRounding.AwayFromZero);
        public static int FloorToInt(float s) => (int)Math.Floor(s);
        public static int CeilToInt(float s) => (int)Math.Ceiling(s);
        public static float Deg2Rad(float deg) => deg * Pi / 180f;
        /// <summary>
        /// The tolerance here is 0.00001 times |a|, never below 0.00001, so a = 1000 allows a gap
        /// under 0.01; Godot uses its Epsilon of 0.000001 the same way, so this accepts larger
        /// gaps.
        /// </summary>
        public static bool IsEqualApprox(float a, float b) => Math.Abs(a - b) < 0.00001f * Math.Max(1, Math.Abs(a));
        public static bool IsEqualApprox(float a, float b, float tolerance) => Math.Abs(a - b) < tolerance;

        public static float LerpAngle(float from, float to, float weight)
        {
            float diff = (to - from) % (Pi * 2);
            float distance = (2 * diff) % (Pi * 2) - diff;
            return from + distance * weight;
        }
    }
}

namespace Godot
{
    public static class StringExtensions
    {
        public static bool BeginsWith(this string instance, string text) => instance.StartsWith(text, System.StringComparison.Ordinal);
    }
}
