using UnityEngine;

using System.Net.Sockets;
using System.Net;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;

public partial class Client : NetworkManager
{
    // fields read/written by both threads
    ReassemblyBuffer.ReassembledPacketData lastWorldPacket = null;

    UdpClient udp;

    // fields used by main thread only
    private uint lastWorldPacketLoaded = uint.MaxValue;
    /// <summary>
    /// Highest sequence number already added to the replay list since the last world load.
    /// </summary>
    private int lastActionAppliedForLagCompensationIndex = 0; // to avoid double counting
    private List<InputAction> lagCompensationTempActions = new List<InputAction>();
    private int actionsSentCount = 0;

    // section: things below this point are touched by both threads:
    private int lastActionReceivedByServerIndex = 0; // to avoid double counting
    private int lastActionProcessedByServerIndex = 0; // to avoid double counting
    private ulong lastPlayerToServerPacketIndex = 0; // used for debugging
    private PlayerDataList lastPlayerDataList;
    private object mutex = new object();
    private List<InputAction> actionsNotYetReceivedByServer = new List<InputAction>();
    private List<InputAction> actionsNotYetProcessedByServer = new List<InputAction>();

    /// <summary>
    /// One-element array holding the packet being sent, rebuilt under the mutex.
    /// </summary>
    ClientToServerPacket[] clientPacket = new ClientToServerPacket[1];

    public Client(string host)
    {
        UnityEngine.Debug.Log("Connecting to " + host);

        setupSendPacket();

        // Resolve the remote endpoint. 
        IPAddress serverAddress;
        // Only IPv4 addresses are used; First throws if the host resolves to none.
        serverAddress = Dns.GetHostAddresses(host).First(x => x.AddressFamily == AddressFamily.InterNetwork); // IPv4
        IPEndPoint remote = new IPEndPoint(serverAddress, 1337);

        udp = new UdpClient();
        udp.Connect(remote); // "connects" the socket to that address - so we can use Send() and Receive() instead of SendTo() and ReceiveFrom()

        // Fixed index for this client.
        playerIndex = 1; // for now there is only player

        // Receiving runs on its own thread; shared fields are exchanged under the mutex.
        networkThread = new Thread(networkThreadLoop);
        networkThread.Start();
    }

    public override void update(World world, InputActionManager inputActionManager)
    {
        // Receive before send, so newly queued actions are not replayed until the next frame.
        handleReceive(world);
        handleSend(world, inputActionManager);
    }

    private void handleReceive(World world)
    {
        ReassemblyBuffer.ReassembledPacketData worldPacket = null;
        PlayerDataList pdl;
        int actionReceivedByServerIndex;
        int actionProcessedByServerIndex;

        lock (mutex)
        {
            // Taken and cleared under the lock so each world snapshot is consumed at most once.
            worldPacket = lastWorldPacket;
            lastWorldPacket = null;
            pdl = lastPlayerDataList;
            actionReceivedByServerIndex = lastActionReceivedByServerIndex;
            actionProcessedByServerIndex = lastActionProcessedByServerIndex;
        }

        // Load the new world
        if (worldPacket != null && worldPacket.packetIndex!=lastWorldPacketLoaded)
        {
            world.load(worldPacket.data);

            lastWorldPacketLoaded = worldPacket.packetIndex;


            // Loading the world drops every earlier local replay, so all unprocessed actions must
            // be applied again.
            lastActionAppliedForLagCompensationIndex = 0; // zap the old application status because we just reverted the world
        }

        // remove actions that are older than the most recently completed one
        for (int i = 0; i<actionsNotYetReceivedByServer.Count; )
        {
            if (actionsNotYetReceivedByServer[i].sequenceNumber <= actionReceivedByServerIndex)
            {
                actionsNotYetReceivedByServer.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }
        for (int i = 0; i < actionsNotYetProcessedByServer.Count;)
        {
            if (actionsNotYetProcessedByServer[i].sequenceNumber <= actionProcessedByServerIndex)
            {
                actionsNotYetProcessedByServer.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }

        // Apply those actions to the world again, just our actions (not other players', since their most recent stuff won't be arriving)
        for (int i = 0; i < actionsNotYetProcessedByServer.Count; i++)
        {
            var action = actionsNotYetProcessedByServer[i];
            if(action.sequenceNumber > lastActionAppliedForLagCompensationIndex)
            {
                lagCompensationTempActions.Add(action);
                lastActionAppliedForLagCompensationIndex = action.sequenceNumber;
            }
        }

        // Fast-forward the world to now using that world state and our unsynced actions
        world.data.players = pdl;

        InputActionManager.apply( world, lagCompensationTempActions);
        world.update();
    }

    private void handleSend(World world, InputActionManager inputActionManager)
    {
        for (int i = 0; i < inputActionManager.myInputActions.Count; i++)
        {
            // Each new action goes into both lists: one drives resending, the other drives lag
            // compensation.
            actionsNotYetReceivedByServer.Add(inputActionManager.myInputActions[i]);
            actionsNotYetProcessedByServer.Add(inputActionManager.myInputActions[i]);
        }
        // Cleared so the same actions are not queued again on the next frame.
        inputActionManager.myInputActions.Clear();

        setupSendPacket();
    }
    private void setupSendPacket()
    {
        lock(mutex)
        {

            clientPacket[0] = new ClientToServerPacket();
            clientPacket[0].packetType = PacketType.ClientToServer;
            clientPacket[0].playerData = new PlayerData(SystemHolder.instance.settings.playerId,SystemHolder.instance.playerObject);

            // At most 15 unacknowledged actions fit in one packet; later ones wait until earlier
            // ones are acknowledged.
            int actionsInPacket = System.Math.Min(actionsNotYetReceivedByServer.Count, ClientToServerPacket.MAX_ACTIONS);
            
            for (int i = 0; i< actionsInPacket; i ++)
            {
                clientPacket[0][i] = actionsNotYetReceivedByServer[i];
            }
        }
    }
}
