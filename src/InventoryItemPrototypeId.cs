/// <summary>
/// Inventory item kinds; each value indexes an Inventory count.
/// </summary>
public enum InventoryItemPrototypeId
{
    None,
    Obtainium,
    LightUnit,
    HackSpike,
    DisintegratorCharge,
}
