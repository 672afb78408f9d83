/// <summary>
/// Pairs an item type with the amount of it that is given.
/// </summary>
public struct CollectableData
{
    public InventoryItemPrototypeId givenItem;
    public int amount;
}
