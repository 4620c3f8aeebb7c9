// Part of a plain stand-in for the Unity engine that lets the SDK's code run outside the engine.
// It is not the engine: it keeps only what the SDK's code calls, written from those callers.
namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);

        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static Vector3 one => new Vector3(1, 1, 1);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public static class Random
    {
        static readonly System.Random source = new System.Random();

        /// <summary>A float from minInclusive to maxInclusive.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            lock (source) return minInclusive + (float)source.NextDouble() * (maxInclusive - minInclusive);
        }
    }
}
