/*
 * Three-float vector for world structs that converts implicitly to and from the engine's Vector3,
 * so world code can pass either. Equality compares the floats exactly, with no tolerance, and the
 * hash combines the same three fields. Text formatting goes through Vector3.
 */
using System;
using UnityEngine;

/// <summary>
/// The world's own plain vector, so that world structs hold no engine type.
/// </summary>
public struct Vec3f : IEquatable<Vec3f>
{
    public float x;
    public float y;
    public float z;

    public Vec3f(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static implicit operator Vector3(Vec3f v) => new Vector3(v.x, v.y, v.z);
    public static implicit operator Vec3f(Vector3 v) => new Vec3f(v.x, v.y, v.z);

    public static Vec3f operator -(Vec3f a, Vec3f b) => new Vec3f(a.x - b.x, a.y - b.y, a.z - b.z);
    /// <summary>
    /// Without this mixed operator, Vec3f minus Vector3 would be ambiguous, since either side could
    /// convert to match the other's operator.
    /// </summary>
    public static Vector3 operator -(Vec3f a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static bool operator ==(Vec3f a, Vec3f b) => a.Equals(b);
    public static bool operator !=(Vec3f a, Vec3f b) => !a.Equals(b);

    public bool Equals(Vec3f other) => x == other.x && y == other.y && z == other.z;
    public override bool Equals(object obj) => obj is Vec3f other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => ((Vector3)this).ToString();
}
