/*
 * Runs the host side of the link. The main thread applies actions, steps the world, and sends each
 * update's result to the current client. The network thread only receives, queuing new client
 * actions and the latest client player data. The two threads exchange data only through the fields
 * guarded by mutex. Each update sends a small state packet, then the whole world as a new chunked
 * packet. Dispose closes the socket, which stops the receive loop.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Hosts the world on UDP port 1337: the host is player 0 and one remote client player 1.
/// </summary>
public unsafe class Server : NetworkManager
{
    UdpClient udp;
    Thread networkThread;
    uint worldPacketIndex;
    /// <summary>
    /// Used only by the main thread, so it needs no lock.
    /// </summary>
    int lastActionProcessed;

    // fields read/written by both threads, under the mutex
    object mutex = new object();
    IPEndPoint clientEndPoint;
    PlayerData clientPlayer;
    int lastActionReceived;
    List<InputAction> clientActions = new List<InputAction>();

    public Server()
    {
        UnityEngine.Debug.Log("Hosting on port 1337");
        playerIndex = 0;
        udp = new UdpClient(1337);
        networkThread = new Thread(networkThreadLoop);
        networkThread.Start();
    }

    public override void update(World world, InputActionManager inputActionManager)
    {
        var holder = SystemHolder.instance;
        // The host's own slot is rewritten every update from the local player object.
        world.data.players.set(playerIndex, new PlayerData(holder.settings.playerId, holder.playerObject));

        var actions = new List<InputAction>();
        IPEndPoint client;
        int actionReceived;
        lock (mutex)
        {
            // Actions are copied out and cleared while the lock is held, so the network thread can
            // keep appending without losing or repeating any.
            actions.AddRange(clientActions);
            clientActions.Clear();
            client = clientEndPoint;
            actionReceived = lastActionReceived;
            // Slot 1 is filled only once some client has sent a valid packet.
            if (client != null)
                world.data.players.set(1, clientPlayer);
        }

        // Host actions are applied before client actions within the same update.
        InputActionManager.apply(world, inputActionManager.myInputActions);
        if (actions.Count > 0)
            lastActionProcessed = actions[^1].sequenceNumber;
        InputActionManager.apply(world, actions);
        // The world steps after all actions are applied, so the packet sent below reflects them.
        world.update();

        // With no client yet, the world still updates but nothing is sent.
        if (client == null)
            return;

        var packet = new ServerToClientPacket()
        {
            packetType = PacketType.ServerToClient,
            lastActionReceived = actionReceived,
            lastActionProcessed = lastActionProcessed,
            players = world.data.players
        };
        try
        {
            send(SUtil.toBytes(packet), client);
            // The whole world is saved and split on every update. Each update uses a new packet
            // index, so the client drops chunks from older worlds.
            foreach (var datagram in ReassemblyBuffer.split(worldPacketIndex++, world.save()))
                send(datagram, client);
        }
        catch (SocketException)
        {
        }
    }

    void send(byte[] datagram, IPEndPoint client)
    {
        udp.Send(datagram, datagram.Length, client);
    }

    void networkThreadLoop()
    {
        while (true)
        {
            IPEndPoint from = null;
            byte[] datagram;
            try
            {
                datagram = udp.Receive(ref from);
            }
            catch (SocketException)
            {
                // a client that went away answers a send with an error on the next receive
                continue;
            }
            catch (System.ObjectDisposedException)
            {
                return;
            }

            // Datagrams of the wrong size or type are skipped without any reply.
            if (datagram.Length != sizeof(ClientToServerPacket))
                continue;
            var packet = SUtil.fromBytes<ClientToServerPacket>(datagram);
            if (packet.packetType != PacketType.ClientToServer)
                continue;

            lock (mutex)
            {
                // Whichever address sent the latest valid packet becomes the client.
                clientEndPoint = from;
                clientPlayer = packet.playerData;
                // Actions come in sequence order; ones already received are resent until acknowledged.
                for (int i = 0; i < ClientToServerPacket.MAX_ACTIONS; i++)
                {
                    // With lastActionReceived at 5 and numbers 4, 5, 6, 7 in the packet, only 6
                    // and 7 are queued. Unused slots numbered 0 are never queued.
                    if (packet[i].sequenceNumber > lastActionReceived)
                    {
                        clientActions.Add(packet[i]);
                        lastActionReceived = packet[i].sequenceNumber;
                    }
                }
            }
        }
    }

    public override void Dispose()
    {
        udp.Close();
        networkThread.Join();
    }
}
