/*
 * Builds small worlds through the game's own PropLogic and NodeLogic and checks their rules by
 * ticking and reading state. The network and save tests share addProp, point, pipeSource and tick.
 * A prop is allocated and set up; its connection points are reached through node handle, then
 * point handle; an input is fed by linking it to a fresh typed source; and time passes only
 * through World.update. Each test starts a new World, so ticks and inventory begin from that
 * world's defaults.
 */
using UnityEngine;
using static Tests;

/// <summary>
/// The rules as the game joins them: props set up by PropLogic in a World that ticks NodeLogic and
/// PropLogic.
/// </summary>
public static unsafe class TestsRules
{
    /// <summary>
    /// Allocates a prop slot and writes prototypeId and position before PropLogic.setupProp runs,
    /// so setup sees both.
    /// </summary>
    public static Prop* addProp(World world, PropPrototypeId id, Vector3 position = default)
    {
        Prop* prop = world.get(world.props.allocate());
        prop->prototypeId = id;
        prop->position = position;
        PropLogic.setupProp(world, prop);
        return prop;
    }

    /// <summary>
    /// Resolves the prop's node by index, then that node's connection point by index, and returns a
    /// pointer to the point.
    /// </summary>
    public static ConnectionPoint* point(World world, Prop* prop, int node, int index)
    {
        return world.get(world.get(prop->getNode(node))->getConnectionPoint(index));
    }

    /// <summary>
    /// A SourceSingle giving the item type, piped into the prop's node input.
    /// </summary>
    public static Prop* pipeSource(World world, Prop* consumer, int node, FluidPrototypeId type = FluidPrototypeId.Spark)
    {
        // The source sits 50 units off along x, away from the props the tests place near the
        // origin.
        Prop* source = addProp(world, PropPrototypeId.SourceSingle, new Vector3(-50, 0, 0));
        point(world, source, 0, 0)->setStaticItemType(world, type);
        // Only the consumer's input stores the link, as the source point's handle, so a second
        // call for the same input replaces the earlier feed.
        point(world, consumer, node, 0)->pipeLink = world.get(source->getNode(0))->getConnectionPoint(0);
        return source;
    }

    public static void tick(World world, int count)
    {
        // Each update is one tick; a count of zero or less does nothing.
        for (int i = 0; i < count; i++)
            world.update();
    }

    public static void testRacks()
    {
        var world = new World();
        Prop* rack = addProp(world, PropPrototypeId.ToolRack);
        // With nextRefreshTick at ulong.MaxValue, no refill is pending when the test starts.
        rack->data.refreshable = new RefreshableData() { maxAmount = 3, storedAmount = 3, amountPerPull = 2, givenItem = InventoryItemPrototypeId.HackSpike, nextRefreshTick = ulong.MaxValue };
        tick(world, 1);
        PropLogic.tryCollectItems(world, rack);
        // The checks show that a pull takes one from storedAmount, 3 to 2, while giving
        // amountPerPull, 2, HackSpikes.
        checkEqual(2, world.data.inventory.getCount(InventoryItemPrototypeId.HackSpike), "pulled");
        checkEqual(2, rack->data.refreshable.storedAmount, "stored after pull");
        // refill: half an hour a pulled item, counted from the tick after the pull
        tick(world, 3600);
        // After 3600 ticks the refill is still one tick away; the 3601st tick brings storedAmount
        // back to its maximum of 3.
        checkEqual(2, rack->data.refreshable.storedAmount, "before refill");
        tick(world, 1);
        checkEqual(3, rack->data.refreshable.storedAmount, "refilled");

        // slot 0 locks the rack out of refilling until an hour after it was last opened
        PropLogic.tryCollectItems(world, rack);
        // The pull just before leaves 2 stored and 4 HackSpikes held. Setting slot 0 on a rack
        // takes one HackSpike, as testInventoryRules shows, so the lock can be bought here.
        PropLogic.trySetUpgradeSlot(world, rack, 0, true);
        check(rack->getUpgraded(0), "locked");
        // Nothing refills for 7200 ticks; on the 7201st the lock lifts itself and lastOpened goes
        // to ulong.MaxValue.
        tick(world, 7200);
        checkEqual(2, rack->data.refreshable.storedAmount, "no refill while locked");
        check(rack->getUpgraded(0), "still locked");
        tick(world, 1);
        check(!rack->getUpgraded(0), "lockout timed out");
        checkEqual(ulong.MaxValue, rack->data.refreshable.lastOpened, "lastOpened parked");
    }

    public static void testConsolidator()
    {
        var world = new World();
        Prop* consolidator = addProp(world, PropPrototypeId.Consolidator);
        pipeSource(world, consolidator, 0);
        pipeSource(world, consolidator, 1);
        // the pipes carry on the second tick; two nodes give (1800 / 2) * 0.8 = 720 ticks
        tick(world, 2);
        // Read once feeding has begun: the next item lands exactly 720 ticks later, and 719 ticks
        // leave the count unchanged.
        int stored = consolidator->data.itemMaker.storedCount;
        tick(world, 719);
        checkEqual(stored, consolidator->data.itemMaker.storedCount, "before delay");
        tick(world, 1);
        checkEqual(stored + 1, consolidator->data.itemMaker.storedCount, "after delay");

        // The count is set straight to the cap; 721 ticks span a full 720-tick cycle, so a make
        // would have happened if the cap allowed it.
        consolidator->data.itemMaker.storedCount = 100;
        tick(world, 721);
        checkEqual(100, consolidator->data.itemMaker.storedCount, "capped at 100");

        // Slot 0 on a Consolidator needs no item. It raises maxStored to 300 and shortens the
        // cycle to 576 ticks, 720 × 0.8.
        PropLogic.trySetUpgradeSlot(world, consolidator, 0, true);
        checkEqual(300, consolidator->data.itemMaker.maxStored, "upgraded cap");
        tick(world, 576);
        checkEqual(100, consolidator->data.itemMaker.storedCount, "upgraded delay not yet");
        tick(world, 1);
        checkEqual(101, consolidator->data.itemMaker.storedCount, "upgraded delay 576");

        // Collecting pays one Obtainium per stored item, 101 here, empties the store and parks
        // nextMakeTick at ulong.MaxValue.
        PropLogic.tryCollectItems(world, consolidator);
        checkEqual(101, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium), "paid out");
        checkEqual(0, consolidator->data.itemMaker.storedCount, "reset");
        checkEqual(ulong.MaxValue, consolidator->data.itemMaker.nextMakeTick, "timer reset");
    }

    public static void testTransmuter()
    {
        var world = new World();
        Prop* transmuter = addProp(world, PropPrototypeId.Transmuter);
        pipeSource(world, transmuter, 0);
        // The pipe needs a tick to carry, and the craft takes 300 more, so 301 ticks are too few
        // and 302 are enough; crafting turns slot 0's input into its output.
        tick(world, 301);
        check(!transmuter->data.slotCrafter.getOutput(0), "not before 300 ticks");
        tick(world, 1);
        check(transmuter->data.slotCrafter.getOutput(0) && !transmuter->data.slotCrafter.getInput(0), "crafted");

        // The first attempt fails with no Obtainium, since an input costs 20; after 20 are added,
        // the second attempt succeeds.
        PropLogic.trySetSlotCrafterInput(world, transmuter, 2, true);
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 20);
        PropLogic.trySetSlotCrafterInput(world, transmuter, 2, true);
        tick(world, 2);
        check(transmuter->data.slotCrafter.nextMakeTick != ulong.MaxValue, "armed");
        // Dropping the feed unsatisfies the input, and the next tick cancels the armed timer back
        // to ulong.MaxValue; the 400 further ticks then craft nothing in slot 2.
        point(world, transmuter, 0, 0)->pipeLink = ConnectionPointHandle.Null;
        tick(world, 1);
        checkEqual(ulong.MaxValue, transmuter->data.slotCrafter.nextMakeTick, "cancelled");
        tick(world, 400);
        check(!transmuter->data.slotCrafter.getOutput(2), "no craft while unsatisfied");

        // slot 0's output waits to be collected: its new input waits too, and slot 2 is crafted
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 20);
        // Slot 0's input can be bought again while its output is still held, and re-piping the
        // feed arms the crafter again.
        PropLogic.trySetSlotCrafterInput(world, transmuter, 0, true);
        pipeSource(world, transmuter, 0);
        tick(world, 302);
        check(transmuter->data.slotCrafter.getInput(0) && transmuter->data.slotCrafter.getOutput(2), "slot without output crafted");
    }

    public static void testResearchNode()
    {
        var world = new World();
        Prop* research = addProp(world, PropPrototypeId.ResearchNode);
        // researchId is written directly, and unlocking happens on a tick, so each change here is
        // followed by a tick before the check.
        research->data.researchNode.researchId = ResearchId.Pipes;
        tick(world, 1);
        check(!world.data.researchData.getUnlocked(ResearchId.Pipes), "locked until slot 0");
        check(world.data.researchData.getUnlocked(ResearchId.Base), "base always");
        // setUpgraded bypasses trySetUpgradeSlot, so no item is needed.
        research->setUpgraded(0, true);
        tick(world, 1);
        check(world.data.researchData.getUnlocked(ResearchId.Pipes), "unlocked");
        check(world.data.goalData.hasEverUnlockedPipes, "pipes ever unlocked");

        // Typing the input Plasma with nothing piped leaves it unsatisfied, which relocks Pipes on
        // the next tick without clearing hasEverUnlockedPipes.
        point(world, research, 0, 0)->setStaticItemType(world, FluidPrototypeId.Plasma);
        tick(world, 1);
        check(!world.data.researchData.getUnlocked(ResearchId.Pipes), "unsatisfied typed input locks");
        check(world.data.goalData.hasEverUnlockedPipes, "ever stays");
    }

    public static void testGoals()
    {
        var world = new World();
        // The sink is at the origin, the SubstrateMaker 5 units away and the LifeSupport 50 away,
        // so the map must pick the SubstrateMaker as nearest.
        Prop* sink = addProp(world, PropPrototypeId.EndGoalSink, new Vector3(0, 0, 0));
        Prop* substrateMaker = addProp(world, PropPrototypeId.SubstrateMaker, new Vector3(5, 0, 0));
        Prop* lifeSupport = addProp(world, PropPrototypeId.LifeSupport, new Vector3(50, 0, 0));
        point(world, sink, 0, 0)->setStaticItemType(world, FluidPrototypeId.Plasma);
        // The sink's input is typed Plasma and fed Plasma, which supplies the plasma share of the
        // research rate.
        pipeSource(world, sink, 0, FluidPrototypeId.Plasma);
        tick(world, 2);
        check(world.goalSinkToGoalMap[sink->getHandleToSelf()] == substrateMaker->getHandleToSelf(), "nearest consumer");
        checkEqual(5L, PropLogic.calculateResearchPointsProducedPerSecond(world), "base 1 + plasma 4");
        checkEqual(1L, PropLogic.calculateGoalJuicePerSecond(world, lifeSupport->getHandleToSelf()), "life support base");
        sink->setUpgraded(0, true);
        // The base 1 is not scaled: one upgrade gives 1 + 4 × 2 = 9, and two give 1 + 4 × 4 = 17.
        checkEqual(9L, PropLogic.calculateResearchPointsProducedPerSecond(world), "one upgrade doubles");
        sink->setUpgraded(1, true);
        checkEqual(17L, PropLogic.calculateResearchPointsProducedPerSecond(world), "two upgrades quadruple");

        // decay one point a second; research accrues until a substrate waits to be claimed
        world.data.goalData.researchPointsProduced = 590;
        // With the two earlier ticks this makes 60 ticks. By then one second's decay is gone from
        // 172800, and 17 points are added: 590 + 17 = 607.
        tick(world, 58);
        checkEqual(172800 - PropLogic.calculateLifeSupportDecayPerSecond(world), world.data.goalData.lifeSupportPointsRemaining, "life support decay");
        checkEqual(607L, world.data.goalData.researchPointsProduced, "accrued");
        // 607 reaches the first substrate cost, so with none claimed one substrate waits and no
        // points accrue during these 120 ticks.
        tick(world, 120);
        checkEqual(607L, world.data.goalData.researchPointsProduced, "stopped at an unclaimed substrate");
        checkEqual(1, PropLogic.getAvailableSubstrates(world), "one available");
        world.data.goalData.substratesClaimed = 1;
        // After the claim, 60 ticks add another 17: 607 + 17 = 624.
        tick(world, 60);
        checkEqual(624L, world.data.goalData.researchPointsProduced, "claiming resumes");

        // A research level past every cost counts all substrates, so the total equals the length
        // of substrateCosts.
        checkEqual(Constants.substrateCosts.Length, PropLogic.getTotalSubstratesAtResearchLevel(long.MaxValue), "past the last cost");
        world.data.goalData.substratesClaimed = 0;
        world.data.goalData.researchPointsProduced = Constants.substrateCosts[0] / 2;
        // With none claimed, half of the first cost gives half completion.
        checkEqual(0.5f, PropLogic.GetNextSubstrateCompletion(world), "completion from 0");
    }

    public static void testInventoryRules()
    {
        var world = new World();
        Prop* rack = addProp(world, PropPrototypeId.ToolRack);
        PropLogic.trySetUpgradeSlot(world, rack, 0, true);
        // With no HackSpike held, the rack's slot 0 stays off; with one, the item is taken, and
        // turning the slot off gives it back.
        check(!rack->getUpgraded(0), "no item, no upgrade");
        world.data.inventory.adjustCount(InventoryItemPrototypeId.HackSpike, 1);
        PropLogic.trySetUpgradeSlot(world, rack, 0, true);
        check(rack->getUpgraded(0) && world.data.inventory.getCount(InventoryItemPrototypeId.HackSpike) == 0, "item taken");
        PropLogic.trySetUpgradeSlot(world, rack, 0, false);
        check(!rack->getUpgraded(0) && world.data.inventory.getCount(InventoryItemPrototypeId.HackSpike) == 1, "item given back");
        Prop* consolidator = addProp(world, PropPrototypeId.Consolidator);
        PropLogic.trySetUpgradeSlot(world, consolidator, 0, true);
        check(consolidator->getUpgraded(0), "None is free");

        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 25);
        // A HackSpike costs 20: the first buy takes 25 down to 5, the second is refused with 5
        // left, and buying None changes nothing.
        PropLogic.tryBuyItem(world, InventoryItemPrototypeId.HackSpike);
        PropLogic.tryBuyItem(world, InventoryItemPrototypeId.HackSpike);
        PropLogic.tryBuyItem(world, InventoryItemPrototypeId.None);
        checkEqual(5, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium), "one item bought");
        checkEqual(2, world.data.inventory.getCount(InventoryItemPrototypeId.HackSpike), "bought item");

        Prop* transmuter = addProp(world, PropPrototypeId.Transmuter);
        PropLogic.trySetSlotCrafterInput(world, transmuter, 1, true);
        // Buying the input with 5 Obtainium fails. With 40, repeating the buy charges once, and
        // clearing the input refunds the 20.
        check(!transmuter->data.slotCrafter.getInput(1), "input costs 20");
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 35);
        PropLogic.trySetSlotCrafterInput(world, transmuter, 1, true);
        PropLogic.trySetSlotCrafterInput(world, transmuter, 1, true);
        checkEqual(20, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium), "charged once");
        PropLogic.trySetSlotCrafterInput(world, transmuter, 1, false);
        checkEqual(40, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium), "refunded");
        // Two collects from slot 1 add only one HackSpike, 2 to 3.
        PropLogic.tryCollectSlotCrafterOutput(world, transmuter, 1);
        PropLogic.tryCollectSlotCrafterOutput(world, transmuter, 1);
        checkEqual(3, world.data.inventory.getCount(InventoryItemPrototypeId.HackSpike), "output collected once");

        Prop* collectable = addProp(world, PropPrototypeId.CollectableGeneric);
        collectable->data.collectable = new CollectableData() { givenItem = InventoryItemPrototypeId.Obtainium, amount = 3 };
        // Three units at 10 each add 30 to the 40 held.
        PropLogic.CollectCollectable(world, collectable);
        checkEqual(70, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium), "stackMod 10 a unit");
    }

    public static void testBuyMachine()
    {
        var world = new World();
        Prop* maker = addProp(world, PropPrototypeId.MachineMaker, new Vector3(1, 2, 3));
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 120);
        // A Consolidator costs 50, taking 120 to 70; the machine appears on the maker's position,
        // set up with its 3 nodes.
        PropLogic.tryBuyMachine(world, PropPrototypeId.Consolidator, maker);
        Prop* machine = world.get(maker->data.machineMaker.lastMachineCreated);
        check(machine != null && machine->prototypeId == PropPrototypeId.Consolidator && machine->position == maker->position, "machine made on the maker");
        checkEqual(3, machine->nodeCount, "set up");
        checkEqual(70, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium), "cost paid");
        checkEqual(0L, maker->data.machineMaker.storedGoalJuice, "juice spent");

        // This buy fails for lack of goal juice. After the juice is refilled, the next buy still
        // fails because the first machine sits on the maker.
        PropLogic.tryBuyMachine(world, PropPrototypeId.Consolidator, maker);
        maker->data.machineMaker.storedGoalJuice = Constants.machineMakerGoalJuiceNeeded;
        PropLogic.tryBuyMachine(world, PropPrototypeId.Consolidator, maker);
        checkEqual(1, world.data.goalData.machinesMade, "no juice, then output full");
        // Moving the machine off frees the output. The Transmuter then costs more than the 70
        // held, and only the Consolidator buy succeeds.
        machine->position = new Vec3f(9, 9, 9);
        PropLogic.tryBuyMachine(world, PropPrototypeId.Transmuter, maker);
        checkEqual(1, world.data.goalData.machinesMade, "too dear");
        PropLogic.tryBuyMachine(world, PropPrototypeId.Consolidator, maker);
        checkEqual(2, world.data.goalData.machinesMade, "output freed");
    }

    public static void testJunk()
    {
        var world = new World();
        Prop* junk = addProp(world, PropPrototypeId.JunkObject);
        junk->data.junk = new JunkData() { neededItem = InventoryItemPrototypeId.HackSpike, givenItem = InventoryItemPrototypeId.LightUnit };
        // JunkObject needs its neededItem in the inventory; disintegrating it spends that item and
        // gives givenItem.
        check(!PropLogic.tryDisintegrateJunk(world, junk), "needs its item");
        world.data.inventory.adjustCount(InventoryItemPrototypeId.HackSpike, 1);
        check(PropLogic.tryDisintegrateJunk(world, junk), "item spent");
        checkEqual(0, world.data.inventory.getCount(InventoryItemPrototypeId.HackSpike), "needed item taken");
        checkEqual(1, world.data.inventory.getCount(InventoryItemPrototypeId.LightUnit), "given");

        Prop* rack = addProp(world, PropPrototypeId.OxyRack, new Vector3(4, 0, 0));
        rack->data.refreshable = new RefreshableData() { maxAmount = 6, storedAmount = 6, amountPerPull = 2, givenItem = InventoryItemPrototypeId.DisintegratorCharge };
        // An OxyRack is emptied completely, 6 stored × 2 per pull = 12 charges, gives 30
        // Obtainium, and a SourceSmall takes its place.
        check(PropLogic.tryDisintegrateJunk(world, rack), "rack disintegrated");
        checkEqual(12, world.data.inventory.getCount(InventoryItemPrototypeId.DisintegratorCharge), "drained fully");
        checkEqual(30, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium), "Obtainium");
        // The most recently allocated slot holds the replacement.
        Prop* source = world.props.slabs.get(world.props.slabs.size - 1);
        check(source->prototypeId == PropPrototypeId.SourceSmall && source->position == rack->position && source->nodeCount == 1, "SourceSmall in its place");

        Prop* crate = addProp(world, PropPrototypeId.BoxCrate);
        // Removing the 12 charges leaves none, so the crate is refused until one is added; it then
        // gives 60 Obtainium, 30 to 90.
        world.data.inventory.adjustCount(InventoryItemPrototypeId.DisintegratorCharge, -12);
        check(!PropLogic.tryDisintegrateJunk(world, crate), "crate needs a charge");
        world.data.inventory.adjustCount(InventoryItemPrototypeId.DisintegratorCharge, 1);
        check(PropLogic.tryDisintegrateJunk(world, crate), "crate");
        checkEqual(90, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium), "crate gives 60");
    }

    public static void testNodeLogic()
    {
        var world = new World();
        Prop* transmuter = addProp(world, PropPrototypeId.Transmuter);
        pipeSource(world, transmuter, 0, FluidPrototypeId.Plasma);
        tick(world, 3);
        // A Plasma source does not satisfy the Transmuter's spark input, and piping a Spark source
        // to the same input replaces the link.
        check(!point(world, transmuter, 0, 0)->satisfied, "wrong item type");
        pipeSource(world, transmuter, 0);
        tick(world, 2);
        check(point(world, transmuter, 0, 0)->satisfied && world.get(transmuter->getNode(0))->satisfied, "linked to a satisfied output");

        Prop* bioVat = addProp(world, PropPrototypeId.BioVat);
        tick(world, 2);
        // With nothing piped to input 0, the BioVat's point 1 and point 2 stay unsatisfied.
        check(!point(world, bioVat, 0, 1)->satisfied, "spark out needs spark in");
        check(!point(world, bioVat, 0, 2)->satisfied, "node unsatisfied");
        pipeSource(world, bioVat, 0);
        tick(world, 2);
        check(point(world, bioVat, 0, 1)->satisfied && point(world, bioVat, 0, 2)->satisfied, "spark in");

        Prop* multi = addProp(world, PropPrototypeId.SourceMulti);
        // Upgrade slot 0 on a SourceMulti satisfies outputs 0 and 1 but not output 2.
        multi->setUpgraded(0, true);
        tick(world, 1);
        check(point(world, multi, 0, 0)->satisfied && point(world, multi, 0, 1)->satisfied && !point(world, multi, 0, 2)->satisfied, "outputs by upgrade");

        Prop* research = addProp(world, PropPrototypeId.ResearchNode);
        research->data.researchNode.researchId = ResearchId.Pipes;
        tick(world, 1);
        check(!point(world, research, 0, 1)->satisfied, "research output locked");
        research->setUpgraded(0, true);
        // Two ticks are given after the upgrade before the output is checked.
        tick(world, 2);
        check(point(world, research, 0, 1)->satisfied, "research output follows the unlock");
    }

    public static void testInputActions()
    {
        var world = new World();
        Prop* consolidator = addProp(world, PropPrototypeId.Consolidator);
        consolidator->data.itemMaker.storedCount = 7;
        Prop* other = addProp(world, PropPrototypeId.SourceSingle);
        var nodeHandle = consolidator->getNode(0);
        var pointHandle = world.get(nodeHandle)->getConnectionPoint(0);
        var manager = new InputActionManager();
        // Collect, then delete, on the same prop: apply runs them in list order, so the 7 stored
        // items are collected before the prop is freed.
        manager.add(new CollectMakerOutputData() { prop = new PropNetworkIdentifier() { propHandle = consolidator->getHandleToSelf() } });
        manager.add(new DeletePropData() { prop = new PropNetworkIdentifier() { propHandle = consolidator->getHandleToSelf() } });
        checkEqual(2, manager.myInputActions[1].sequenceNumber, "sequence");
        // The handles are taken before apply, since afterwards the prop they come from is freed.
        var handle = consolidator->getHandleToSelf();
        InputActionManager.apply(world, manager.myInputActions);
        checkEqual(0, manager.myInputActions.Count, "apply empties the list");
        checkEqual(7, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium), "collected");
        check(world.tryGet(handle) == null && world.tryGet(nodeHandle) == null && world.tryGet(pointHandle) == null, "prop, nodes and points freed");
        check(world.tryGet(other->getHandleToSelf()) != null, "others stay");
        check(world.tryGet(PropHandle.Null) == null, "Null resolves to nothing");
    }
}
