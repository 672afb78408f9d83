/// <summary>
/// Items given and needed by a junk prop, plus its mesh choice.
/// </summary>
public struct JunkData
{
    public InventoryItemPrototypeId givenItem;
    public InventoryItemPrototypeId neededItem;
    public int meshIndex;
}
