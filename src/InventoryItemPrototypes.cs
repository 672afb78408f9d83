/*
 * Registry that maps each item id to its prototype: a display name, a stack modifier and a recipe
 * cost. init builds it once into the static instance, and the indexer looks entries up there.
 * Because the indexer returns null for None and any id that was never added, callers must check
 * for null.
 */
using System.Collections.Generic;

public class InventoryItemPrototypes
{
    public static InventoryItemPrototypes instance;

    Dictionary<InventoryItemPrototypeId, InventoryItemPrototype> items = new Dictionary<InventoryItemPrototypeId, InventoryItemPrototype>();

    /// <summary>
    /// Null for an id that has no prototype.
    /// </summary>
    public InventoryItemPrototype this[InventoryItemPrototypeId id] => items.GetValueOrDefault(id);

    /// <summary>
    /// init must run before instance is used. Calling it again replaces the registry with a fresh
    /// one.
    /// </summary>
    public static void init()
    {
        instance = new InventoryItemPrototypes();
        // For example, Obtainium gets stackMod 10 and a recipe cost of 0, and Light Unit gets
        // stackMod 1 and cost 15.
        instance.add(InventoryItemPrototypeId.Obtainium, "Obtainium", 10, 0);
        instance.add(InventoryItemPrototypeId.LightUnit, "Light Unit", 1, 15);
        instance.add(InventoryItemPrototypeId.HackSpike, "Hack Spike", 1, 20);
        instance.add(InventoryItemPrototypeId.DisintegratorCharge, "Disintegrator Charge", 1, 10);
    }

    void add(InventoryItemPrototypeId id, string name, int stackMod, int cost)
    {
        // Assigning by key means a repeated id replaces the earlier entry instead of throwing.
        items[id] = new InventoryItemPrototype() { id = id, name = name, stackMod = stackMod, recipe = new Recipe() { cost = cost } };
    }
}
