public class InventoryItemPrototype
{
    public InventoryItemPrototypeId id;
    public string name;
    /// <summary>
    /// Items given for one collectable unit.
    /// </summary>
    public int stackMod = 1;
    /// <summary>
    /// Price in Obtainium.
    /// </summary>
    public Recipe recipe = new Recipe();
}
