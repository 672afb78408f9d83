/// <summary>
/// Item counts stored inline, indexed by an id's numeric value. Ids must stay below 16, and
/// adjustCount has no lower limit.
/// </summary>
public unsafe struct Inventory
{
    const int MAX_ITEM_TYPES = 16;

    fixed int counts[MAX_ITEM_TYPES];

    public int getCount(InventoryItemPrototypeId id)
    {
        return counts[(int)id];
    }

    public void adjustCount(InventoryItemPrototypeId id, int delta)
    {
        counts[(int)id] += delta;
    }
}
