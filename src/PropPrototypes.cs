/*
 * Builds the static table of prop types that PropLogic reads. Every PropPrototypeId gets an entry
 * named after its enum value. Selected types then get their nodes, connection points, upgrade
 * slots and craft costs, and each entry finally gets a generated placeholder prefab. init must run
 * before PropLogic.setupProp, trySetUpgradeSlot or tryBuyMachine index instance, and order within
 * each list matters because PropLogic addresses nodes, points and upgrade slots by position.
 */
using System.Collections.Generic;
using UnityEngine;

public class NodePrototype
{
    /// <summary>
    /// Point order is kept: PropLogic reads point 0 for sink values, and SourceMulti point indexes
    /// map onto upgrade slots.
    /// </summary>
    public List<ConnectionPointPrototype> connections = new List<ConnectionPointPrototype>();
}

public class UpgradeSlotPrototype
{
    /// <summary>
    /// This item is taken when the slot is set and refunded when it is cleared. The default, None,
    /// makes the slot free.
    /// </summary>
    public InventoryItemPrototypeId itemType;
    public int group;
}


public class PropPrototype
{
    public PropPrototypeId id;

    public string name;
    public string description;

    public InventoryItemPrototypeId itemId;
    /// <summary>
    /// The Obtainium that tryBuyMachine charges to make this type; it stays 0 unless init sets it.
    /// </summary>
    public int craftCost;

    public List<UpgradeSlotPrototype> upgradeSlots = new List<UpgradeSlotPrototype>();
    public List<NodePrototype> nodes = new List<NodePrototype>();
    public PropBehaviour prefab;
}

public class PropPrototypes
{
    /// <summary>
    /// Null until init runs; afterwards it holds an entry for every PropPrototypeId.
    /// </summary>
    public static Dictionary<PropPrototypeId, PropPrototype> instance;

    public static void init()
    {
        instance = new Dictionary<PropPrototypeId, PropPrototype>();
        foreach (PropPrototypeId id in System.Enum.GetValues(typeof(PropPrototypeId)))
            instance[id] = new PropPrototype() { id = id, name = id.ToString() };

        var input = ConnectionPointType.Input;
        var output = ConnectionPointType.Output;
        // Three outputs with two upgrade slots: outputPointSatisfied opens point 1 with slot 0 and
        // point 2 with slot 1, while point 0 always flows.
        instance[PropPrototypeId.SourceMulti].nodes.Add(node((output, FluidPrototypeId.None), (output, FluidPrototypeId.None), (output, FluidPrototypeId.None)));
        instance[PropPrototypeId.SourceMulti].upgradeSlots.Add(new UpgradeSlotPrototype());
        instance[PropPrototypeId.SourceMulti].upgradeSlots.Add(new UpgradeSlotPrototype());
        instance[PropPrototypeId.SourceSmall].nodes.Add(node((output, FluidPrototypeId.None)));
        instance[PropPrototypeId.SourceSingle].nodes.Add(node((output, FluidPrototypeId.None)));
        instance[PropPrototypeId.EndGoalSink].nodes.Add(node((input, FluidPrototypeId.None)));
        instance[PropPrototypeId.ResearchNode].nodes.Add(node((input, FluidPrototypeId.None), (output, FluidPrototypeId.None)));
        // This single Spark input is node 0, which update checks to run the Transmuter's craft
        // timer.
        instance[PropPrototypeId.Transmuter].nodes.Add(node((input, FluidPrototypeId.Spark)));
        instance[PropPrototypeId.Transmuter].craftCost = 80;
        // Three Spark inputs, so a Consolidator counts 0 to 3 satisfied connections when setting
        // its delay.
        for (int i = 0; i < 3; i++)
            instance[PropPrototypeId.Consolidator].nodes.Add(node((input, FluidPrototypeId.Spark)));
        instance[PropPrototypeId.Consolidator].upgradeSlots.Add(new UpgradeSlotPrototype());
        instance[PropPrototypeId.Consolidator].craftCost = 50;
        // Per outputPointSatisfied, the Spark output on these nodes flows only while the Spark
        // input on the same node is satisfied.
        instance[PropPrototypeId.BioVat].nodes.Add(node((input, FluidPrototypeId.Spark), (output, FluidPrototypeId.Spark), (output, FluidPrototypeId.Plasma)));
        instance[PropPrototypeId.NanitePress].nodes.Add(node((input, FluidPrototypeId.Spark), (output, FluidPrototypeId.Spark), (output, FluidPrototypeId.Nanites)));
        // Each rack's one upgrade slot costs a HackSpike, and update reads that flag as slot 0.
        foreach (var rack in new[] { PropPrototypeId.ToolRack, PropPrototypeId.OverheadLocker, PropPrototypeId.OxyRack, PropPrototypeId.LootablePanel, PropPrototypeId.CanisterRack })
            instance[rack].upgradeSlots.Add(new UpgradeSlotPrototype() { itemType = InventoryItemPrototypeId.HackSpike });

        // Prefabs are built last so they see the finished node lists.
        foreach (var prototype in instance.Values)
            prototype.prefab = makePrefab(prototype);
    }

    /// <summary>
    /// Turns (type, item) pairs into one NodePrototype, keeping their order.
    /// </summary>
    static NodePrototype node(params (ConnectionPointType type, FluidPrototypeId item)[] points)
    {
        var node = new NodePrototype();
        foreach (var point in points)
            node.connections.Add(new ConnectionPointPrototype() { connectionType = point.type, staticItemType = point.item });
        return node;
    }

    /// <summary>
    /// A blank placeholder: an inactive object with the prop's behaviour, a collider, a NodeBody
    /// child per node and a ConnectionPointBody child per connection point. The Consolidator's
    /// collider is on its output slot, so that the player looks at the slot.
    /// </summary>
    static PropBehaviour makePrefab(PropPrototype prototype)
    {
        var gameObject = new GameObject(prototype.name);
        // The object is inactive from creation, so its added components are not enabled while the
        // placeholder is built.
        gameObject.SetActive(false);
        PropBehaviour behaviour = prototype.id == PropPrototypeId.SecretCompartment
            ? gameObject.AddComponent<SecretCompartment>()
            : gameObject.AddComponent<PropBehaviour>();
        behaviour.PropPrototypeId = prototype.id;
        // This is the object that receives the collider; only a Consolidator changes it.
        var colliderObject = gameObject;
        foreach (var nodePrototype in prototype.nodes)
        {
            var nodeObject = new GameObject("Node");
            nodeObject.transform.SetParent(gameObject.transform);
            nodeObject.AddComponent<NodeBody>();
            foreach (var point in nodePrototype.connections)
            {
                var pointObject = new GameObject("ConnectionPoint");
                pointObject.transform.SetParent(nodeObject.transform);
                var pointBody = pointObject.AddComponent<ConnectionPointBody>();
                pointBody.editorOnly_connectionPointType = point.connectionType;
                pointBody.editorOnly_fluidType = point.staticItemType;
            }
        }
        if (prototype.id == PropPrototypeId.Consolidator)
        {
            var slotObject = new GameObject("OutputSlot");
            slotObject.transform.SetParent(gameObject.transform);
            var slot = slotObject.AddComponent<StackOutputSlotContinuous>();
            slot.containedItem = InventoryItemPrototypeId.Obtainium;
            // This matches the upgraded Consolidator cap of 300.
            slot.maxAmount = 300;
            colliderObject = slotObject;
        }
        colliderObject.AddComponent<Collider>();
        return behaviour;
    }
}
