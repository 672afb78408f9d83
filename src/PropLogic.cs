/*
 * Runs the per-tick simulation for props and the actions a player can take on them. setupProp
 * gives a newly allocated prop its nodes from PropPrototypes and its per-type starting data.
 * update then rebuilds goal assignments and research unlocks on every tick and advances each
 * allocated prop by its type. The goal sink map built by recalculateGoalAssignments feeds
 * calculateGoalJuicePerSecond, which drives machine makers, life support decay and research point
 * income. The purchasing try* methods trade inventory items, mostly Obtainium, for upgrades,
 * crafts and machines, and change nothing when the inventory is short.
 */
using DG.Tweening;
using System.Linq;
using UnityEngine;

public static class PropLogic
{
    /// <summary>
    /// Called right after a prop is allocated and given its prototypeId, as tryBuyMachine and
    /// tryDisintegrateJunk do. It creates one node per prototype node in prototype order, so
    /// getNode(i) matches the prototype's node i.
    /// </summary>
    public static unsafe void setupProp(World world, Prop* prop)
    {
        var prototype = PropPrototypes.instance[prop->prototypeId];
        for (int i = 0; i < prototype.nodes.Count; i++)
        {
            var handle = NodeLogic.addNode(world, prototype.nodes[i].connections);
            // The owner handle is what outputPointSatisfied reads through node->owner to apply
            // per-type output rules.
            world.get(handle)->owner = prop->getHandleToSelf();
            world.get(handle)->indexInOwner = i;
            prop->addNode(handle);
        }


        switch(prop->prototypeId)
        {
            case PropPrototypeId.ToolRack:
            case PropPrototypeId.OverheadLocker:
            case PropPrototypeId.OxyRack:
            case PropPrototypeId.LootablePanel:
            case PropPrototypeId.CanisterRack:
                // Refreshable racks start with no refill scheduled; update schedules the first one
                // on the first tick that sees stock below maxAmount with upgrade slot 0 clear.
                prop->data.refreshable.nextRefreshTick = ulong.MaxValue;
                break;
            case PropPrototypeId.PlaceableLamp:
                prop->data.junk.givenItem = InventoryItemPrototypeId.LightUnit;
                break;
            case PropPrototypeId.MachineMaker:
                // A new maker starts full, so its first machine needs no wait for goal juice, only
                // Obtainium.
                prop->data.machineMaker.storedGoalJuice = Constants.machineMakerGoalJuiceNeeded;
                break;
            case PropPrototypeId.Consolidator:
                // The cap is 300 when slot 0 is upgraded, else 100; trySetUpgradeSlot keeps it in
                // step afterwards.
                prop->data.itemMaker.maxStored = prop->getUpgraded(0) ? 300 : 100;
                break;
            case PropPrototypeId.Transmuter:
                prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
                // Three slots: slot 0 starts holding input, slot 1 holds a finished output to
                // collect, and slot 2 is empty. No craft is timed until update sees the Spark node
                // satisfied.
                prop->data.slotCrafter.recipe = InventoryItemPrototypeId.HackSpike;
                prop->data.slotCrafter.slotCount = 3;
                prop->data.slotCrafter.setInput(0, true);
                prop->data.slotCrafter.setOutput(0, false);
                prop->data.slotCrafter.setInput(1, false);
                prop->data.slotCrafter.setOutput(1, true);
                prop->data.slotCrafter.setInput(2, false);
                prop->data.slotCrafter.setOutput(2, false);
                prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
                break;
        }
    }

    public static unsafe void update(World world)
    {

        // Research unlocks are rebuilt from nothing on each tick: only Base starts unlocked, and
        // each ResearchNode below writes its own id, so a node that loses an input relocks its
        // research on that same tick.
        world.data.researchData = new ResearchData();
        world.data.researchData.setUnlocked(ResearchId.Base, true);
        // Goals and the sink map are rebuilt before props run, so this tick's juice sums see props
        // added or moved since the last tick.
        recalculateGoalAssignments(world);

        for(int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated)
                continue;
            switch (prop->prototypeId)
            {
                case PropPrototypeId.ToolRack:
                case PropPrototypeId.OverheadLocker:
                case PropPrototypeId.OxyRack:
                case PropPrototypeId.LootablePanel:
                case PropPrototypeId.CanisterRack:
                    
                    // While upgrade slot 0 is set the rack neither refills nor schedules, and the
                    // flag clears once currentTick passes lastOpened by 3600. For an
                    // OverheadLocker or LootablePanel, trySetUpgradeSlot sets lastOpened to
                    // currentTick + 3600, so the flag clears a little over 7200 ticks after the
                    // upgrade, and each tryCollectItems in that time pushes it back.
                    if (prop->getUpgraded(0) && world.data.currentTick > prop->data.refreshable.lastOpened + 3600)
                    {
                        prop->setUpgraded(0, false);
                        prop->data.refreshable.lastOpened = ulong.MaxValue;
                    }


                    // A refill is scheduled only when none is pending, so an earlier schedule is
                    // kept. The else branch cancels it when the rack is full or flagged.
                    if (!prop->getUpgraded(0) && prop->data.refreshable.storedAmount < prop->data.refreshable.maxAmount)
                    {
                            if(prop->data.refreshable.nextRefreshTick == ulong.MaxValue)
                            {
                                // The integer math runs left to right: 3600 / 2 = 1800 ticks per
                                // unit of amountPerPull. An amountPerPull of 3 waits 5400 ticks
                                // per stored unit.
                                prop->data.refreshable.nextRefreshTick = world.data.currentTick + 3600 / 2 * (ulong)prop->data.refreshable.amountPerPull;
                            }
                    }
                    else
                        prop->data.refreshable.nextRefreshTick = ulong.MaxValue;


                    // One unit is stored per due time, and the next refill is scheduled from now.
                    // If that fills the rack, the next tick's check above cancels the new
                    // schedule.
                    if (world.data.currentTick >= prop->data.refreshable.nextRefreshTick)
                    {
                        if (prop->data.refreshable.storedAmount < prop->data.refreshable.maxAmount)
                        {
                            prop->data.refreshable.storedAmount++;
                                
                            prop->data.refreshable.nextRefreshTick = world.data.currentTick + 3600 / 2 * (ulong)prop->data.refreshable.amountPerPull;
                        }
                    }
                    break;
                case PropPrototypeId.MachineMaker:
                    // On every 60th tick this adds one second's worth of juice from the sinks
                    // mapped to this maker, capped at what one machine needs.
                    if(world.data.currentTick % 60 == 0)
                    {
                        var goalJuice = calculateGoalJuicePerSecond(world, prop->getHandleToSelf());
                        prop->data.machineMaker.storedGoalJuice = System.Math.Min(
                            prop->data.machineMaker.storedGoalJuice + goalJuice,
                            Constants.machineMakerGoalJuiceNeeded
                        );
                    }
                    break;
                case PropPrototypeId.Transmuter:
                    // This counts slots holding paid input whose result is not made yet. Slots
                    // still holding uncollected output are skipped.
                    int inputCount = 0;

                    for (int j = 0; j < prop->data.slotCrafter.slotCount; j++)
                    {
                        if(prop->data.slotCrafter.getInput(j) && !prop->data.slotCrafter.getOutput(j))
                            inputCount++;
                    }

                    // This is a three-state timer. When idle at ulong.MaxValue, it starts a
                    // 300-tick craft if node 0 (the Spark input) is satisfied and work waits. A
                    // running timer is cancelled if either condition fails. Otherwise the craft
                    // completes when currentTick equals nextMakeTick exactly. Example: with work
                    // and power at tick 1000 it sets 1300; at 1300 one slot turns from input to
                    // output, and at 1301 the timer restarts if more input waits.
                    if (prop->data.slotCrafter.nextMakeTick == ulong.MaxValue && world.get(prop->getNode(0))->satisfied && inputCount > 0)
                    {   
                        prop->data.slotCrafter.nextMakeTick = world.data.currentTick + 300;
                    }
                    else if (prop->data.slotCrafter.nextMakeTick < ulong.MaxValue && (!world.get(prop->getNode(0))->satisfied || inputCount <= 0))
                    {
                        prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
                    }
                    else if (prop->data.slotCrafter.nextMakeTick == world.data.currentTick)
                    {
                        // Each completion converts only the first slot that has input and no
                        // output waiting, so one craft uses one slot.
                        for (int j = 0; j < prop->data.slotCrafter.slotCount; j++)
                        {
                            if(prop->data.slotCrafter.getInput(j) && !prop->data.slotCrafter.getOutput(j))
                            {
                                prop->data.slotCrafter.setInput(j, false);
                                prop->data.slotCrafter.setOutput(j, true);
                                prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
                                break;
                            }
                        }
                        
                        prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
                    }
                    break;
                case PropPrototypeId.Consolidator:
                    // This counts satisfied input nodes, up to the three the prototype defines.
                    int connectionCount = 0;
                    for(int j=0;j<prop->nodeCount;j++)
                    {
                        if (world.get(prop->getNode(j))->satisfied)
                            connectionCount++;
                    }

                    // The delay is recomputed only when this count changes, and a recompute
                    // restarts the timer from the current tick. Setting connectionCount to -1
                    // elsewhere forces that recompute on the next tick.
                    if(prop->data.itemMaker.connectionCount != connectionCount)
                    {
                        if(connectionCount == 0)
                            prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                        else
                        {
                            // 1800 / connectionCount is integer division done before the 0.8
                            // factor. One connection gives 1440 ticks, two give 720 and three give
                            // 480. An upgraded slot 0 scales by 0.8 again, so three connections
                            // give 384.
                            int delay = (int)((1800 / connectionCount) * 0.8f);
                            if (prop->getUpgraded(0))
                                delay = (int)(delay * 0.8f);
                            prop->data.itemMaker.nextMakeTick = (ulong)delay + world.data.currentTick;
                        }
                        prop->data.itemMaker.connectionCount = connectionCount;
                    }
                    // This is never true while nextMakeTick is ulong.MaxValue. On completion one
                    // item is stored, capped at maxStored, and the -1 makes the next tick start a
                    // fresh cycle from that tick.
                    if (world.data.currentTick >= prop->data.itemMaker.nextMakeTick)
                    {
                        prop->data.itemMaker.storedCount++;
                        prop->data.itemMaker.storedCount = System.Math.Min(prop->data.itemMaker.storedCount, prop->data.itemMaker.maxStored);
                        prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                        prop->data.itemMaker.connectionCount = -1;
                    }
                    break;
                case PropPrototypeId.ResearchNode:
                    // Research counts as done only when upgrade slot 0 is set and every typed
                    // Input point on node 0 is satisfied. Points whose static type is None are
                    // ignored.
                    bool isResearched = prop->getUpgraded(0);
                    var node = world.get(prop->getNode(0));
                    for(int j =0;j<node->connectionPointCount;j++)
                    {
                        var point = world.get(node->getConnectionPoint(j));
                        if(point->connectionType == ConnectionPointType.Input 
                        && point->staticItemType != FluidPrototypeId.None
                        && !point->satisfied)
                        {
                            isResearched = false;
                            break;
                        }
                    }
                    world.data.researchData.setUnlocked(prop->data.researchNode.researchId, isResearched);

                    // hasEverUnlockedPipes is set here but not cleared, so it stays true if the
                    // research later relocks.
                    if(isResearched && prop->data.researchNode.researchId == ResearchId.Pipes)
                        world.data.goalData.hasEverUnlockedPipes = true;
                    break;
            }
        }

        // Per-second amounts are applied once every 60 ticks.
        if(world.data.currentTick % 60 == 0)
        {
            double lifeSupportDecay = calculateLifeSupportDecayPerSecond(world);
            world.data.goalData.lifeSupportPointsRemaining -= lifeSupportDecay;
        }

        // Research points accrue only while no substrate waits to be claimed. Once points reach
        // the next threshold, the total exceeds substratesClaimed, and income pauses until a claim
        // raises substratesClaimed.
        if(world.data.currentTick % 60 == 0
        && world.data.goalData.substratesClaimed >= getTotalSubstratesAtCurrentResearchLevel(world))
        {
            world.data.goalData.researchPointsProduced += calculateResearchPointsProducedPerSecond(world);
        }
    }

    public static double calculateLifeSupportSecondsRemaining(World world)
    {
        // This divides the remaining points by the per-second decay. With no LifeSupport goal the
        // decay is 0, so a positive point total gives infinity.
        return world.data.goalData.lifeSupportPointsRemaining / calculateLifeSupportDecayPerSecond(world);
    }

    public static unsafe double calculateLifeSupportDecayPerSecond(World world)
    {
        Prop* lifeSupportProp = null;
        // This takes the first LifeSupport in world.goals, so it relies on
        // recalculateGoalAssignments having filled that list.
        for(int i = 0; i < world.goals.Count; i++)
        {
            var prop = world.tryGet(world.goals[i]);
            if(prop != null && prop->prototypeId == PropPrototypeId.LifeSupport)
            {
                lifeSupportProp = prop;
                break;
            }
        }

        // if lifeSupportProp is null, there is no LifeSupport in the world
        if(lifeSupportProp == null)
            return 0;

        // Juice is capped at 1,000,000 and scaled to a share from 0 to 1, which blends two
        // lifetimes in seconds.
        double percentHighRefinedJuice = (double)System.Math.Min(calculateGoalJuicePerSecond(world, lifeSupportProp->getHandleToSelf()), 1000000) / 1000000;

        double secondsForAllHighRefinedJuice = 6.3072e9;
        double secondsForAllRefinedJuice = 172800d; // 48 hours
        // Decay is 172800 over the blended lifetime. With only the base juice of 1, the share is
        // 0.000001, averageSeconds is about 179107 and decay is about 0.965 points per second. At
        // 1,000,000 juice, decay falls to about 0.0000274.
        double averageSeconds = secondsForAllRefinedJuice * (1d - percentHighRefinedJuice) + secondsForAllHighRefinedJuice * percentHighRefinedJuice;
        return secondsForAllRefinedJuice / averageSeconds;
    }

    public static unsafe void recalculateGoalAssignments(World world)
    {
        // Both collections are rebuilt from scratch, so removed props drop out and goals follow
        // slab order.
        world.goals.Clear();
        world.goalSinkToGoalMap.Clear();

        // get all goal consumers
        for(int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if(!prop->slabHeader.allocated)
                continue;
            
            if(prop->prototypeId == PropPrototypeId.SubstrateMaker 
            || prop->prototypeId == PropPrototypeId.MachineMaker
            || prop->prototypeId == PropPrototypeId.LifeSupport)
            {
                world.goals.Add(prop->getHandleToSelf());
            }
        }

        // if a goal sink exists, assign it to the closest goal consumer to it
        for(int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if(!prop->slabHeader.allocated || prop->prototypeId != PropPrototypeId.EndGoalSink)
                continue;

            // loop through all goal consumers
            var nearestDistance = double.MaxValue;
            PropHandle nearestGoalHandle = PropHandle.Null;
            foreach(var goalHandle in world.goals)
            {
                var goal = world.get(goalHandle);
                // Squared distance is enough for comparing. On a tie, the strict < keeps the goal
                // that comes earlier in slab order.
                double distance = ((Vector3)(goal->position - prop->position)).sqrMagnitude;
                if(distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearestGoalHandle = goalHandle;
                }
            }

            // With no goals, the sink is left unmapped.
            if(nearestGoalHandle != PropHandle.Null)
                world.goalSinkToGoalMap[prop->getHandleToSelf()] = nearestGoalHandle;
        }
    }

    public static unsafe long calculateResearchPointsProducedPerSecond(World world)
    {
        // Research income is the goal juice of the first SubstrateMaker in world.goals.
        PropHandle goalConsumer = PropHandle.Null;
        for(int j = 0; j < world.goals.Count; j++)
        {
            var goalProp = world.tryGet(world.goals[j]);
            if(goalProp != null && goalProp->prototypeId == PropPrototypeId.SubstrateMaker)
            {
                goalConsumer = world.goals[j];
                break;
            }
        }
        // If no SubstrateMaker exists, goalConsumer stays Null, no sink is mapped to it, and only
        // the base of 1 is produced.
        return calculateGoalJuicePerSecond(world, goalConsumer);
    }

    /// <summary>
    /// The sum starts at 1. For each sink mapped to goalConsumer, every satisfied node adds the
    /// Constants.goalSinkNodeValues entry for its first connection point's static type, doubled
    /// once for each of upgrade slots 0 and 1 that is set. Example: a satisfied node worth 5 on a
    /// sink with both upgrades adds 20, giving 21.
    /// </summary>
    public static unsafe long calculateGoalJuicePerSecond(World world, PropHandle goalConsumer)
    {
        long totalGoalJuice = 1; // normal refined juice gets 1
        foreach(var sinkEntry in world.goalSinkToGoalMap)
        {
            var prop = world.get(sinkEntry.Key);
            if(world.goalSinkToGoalMap[prop->getHandleToSelf()] != goalConsumer)
                continue;

            for (int i=0;i<prop->nodeCount;i++)
            {
                var node = world.get(prop->getNode(i));
                if (node->satisfied)
                {
                    int itemValue = Constants.goalSinkNodeValues[world.get(node->getConnectionPoint(0))->staticItemType];
                    if (prop->getUpgraded(0))
                        itemValue *= 2;
                    if (prop->getUpgraded(1))
                        itemValue *= 2;
                    totalGoalJuice += itemValue;
                }
            }
        }
        return totalGoalJuice;
    }


    /// <summary>
    /// Whether an output point delivers depends on the owner's type. BioVat and NanitePress Spark
    /// outputs need a satisfied Spark input on the same node. SourceMulti point 0 always delivers,
    /// and point k needs upgrade slot k - 1. A ResearchNode output follows the unlock that update
    /// wrote. Anything else, including a node whose owner tryGet cannot find, falls back to
    /// node-&gt;satisfied.
    /// </summary>
    public static unsafe bool outputPointSatisfied(World world, Node* node, ConnectionPoint* point)
    {
        var owner = world.tryGet(node->owner);
        switch (owner != null ? owner->prototypeId : PropPrototypeId.None)
        {
            case PropPrototypeId.BioVat:
            case PropPrototypeId.NanitePress:
                if (point->staticItemType == FluidPrototypeId.Spark)
                    return hasConnectedSparkInput(world, node);
                
                break;
            case PropPrototypeId.SourceMulti:
                if(point->indexInOwner == 0)
                    return true;
                return owner->getUpgraded(point->indexInOwner - 1);
            case PropPrototypeId.ResearchNode:
                return world.data.researchData.getUnlocked(owner->data.researchNode.researchId);
        }
        return node->satisfied;
    }

    /// <summary>
    /// Returns true once any point on the node is a satisfied Spark Input. A node with no points
    /// gives false.
    /// </summary>
    static unsafe bool hasConnectedSparkInput(World world, Node* node)
    {
        for(int i = 0; i < node->connectionPointCount; i++)
        {
            var point = world.get(node->getConnectionPoint(i));
            if(point->satisfied 
            && point->connectionType == ConnectionPointType.Input
            && point->staticItemType == FluidPrototypeId.Spark)
                return true;
        }
        return false;
    }

    /// <summary>
    /// index must be a valid position in the prototype's upgradeSlots. Setting an unset slot uses
    /// up one of its itemType from inventory, or nothing when itemType is None; clearing a set slot
    /// refunds that item. A request for the current state does nothing.
    /// </summary>
    public static unsafe void trySetUpgradeSlot(World world, Prop* prop, int index, bool upgraded)
    {
        var upgradeSlotPrototype = PropPrototypes.instance[prop->prototypeId].upgradeSlots[index];
        var itemType = upgradeSlotPrototype.itemType;
        if(upgraded && !prop->getUpgraded(index))
        {
            if(world.data.inventory.getCount(itemType) > 0 
            || itemType == InventoryItemPrototypeId.None)
            {
                prop->setUpgraded(index, true);
                if(itemType != InventoryItemPrototypeId.None)
                    world.data.inventory.adjustCount(itemType, -1);
                world.data.dirty = true;
                
                switch(prop->prototypeId)
                {
                    case PropPrototypeId.OverheadLocker:
                    case PropPrototypeId.LootablePanel:
                        // This starts the flag's expiry clock: update clears slot 0 once
                        // currentTick passes this value by 3600.
                        prop->data.refreshable.lastOpened = world.data.currentTick + 3600;
                        break;
                    case PropPrototypeId.Consolidator:
                        // The cap rises at once with the upgrade.
                        prop->data.itemMaker.maxStored = 300;
                        prop->data.itemMaker.connectionCount = -1; // setting this to -1 forces it to recalculate delay ticks as soon as the game ticks
                        break;
                }
            }
        }
        else if(!upgraded && prop->getUpgraded(index))
        {
            prop->setUpgraded(index, false);
            if(itemType != InventoryItemPrototypeId.None)
                world.data.inventory.adjustCount(itemType, 1);
            world.data.dirty = true;
            switch(prop->prototypeId)
            {
                case PropPrototypeId.OverheadLocker:
                case PropPrototypeId.LootablePanel:
                    // ulong.MaxValue marks no expiry as pending for a rack whose flag is now
                    // clear.
                    prop->data.refreshable.lastOpened = ulong.MaxValue;
                    break;
                case PropPrototypeId.Consolidator:
                    // Stored items are paid out before the cap drops back to 100, so a stock above
                    // 100 goes to the inventory.
                    tryCollectItems(world, prop);
                    prop->data.itemMaker.maxStored = 100;
                    prop->data.itemMaker.connectionCount = -1;
                    break;
            }
        }
    }

    /// <summary>
    /// Buys one item for its recipe cost in Obtainium. Nothing happens for a null prototype or when
    /// the Obtainium is short.
    /// </summary>
    public static void tryBuyItem(World world, InventoryItemPrototypeId itemId)
    {
        var prototype = InventoryItemPrototypes.instance[itemId];
        if (prototype == null)
            return;

        if (world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium) >= prototype.recipe.cost)
        {
            world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, prototype.recipe.cost * -1);
            world.data.inventory.adjustCount(itemId, 1);
        }
    }
    
    /// <summary>
    /// Each slot input costs a flat 20 Obtainium and is refunded in full when removed. Setting a
    /// slot that already has input, or clearing an empty one, does nothing. Once a craft has turned
    /// the input into output, there is no input left to refund.
    /// </summary>
    public static unsafe void trySetSlotCrafterInput(World world, Prop* prop, int slotIndex, bool value)
    {
        int cost = 20;
        var itemId = InventoryItemPrototypeId.Obtainium;

        if (value)
        {
            if (prop->data.slotCrafter.getInput(slotIndex))
                return;

            if (world.data.inventory.getCount(itemId) >= cost)
            {
                world.data.inventory.adjustCount(itemId, -cost);
                prop->data.slotCrafter.setInput(slotIndex, true);
            }
        }
        else
        {
            if (!prop->data.slotCrafter.getInput(slotIndex))
                return;
            world.data.inventory.adjustCount(itemId, cost);
            prop->data.slotCrafter.setInput(slotIndex, false);
        }
    }
    
    /// <summary>
    /// Pays one HackSpike for a slot holding finished output and empties that output, so update can
    /// use the slot again once new input is set.
    /// </summary>
    public static unsafe void tryCollectSlotCrafterOutput(World world, Prop* prop, int slotIndex)
    {
        var itemId = InventoryItemPrototypeId.HackSpike;
        int productionCount = 1;

        if (!prop->data.slotCrafter.getOutput(slotIndex))
            return;
        
        world.data.inventory.adjustCount(itemId, productionCount);
        prop->data.slotCrafter.setOutput(slotIndex, false);
    }

    /// <summary>
    /// The output spot is full while the last machine made is still found at the maker's exact
    /// position and rotation. Moving or rotating that machine, or tryGet no longer finding it,
    /// frees the spot.
    /// </summary>
    public static unsafe bool IsMakerOutputFull(World world, Prop* machineMaker)
    {
        var lastMachine = world.tryGet(machineMaker->data.machineMaker.lastMachineCreated);
        return lastMachine != null 
            && lastMachine->position == machineMaker->position
            && lastMachine->eulerRotation == machineMaker->eulerRotation;
    }

    /// <summary>
    /// All checks run before anything changes: full juice, a free output spot, and enough Obtainium
    /// for the target's craftCost. Only then is a prop allocated at the maker's pose, set up,
    /// recorded and paid for.
    /// </summary>
    public static unsafe void tryBuyMachine(World world, PropPrototypeId machineId, Prop* machineMaker)
    {
        if(machineMaker->data.machineMaker.storedGoalJuice < Constants.machineMakerGoalJuiceNeeded)
            return;
        if(IsMakerOutputFull(world, machineMaker))
            return;

        int cost = PropPrototypes.instance[machineId].craftCost;
        if (cost > world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium))
            return;

        var craft = world.get(world.props.allocate());
        craft->prototypeId = machineId;
        craft->position = machineMaker->position;
        craft->eulerRotation = machineMaker->eulerRotation;
        PropLogic.setupProp(world, craft);
        // Recording the new machine makes IsMakerOutputFull true until it is moved or gone.
        machineMaker->data.machineMaker.lastMachineCreated = craft->getHandleToSelf();

        machineMaker->data.machineMaker.storedGoalJuice -= Constants.machineMakerGoalJuiceNeeded;
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, -cost);
        world.data.goalData.machinesMade++;
    }

    /// <summary>
    /// A rack hands out one stored unit per call, worth amountPerPull of givenItem. A Consolidator
    /// pays out its whole stock as Obtainium and restarts its timer. An empty stock or any other
    /// type does nothing.
    /// </summary>
    public static unsafe void tryCollectItems(World world, Prop* prop)
    {
        switch(prop->prototypeId)
        {
            case PropPrototypeId.ToolRack:
            case PropPrototypeId.OverheadLocker:
            case PropPrototypeId.OxyRack:
            case PropPrototypeId.LootablePanel:
            case PropPrototypeId.CanisterRack:
                if (prop->data.refreshable.storedAmount == 0)
                    break;
                
                world.data.inventory.adjustCount(prop->data.refreshable.givenItem, prop->data.refreshable.amountPerPull);
                prop->data.refreshable.storedAmount--;

                // Clearing the schedule lets update set a fresh, full-length wait on the next
                // tick.
                prop->data.refreshable.nextRefreshTick = ulong.MaxValue;
                prop->data.refreshable.lastOpened = world.data.currentTick + 3600;

                break;
            case PropPrototypeId.Consolidator:
                if (prop->data.itemMaker.storedCount == 0)
                    break;
                world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, prop->data.itemMaker.storedCount);
                prop->data.itemMaker.storedCount = 0;
                prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                prop->data.itemMaker.connectionCount = -1;
                break;

        }
    }

    /// <summary>
    /// Credits amount times the item's stackMod; for example, amount 3 with stackMod 10 adds 30.
    /// </summary>
    public static unsafe void CollectCollectable(World world, Prop* prop)
    {
        var item = prop->data.collectable.givenItem;
        world.data.inventory.adjustCount(item, InventoryItemPrototypes.instance[item].stackMod * prop->data.collectable.amount);
    }

    /// <summary>
    /// Returns true when the disintegration happened and its rewards were paid. It returns false
    /// for other prop types or when a needed item or charge is missing.
    /// </summary>
    public static unsafe bool tryDisintegrateJunk(World world, Prop* prop)
    {
        switch(prop->prototypeId)
        {
            case PropPrototypeId.JunkObject:
                if (prop->data.junk.neededItem == InventoryItemPrototypeId.None)
                {
                    // Only item ids above None are given, so a junk object can carry a cost with
                    // no reward.
                    if(prop->data.junk.givenItem > InventoryItemPrototypeId.None)
                        world.data.inventory.adjustCount(prop->data.junk.givenItem, 1);
                    return true;
                }
                else if (world.data.inventory.getCount(prop->data.junk.neededItem) > 0)
                {
                    world.data.inventory.adjustCount(prop->data.junk.neededItem, -1);
                    if(prop->data.junk.givenItem > InventoryItemPrototypeId.None)
                        world.data.inventory.adjustCount(prop->data.junk.givenItem, 1);
                    return true;
                }
                break;
            case PropPrototypeId.ToolRack:
            case PropPrototypeId.OverheadLocker:
            case PropPrototypeId.OxyRack:
            case PropPrototypeId.LootablePanel:
            case PropPrototypeId.CanisterRack:
                // tryCollectItems decrements storedAmount, so pulls go on until the stock is
                // drained. The Obtainium and SourceSmall spawn below always follow.
                while(prop->data.refreshable.storedAmount > 0)
                {
                    tryCollectItems(world, prop);
                }

                // After its stock is paid out, the rack yields a flat 30 Obtainium and leaves a
                // SourceSmall at its position and rotation.
                world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 30);

                var source = world.get(world.props.allocate());
                source->prototypeId = PropPrototypeId.SourceSmall;
                source->position = prop->position;
                source->eulerRotation = prop->eulerRotation;
                setupProp(world, source);

                return true;
            case PropPrototypeId.BoxCrate:
            case PropPrototypeId.Locker:
                // Costs one DisintegratorCharge and pays 60 Obtainium.
                if(world.data.inventory.getCount(InventoryItemPrototypeId.DisintegratorCharge) > 0)
                {
                    world.data.inventory.adjustCount(InventoryItemPrototypeId.DisintegratorCharge, -1);
                    world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 60);
                    return true;
                }
                break;
        }
        return false;

    }

    /// <summary>
    /// Clamps substrateCount into the table: negative counts read the first entry, and counts past
    /// the end read the last.
    /// </summary>
    public static long getResearchPointsRequired(int substrateCount)
    {
        if(substrateCount > Constants.substrateCosts.Length - 1)
            return Constants.substrateCosts.Last();
        else if(substrateCount < 0)
            return Constants.substrateCosts.First();
        return Constants.substrateCosts[substrateCount];
    }

    public static long getResearchPointsRequiredForNextSubstrate(World world)
    {
        return getResearchPointsRequired(world.data.goalData.substratesClaimed);
    }

    public static int getTotalSubstratesAtCurrentResearchLevel(World world)
    {
        return getTotalSubstratesAtResearchLevel(world.data.goalData.researchPointsProduced);
    }

    /// <summary>
    /// This is the number of thresholds reached but not yet claimed. update pauses research income
    /// while it is positive.
    /// </summary>
    public static int getAvailableSubstrates(World world)
    {
        return getTotalSubstratesAtCurrentResearchLevel(world) - world.data.goalData.substratesClaimed;
    }

    /// <summary>
    /// Points still needed divided by the current income, which includes the base 1 from
    /// calculateGoalJuicePerSecond. The result is negative once the points are past the threshold.
    /// </summary>
    public static double GetSecondsUntilNextSubstrate(World world)
    {
        var nextTotal = getResearchPointsRequired(world.data.goalData.substratesClaimed);
        var currentPoints = world.data.goalData.researchPointsProduced;
        
        var delta = nextTotal - currentPoints;
        
        var rate = calculateResearchPointsProducedPerSecond(world);
        
        return (double)delta / rate;
    }

    /// <summary>
    /// Returns 0 once the maker is full; otherwise it is the juice still needed over the juice this
    /// maker gets per second.
    /// </summary>
    public static unsafe double getSecondsUntilNextMachine(World world, Prop* machineMaker)
    {
        var delta = Constants.machineMakerGoalJuiceNeeded - machineMaker->data.machineMaker.storedGoalJuice;
        var rate = calculateGoalJuicePerSecond(world, machineMaker->getHandleToSelf());
        
        return (double)delta / rate;
    }

    public static float GetNextSubstrateCompletion(World world)
    {
        long nextTotal = getResearchPointsRequired(world.data.goalData.substratesClaimed);
        // Example: with thresholds 100, 300 and 600, one substrate claimed and 200 points, next is
        // 300 and previous is 100. That gives (200 - 100) / (300 - 100) = 0.5.
        long currentTotal = world.data.goalData.substratesClaimed > 0 ? getResearchPointsRequired(world.data.goalData.substratesClaimed - 1) : 0;
        
        var value = world.data.goalData.researchPointsProduced - currentTotal;
        var total = nextTotal - currentTotal;

        // Progress between the previous threshold (0 before the first substrate) and the next,
        // clamped at the table's end, where both are equal and the result is NaN or infinity.
        return (float)value / total;
    }

    /// <summary>
    /// Example: with thresholds 100, 300 and 600, 350 points returns 2 and 700 points returns 3.
    /// </summary>
    public static int getTotalSubstratesAtResearchLevel( long points )
    {
        int i = 0;
        while(i < Constants.substrateCosts.Length)
        {
            // Counts the thresholds reached from index 0; past the table's end the count is the
            // table's length.
            if(points < getResearchPointsRequired(i))
                return i;

            i++;
        }
        return i;
    }
}
