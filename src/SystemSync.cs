/*
 * Holds the shared distance limits and runs the prop, pipe and other-player syncers on each call
 * to sync. The prop and pipe syncers get a flag that is true only on the first call.
 * movePropsFromSceneToSystem turns every editor-placed prop object into a world prop at startup,
 * copying its prototype, transform and per-type editor values into the prop data, then destroys
 * the scene object; the prop syncer later re-creates visible objects from pools.
 */
using UnityEngine;

public class SystemSync
{
    /// <summary>
    /// Objects are removed beyond 100 units but created only within 90, so a prop in the 90 to 100
    /// band keeps an existing object without getting a new one.
    /// </summary>
    public const float FADEOUT_DISTANCE = 100f;
    public const float FADEIN_DISTANCE = FADEOUT_DISTANCE - 10f;
    /// <summary>
    /// Props that appear within 50 units after the first sync are treated as newly placed.
    /// </summary>
    public const float COUNT_AS_NEW_PLACEMENT_DISTANCE = 50f;

    /// <summary>
    /// Stays false until the first sync has passed true to both syncers.
    /// </summary>
    public bool initialSyncDone;
    public PropSyncer propSyncer;
    public PipeSyncer pipeSyncer;
    public OtherPlayerSyncer otherPlayerSyncer;

    public SystemSync(World world)
    {
        // All three syncers share the same world.
        propSyncer = new PropSyncer(world);
        pipeSyncer = new PipeSyncer(world);
        otherPlayerSyncer = new OtherPlayerSyncer(world);
    }
    
    public void sync()
    {
        propSyncer.sync(!initialSyncDone);
        pipeSyncer.sync(!initialSyncDone);
        otherPlayerSyncer.sync();
        // Set after all three syncers have run, so each sees the same initial flag on the first
        // call.
        initialSyncDone = true;
    }

    /// <summary>
    /// Runs once from startup on a freshly built world; each scene object gives one newly allocated
    /// prop.
    /// </summary>
    public unsafe void movePropsFromSceneToSystem(World world)
    {
        var allPropObjects = GameObject.FindObjectsOfType<PropBehaviour>();
        foreach (var propObject in allPropObjects)
        {
            // Allocation returns a handle; the prop pointer is taken from it and filled field by
            // field.
            var handle = world.props.allocate();
            Prop* prop = world.get(handle);
            prop->prototypeId = propObject.PropPrototypeId;
            prop->position = propObject.transform.position;
            prop->eulerRotation = propObject.transform.eulerAngles;
            // The switch below reads the prop's nodes and connection points, so it runs after
            // setupProp.
            PropLogic.setupProp(world, prop);
            
            // props can set things like:
            // - initial item refresh data and associated data
            // - static item types on connection points
            switch (prop->prototypeId)
            {
                // Broken pipes store their mesh index in the junk data.
                case PropPrototypeId.BrokenPipe:
                {
                    BrokenPipeBehaviour brokenPipe = propObject.GetComponent<BrokenPipeBehaviour>();
                    prop->data.junk.meshIndex = brokenPipe.meshIndex;
                    break;
                }
                case PropPrototypeId.TeleportPad:
                {
                    // make the nodes have fluid requirements as is in the prop
                    TeleportPadBehavior telepad = propObject.GetComponent<TeleportPadBehavior>();
                    for (int i = 0; i < prop->nodeCount; i++)
                    {
                        Node* node = world.get(prop->getNode(i));
                        for (int j = 0; j < node->connectionPointCount; j++)
                        {
                            ConnectionPoint* cp = world.get(node->getConnectionPoint(j));
                            // Every point on every node gets the pad's fluid, not only the points
                            // of node 0.
                            cp->setStaticItemType(world, telepad.editorOnly_fluidRequired);
                        }
                    }

                    prop->data.telepad.group = telepad.editorOnly_group;

                    break;
                }
                // All connection points of node 0 get the same static item type, unlike
                // SourceSmall and SourceSingle below, which set only point 0.
                case PropPrototypeId.SourceMulti:
                {
                    SourceMultiBehaviour multiSource = propObject.GetComponent<SourceMultiBehaviour>();
                    Node* node = world.get(prop->getNode(0));
                    for (int i = 0; i < node->connectionPointCount; i++)
                    {
                        ConnectionPoint* cp = world.get(node->getConnectionPoint(i));
                        cp->setStaticItemType(world, multiSource.editorOnly_fluidType);
                    }
                    break;
                }
                case PropPrototypeId.SourceSmall:
                {
                    SourceSmallBehaviour sourceSmall = propObject.GetComponent<SourceSmallBehaviour>();
                    Node* node = world.get(prop->getNode(0));
                    ConnectionPoint* cp = world.get(node->getConnectionPoint(0));
                    cp->setStaticItemType(world, sourceSmall.editorOnly_fluidType);
                    break;
                }
                case PropPrototypeId.SourceSingle:
                {
                    SourceSingleBehaviour source = propObject.GetComponent<SourceSingleBehaviour>();
                    Node* node = world.get(prop->getNode(0));
                    ConnectionPoint* cp = world.get(node->getConnectionPoint(0));
                    cp->setStaticItemType(world, source.editorOnly_fluidType);
                    break;
                }
                // These five prototypes share the refreshable loot data and start full:
                // storedAmount begins at maxAmount.
                case PropPrototypeId.ToolRack:
                case PropPrototypeId.OverheadLocker:
                case PropPrototypeId.OxyRack:
                case PropPrototypeId.LootablePanel:
                case PropPrototypeId.CanisterRack:
                {
                    RefreshableLootBehavior refreshableLoot = propObject.GetComponent<RefreshableLootBehavior>();
                    prop->data.refreshable.maxAmount = refreshableLoot.editorOnly_maxAmount;
                    prop->data.refreshable.givenItem = refreshableLoot.editorOnly_itemGiven;
                    prop->data.refreshable.amountPerPull = refreshableLoot.editorOnly_amountPerPull;
                    prop->data.refreshable.storedAmount = refreshableLoot.editorOnly_maxAmount;
                    break;
                }
                // Each collectable prototype copies its given item and amount from the scene
                // component.
                case PropPrototypeId.CollectableGreenSlate:
                case PropPrototypeId.CollectableHackSpike:
                case PropPrototypeId.CollectableOverrideModule:
                case PropPrototypeId.CollectablePowerCell:
                case PropPrototypeId.CollectableStruct:
                case PropPrototypeId.CollectablePlasmaCell:
                case PropPrototypeId.CollectableComponent:
                case PropPrototypeId.CollectableGeneric:
                {
                    CollectableItemBehavior itemBehavior = propObject.GetComponent<CollectableItemBehavior>();
                    prop->data.collectable.givenItem = itemBehavior.editorOnly_givenItem;
                    prop->data.collectable.amount = itemBehavior.editorOnly_amount;
                    break;
                }
                // Junk data also carries a mesh index, the same field BrokenPipe sets above.
                case PropPrototypeId.JunkObject:
                {
                    var junkObject = propObject.GetComponent<JunkObjectBehavior>();
                    prop->data.junk.givenItem = junkObject.editorOnly_givenItem;
                    prop->data.junk.neededItem = junkObject.editorOnly_neededItem;
                    prop->data.junk.meshIndex = junkObject.editorOnly_meshIndex;
                    break;
                }
                case PropPrototypeId.EndGoalSink:
                {
                    EndGoalSinkBehaviour egsBehaviour = propObject.GetComponent<EndGoalSinkBehaviour>();
                    Node* node = world.get(prop->getNode(0));
                    ConnectionPoint* cp = world.get(node->getConnectionPoint(0));
                    cp->setStaticItemType(world, egsBehaviour.editorOnly_startingInput);
                    break;
                }
                // Pairs connection point j with the j-th point body of the prefab's NodeBody,
                // copying both its item type and its connection type.
                case PropPrototypeId.ResearchNode:
                {
                    ResearchNodeBehaviour rnBehaviour = propObject.GetComponent<ResearchNodeBehaviour>();
                    prop->data.researchNode.researchId = rnBehaviour.editorOnly_startingResearchId;
                    NodeBody nodeBody = propObject.GetComponent<NodeBody>();
                    Node* node = world.get(prop->getNode(0));
                    for (int j = 0; j < node->connectionPointCount; j++)
                    {
                        ConnectionPoint* cp = world.get(node->getConnectionPoint(j));
                        ConnectionPointBody pointBody = nodeBody.myConnectionPointBodies[j];

                        cp->setStaticItemType(world, pointBody.editorOnly_fluidType);
                        cp->connectionType = pointBody.editorOnly_connectionPointType;
                    }
                    break;
                }
            }

            // Destroying the scene object leaves only the world prop; sync then instantiates a
            // pooled object for it when it is within range.
            GameObject.Destroy(propObject.gameObject);
        }
    }
}
