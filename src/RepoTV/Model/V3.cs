/*
 * Engine-free vector maths for the RepoTV model, plus a two-float texture coordinate.
 */
using System;

namespace RepoTV.Model {
  // Engine-free 3-D vector in local meters.
  public struct V3 {
    public float x, y, z;

    public V3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    public static V3 Zero => new V3(0f, 0f, 0f);
    public float Length => (float)Math.Sqrt(x * x + y * y + z * z);
    /// <summary>
    /// A zero vector has Length 0, so 1f / Length is infinity and the product gives NaN components
    /// rather than zero.
    /// </summary>
    public V3 Normalized => this * (1f / Length);

    public static V3 operator +(V3 a, V3 b) => new V3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static V3 operator -(V3 a, V3 b) => new V3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static V3 operator -(V3 a) => new V3(-a.x, -a.y, -a.z);
    public static V3 operator *(V3 a, float s) => new V3(a.x * s, a.y * s, a.z * s);

    /// <summary>
    /// Right-handed: Cross of the x axis (1,0,0) and the y axis (0,1,0) gives (0,0,1).
    /// </summary>
    public static V3 Cross(V3 a, V3 b) => new V3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static float Dot(V3 a, V3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
  }

  // Texture coordinate.
  public struct V2 {
    public float x, y;

    public V2(float x, float y) { this.x = x; this.y = y; }
  }
}
