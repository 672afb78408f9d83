/// <summary>
/// Refill timing and stored amount of an item source that refreshes.
/// </summary>
public struct RefreshableData
{
    public ulong nextRefreshTick;
    public ulong lastOpened;
    public InventoryItemPrototypeId givenItem;
    public int maxAmount;
    public int amountPerPull;
    public int storedAmount;
}
