using System.Collections.Generic;
using UnityEngine;

public class NodePrototype
{
    public List<ConnectionPointPrototype> connections = new List<ConnectionPointPrototype>();
}

/// <summary>
/// itemType None means the slot can be toggled without spending or returning an item.
/// </summary>
public class UpgradeSlotPrototype
{
    public InventoryItemPrototypeId itemType;
    public int group;
}


public class PropPrototype
{
    public PropPrototypeId id;

    public string name;
    public string description;

    public InventoryItemPrototypeId itemId;
    public int craftCost;

    public List<UpgradeSlotPrototype> upgradeSlots = new List<UpgradeSlotPrototype>();
    /// <summary>
    /// Node order sets each node's indexInOwner when the prop is set up.
    /// </summary>
    public List<NodePrototype> nodes = new List<NodePrototype>();
    public PropBehaviour prefab;
}
