/*
 * Checks that a World survives save and load in two ways. In process, World.save() is loaded into
 * a fresh World and its state is compared. In scripted game runs, the player saves, moves, loads
 * and restarts, and the printed screens show the player's position.
 */
using System.IO;
using UnityEngine;
using static Tests;
using static TestsRules;

public static unsafe class TestsSave
{
    public static void testWorldSaveLoadRoundTrip()
    {
        var world = new World();
        Prop* sink = addProp(world, PropPrototypeId.EndGoalSink, new Vector3(1, 2, 3));
        point(world, sink, 0, 0)->setStaticItemType(world, FluidPrototypeId.Spark);
        Prop* source = pipeSource(world, sink, 0);
        Prop* rack = addProp(world, PropPrototypeId.ToolRack);
        // These values are written after setup, so the loaded rack can only show them if prop data
        // was saved.
        rack->data.refreshable.storedAmount = 4;
        rack->setUpgraded(0, true);
        tick(world, 5);
        world.data.inventory.adjustCount(InventoryItemPrototypeId.HackSpike, 3);
        world.data.goalData.substratesClaimed = 2;
        var id = new NetUid(System.Guid.NewGuid());
        // Slot 1 gets a player with a fresh id, so the round trip must carry the players table.
        world.data.players.set(1, new PlayerData() { id = id, position = new Vec3f(7, 8, 9) });

        var loaded = new World();
        loaded.load(world.save());
        checkEqual(5UL, loaded.data.currentTick, "tick");
        checkEqual(3, loaded.data.inventory.getCount(InventoryItemPrototypeId.HackSpike), "inventory");
        checkEqual(2, loaded.data.goalData.substratesClaimed, "goal data");
        checkEqual(world.data.goalData.lifeSupportPointsRemaining, loaded.data.goalData.lifeSupportPointsRemaining, "life support");
        check(loaded.data.players.get(1).id == id && loaded.data.players.get(1).position == new Vec3f(7, 8, 9), "players");
        Prop* loadedSink = loaded.get(sink->getHandleToSelf());
        check(loadedSink->prototypeId == PropPrototypeId.EndGoalSink && loadedSink->position == new Vec3f(1, 2, 3), "props");
        Prop* loadedRack = loaded.get(rack->getHandleToSelf());
        check(loadedRack->getUpgraded(0) && loadedRack->data.refreshable.storedAmount == 4, "prop data");
        ConnectionPoint* input = point(loaded, loadedSink, 0, 0);
        // The loaded link equals the handle from the original world, so handles keep their values
        // across the round trip.
        check(input->satisfied && input->pipeLink == world.get(source->getNode(0))->getConnectionPoint(0), "points and links");
        tick(loaded, 1);
        check(point(loaded, loadedSink, 0, 0)->satisfied, "the loaded world ticks");
        // The loaded prop storage has the same size, and the next allocation gets id size + 1
        // rather than reusing a loaded id.
        checkEqual(world.props.slabs.size, loaded.props.slabs.size, "slab sizes");
        var next = loaded.props.allocate();
        checkEqual(world.props.slabs.size + 1, next.id, "allocation goes on after the loaded slots");
    }

    public static void testSaveAndLoadInGame()
    {
        // A fresh folder keeps this save apart from other runs; save.bin is expected under its
        // Saves subfolder.
        string folder = newFolder();
        var (output, exitCode) = runGame("wait 2\nclick Save Game\nwait 2\nclick Unstuck\nkey F3\nwait 2\nscreen\nclick Load Game\nwait 2\nscreen\nquit\n", folder);
        checkEqual(0, exitCode, "exit code");
        check(File.Exists(Path.Join(folder, "Saves", "save.bin")), "save.bin written");
        // Unstuck moves the player to (0, 1, -20), and loading afterwards must return them to (0,
        // 1, 0), where the save was made; that position is searched for later in the output.
        int unstuck = output.IndexOf("position (0.00, 1.00, -20.00)");
        int loaded = output.IndexOf("position (0.00, 1.00, 0.00)", unstuck + 1);
        check(unstuck > 0 && loaded > unstuck, "unstuck, then back where saved:\n" + output);

        // a save made in one start loads in the next; with no saves Load says so and the menu answers
        (output, exitCode) = runGame("wait 2\nclick Unstuck\nclick Load Game\nkey F3\nwait 2\nscreen\nquit\n", folder);
        check(output.Contains("Loading save file") && output.Contains("position (0.00, 1.00, 0.00)"), "loaded in the next start:\n" + output);
        (output, exitCode) = runGame("wait 2\nclick Load Game\nwait 2\nclick Unstuck\nkey F3\nwait 2\nscreen\nquit\n");
        check(output.Contains("Cannot load save file, no saves available") && output.Contains("position (0.00, 1.00, -20.00)") && exitCode == 0, output);
    }
}
