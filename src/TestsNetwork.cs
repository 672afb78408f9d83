/*
 * Exercises the multiplayer layer at three depths: ReassemblyBuffer on byte chunks, a Server and
 * Client talking over localhost in one process, and two scripted game processes, one hosting and
 * one joining. The in-process tests call TestsScene.setupHolder first and build worlds with the
 * TestsRules helpers. Their frame loops update the client, then the server, then sleep 16 ms, so
 * messages can cross between frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using static Tests;
using static TestsRules;

public static unsafe class TestsNetwork
{
    public static void testReassemblyBuffer()
    {
        // Byte values wrap every 256, so a chunk put back in the wrong place fails SequenceEqual;
        // the length is chosen so split yields exactly three chunks.
        var data = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
        var chunks = ReassemblyBuffer.split(7, data);
        checkEqual(3, chunks.Count, "chunks");
        var buffer = new ReassemblyBuffer();
        // Chunk 2 comes before chunk 0, and chunk 0 comes twice, and none of these may complete
        // the packet; the && stops adding at the first non-null result.
        check(buffer.add(chunks[2]) == null && buffer.add(chunks[0]) == null && buffer.add(chunks[0]) == null, "incomplete");
        var packet = buffer.add(chunks[1]);
        check(packet != null && packet.packetIndex == 7 && packet.data.SequenceEqual(data), "reassembled out of order");
        check(buffer.add(chunks[1]) == null, "a complete packet is not given twice");

        // Packet 8 is left with one chunk while packet 9, three bytes and so a single chunk,
        // completes at once; afterwards packet 8's remaining chunks no longer complete it.
        var older = ReassemblyBuffer.split(8, data);
        var newer = ReassemblyBuffer.split(9, new byte[] { 1, 2, 3 });
        buffer.add(older[0]);
        checkEqual(9u, buffer.add(newer[0]).packetIndex, "newer complete");
        check(buffer.add(older[1]) == null && buffer.add(older[2]) == null, "older dropped");
    }

    /// <summary>
    /// A client's action crosses to the server once however often it is resent, and the client
    /// stops replaying it on the server's world once the server reports it processed.
    /// </summary>
    public static void testClientActionAppliedOnce()
    {
        TestsScene.setupHolder();
        var serverWorld = new World();
        Prop* rack = addProp(serverWorld, PropPrototypeId.ToolRack);
        rack->data.refreshable = new RefreshableData() { maxAmount = 2, storedAmount = 2, amountPerPull = 1, givenItem = InventoryItemPrototypeId.HackSpike };
        var clientWorld = new World();
        var serverActions = new InputActionManager();
        var clientActions = new InputActionManager();
        // Only the client queues the action, so a HackSpike on the server can only have arrived
        // through the network.
        clientActions.add(new CollectMakerOutputData() { prop = new PropNetworkIdentifier() { propHandle = rack->getHandleToSelf() } });

        using (var server = new Server())
        using (var client = new Client("localhost"))
        {
            for (int frame = 0; frame < 300 && serverWorld.data.inventory.getCount(InventoryItemPrototypeId.HackSpike) == 0; frame++)
            {
                client.update(clientWorld, clientActions);
                server.update(serverWorld, serverActions);
                Thread.Sleep(16);
            }
            checkEqual(1, serverWorld.data.inventory.getCount(InventoryItemPrototypeId.HackSpike), "applied on the server");

            // Refilling the rack means a second application of the same action would pull again
            // and raise the count to 2, so 60 more frames of client updates must leave it at 1.
            rack->data.refreshable.storedAmount = 2;
            for (int frame = 0; frame < 60; frame++)
            {
                client.update(clientWorld, clientActions);
                server.update(serverWorld, serverActions);
                Thread.Sleep(16);
            }
            checkEqual(1, serverWorld.data.inventory.getCount(InventoryItemPrototypeId.HackSpike), "applied once");
            Prop* clientRack = clientWorld.get(rack->getHandleToSelf());
            // The rack resolves under the server's handle in the client world, and a local replay
            // of the collect there would take its stored amount below 2.
            check(clientRack != null && clientRack->data.refreshable.storedAmount == 2, "no replay once processed");
            checkEqual(1, clientWorld.data.inventory.getCount(InventoryItemPrototypeId.HackSpike), "client world follows the server");
        }
    }

    public static void testOtherPlayersMirrored()
    {
        TestsScene.setupHolder();
        var world = new World();
        var other = new PlayerData() { id = new NetUid(Guid.NewGuid()), position = new Vec3f(3, 1, 4) };
        world.data.players.set(0, other);
        world.data.players.set(1, new PlayerData() { id = SystemHolder.instance.settings.playerId });
        var syncer = new OtherPlayerSyncer(world);
        syncer.sync();
        // Syncing twice checks that the first sync's object is reused rather than doubled; slot 1
        // holds the settings id, is the local player and gets no mirror.
        syncer.sync();
        check(syncer.liveObjects.Count == 1 && other.position == syncer.liveObjects[0].position, "the other player alone, at their position");
    }

    public static void testHostAndJoin()
    {
        string hostFolder = newFolder();
        string clientFolder = newFolder();
        var hostProcess = startGame("wait 2\nclick Begin Hosting\nwait 2\nscreen\nwait 420\nscreen\nclick End Hosting\nwait 2\nscreen\nquit\n", hostFolder);
        // The client waits 60 before Join Game so the host, which begins hosting after 2, is
        // ready; the host's wait 420 keeps it hosting through the client's E press and Disconnect.
        var clientProcess = startGame("wait 60\nclick Join Game\nwait 30\nscreen\nkey Escape\nwait 2\nkey E\nwait 60\nscreen\nkey Escape\nwait 2\nclick Disconnect\nwait 2\nscreen\nquit\n", clientFolder);
        var (clientOutput, clientExit) = finish(clientProcess);
        var (hostOutput, hostExit) = finish(hostProcess);
        checkEqual(0, hostExit, "host exit code");
        checkEqual(0, clientExit, "client exit code");

        // The HUD comes first on a screen: part k ends with screen k's verb and holds the rest of screen k - 1.
        var host = hostOutput.Split("Life support seconds remaining: ");
        var joined = clientOutput.Split("Life support seconds remaining: ");
        check(host.Length == 4 && host[1].Contains("Hosting multiplayer server") && host[1].Contains("End Hosting\n") && !host[1].Contains("Join Game"), "hosting:\n" + hostOutput);
        check(joined.Length == 4 && joined[1].Contains("Connected to server at localhost") && joined[1].Contains("Disconnect\n"), "joined:\n" + clientOutput);
        // Only the client presses E, so the compartment vanishing from the host's second screen
        // shows that the interaction reached the server.
        check(host[0].EndsWith("Open Secret Compartment\n") && joined[0].EndsWith("Open Secret Compartment\n"), "compartment ahead");
        check(!host[1].EndsWith("Open Secret Compartment\n") && !joined[1].EndsWith("Open Secret Compartment\n"), "opened by the client in both worlds");
        check(host[3].Contains("Singleplayer") && joined[3].Contains("Singleplayer"), "back to singleplayer");
        check(File.ReadAllText(Path.Join(clientFolder, "settings.json")).Contains("localhost"), "address kept");
    }
}
