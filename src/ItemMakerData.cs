/// <summary>
/// Timing, link count and stored output of a prop that makes items.
/// </summary>
public struct ItemMakerData
{
    public ulong nextMakeTick;
    public int connectionCount;
    public int storedCount;
    public int maxStored;
}
