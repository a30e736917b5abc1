// Stand-in for the game: the few UnityEngine types the mod uses, plain value types.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 one => new Vector2(1f, 1f);
        public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public override string ToString() => $"({x:0.###}, {y:0.###})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1E-05f ? this * (1f / magnitude) : zero;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1E-05f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && v == this;
        /// <summary>
        /// Hashes only x and z, while Unity's Vector3 also mixes in y.
        /// </summary>
        public override int GetHashCode() => x.GetHashCode() ^ z.GetHashCode();
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Quaternion
    {
        /// <summary>
        /// Keeps only the normalized look direction, whereas Unity's Quaternion holds x, y, z and
        /// w.
        /// </summary>
        public Vector3 forward;
        public static Quaternion LookRotation(Vector3 forward) => new Quaternion { forward = forward.normalized };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public override string ToString() => $"RGBA({r:0.###}, {g:0.###}, {b:0.###}, {a:0.###})";
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public static class Random
    {
        /// <summary>
        /// Draws from Verse.Rand, so setting Rand.Seed also fixes these values, while Unity's
        /// Random keeps its own state.
        /// </summary>
        public static int Range(int min, int max) => Verse.Rand.Range(min, max);
    }

    public class Shader
    {
        public string name;
    }

    public class Texture2D
    {
        public string path;
    }

    public class Material
    {
        public string texPath;
    }

    public class Mesh
    {
        public Vector2 size;
    }

    public static class Graphics
    {
        public static readonly List<(Mesh mesh, Vector3 position, Quaternion rotation, Material material)> Drawn = new();

        /// <summary>
        /// Only records the call in Drawn and ignores layer, where Unity renders the mesh.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
        {
            Drawn.Add((mesh, position, rotation, material));
        }
    }
}
