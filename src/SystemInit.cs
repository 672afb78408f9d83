public static class SystemInit
{
    /// <summary>
    /// Builds the registries and the prop prefabs; runs again on every scene start.
    /// </summary>
    public static void init()
    {
        InventoryItemPrototypes.init();
        PropPrototypes.init();
    }
}
