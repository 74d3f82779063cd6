// Stand-in for Unity's value types and helpers: Vector2, Vector3, Quaternion, Color, Random and
// Camera.main's world-to-screen mapping.
namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2 (float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3 (float x, float y, float z = 0)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero => new Vector3 (0, 0);

		public static Vector3 operator + (Vector3 a, Vector3 b) => new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z);

		public static Vector3 operator - (Vector3 a, Vector3 b) => new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z);
	}

	public struct Quaternion
	{
		public static Quaternion identity => new Quaternion ();
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color (float r, float g, float b, float a = 1)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white => new Color (1, 1, 1);
	}

	public static class Random
	{
		static System.Random generator = new System.Random ();

		/// <summary>An integer from min up to max, max excluded.</summary>
		public static int Range (int min, int max)
		{
			return generator.Next (min, max);
		}

		public static void InitState (int seed)
		{
			generator = new System.Random (seed);
		}
	}

	/// <summary>An orthographic camera of size 5 on a 1080x1920 screen, centred on the origin.</summary>
	public class Camera : Behaviour
	{
		const float pixelsPerUnit = 192;

		public static Camera main { get; } = new Camera ();

		public Vector3 WorldToScreenPoint (Vector3 position)
		{
			return new Vector3 (position.x * pixelsPerUnit + 540, position.y * pixelsPerUnit + 960, position.z);
		}
	}
}
