/// <summary>
/// First field of every slab struct; the slab pool reads and writes it through the struct's
/// pointer.
/// </summary>
public struct SlabHeader
{
    public bool allocated;
    public int id;
}
