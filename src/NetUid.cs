/*
 * Wraps a Guid as a player id, with equality and hashing based only on that Guid. Empty is the
 * default value and marks an unused slot in the player list. The string constructor parses text,
 * so malformed text throws instead of giving Empty.
 */
using System;

/// <summary>
/// A player's persistent id; Empty marks an unused player slot.
/// </summary>
public struct NetUid : IEquatable<NetUid>
{
    public Guid guid;

    /// <summary>
    /// Empty equals default(NetUid), so a zeroed PlayerData reads as an unused slot.
    /// </summary>
    public static readonly NetUid Empty = default;

    public NetUid(Guid guid)
    {
        this.guid = guid;
    }

    public NetUid(string text)
    {
        // Guid.Parse throws FormatException on malformed text.
        guid = Guid.Parse(text);
    }

    public static bool operator ==(NetUid a, NetUid b) => a.guid == b.guid;
    public static bool operator !=(NetUid a, NetUid b) => a.guid != b.guid;
    public bool Equals(NetUid other) => guid == other.guid;
    public override bool Equals(object obj) => obj is NetUid other && Equals(other);
    public override int GetHashCode() => guid.GetHashCode();
    public override string ToString() => guid.ToString();
}
