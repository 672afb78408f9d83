global using PropHandle = Handle<SlabPool<Prop>>;
global using NodeHandle = Handle<SlabPool<Node>>;
global using ConnectionPointHandle = Handle<SlabPool<ConnectionPoint>>;
using System;

/// <summary>
/// A slot in one of the world's slabs, stored as index + 1 so that the default value is Null and a
/// zeroed field never resolves to slot 0. Typed by its pool rather than by the struct itself: a
/// struct holding a handle to its own kind (a prop's last machine made, a point's pipe link) would
/// otherwise be a generic instantiation over itself, which the runtime cannot load.
/// </summary>
public struct Handle<T> : IEquatable<Handle<T>>
{
    public int id;

    public static readonly Handle<T> Null = default;

    public Handle(int id)
    {
        this.id = id;
    }

    public int index => id - 1;

    public static bool operator ==(Handle<T> a, Handle<T> b) => a.id == b.id;
    public static bool operator !=(Handle<T> a, Handle<T> b) => a.id != b.id;
    public bool Equals(Handle<T> other) => id == other.id;
    public override bool Equals(object obj) => obj is Handle<T> other && Equals(other);
    public override int GetHashCode() => id;
    public override string ToString() => id.ToString();
}
