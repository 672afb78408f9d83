/*
 * Runs the client's side of the UDP link on its own thread, separate from the game's main thread.
 * Each pass of the loop sends the current player packet at most once per 16 ms, then waits briefly
 * for one datagram and routes it by its packet type. Everything it shares with the main thread is
 * read and written under mutex. Dispose must run exactly once to stop the loop and join the
 * thread.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// The client's network thread: sends clientPacket[0] steadily and takes what the server sends
/// into the fields shared with the main thread.
/// </summary>
public partial class Client
{
    const int SEND_INTERVAL_MS = 16;

    Thread networkThread;
    volatile bool disposed;
    ReassemblyBuffer reassemblyBuffer = new ReassemblyBuffer();

    void networkThreadLoop()
    {
        // The short receive time-out stops a quiet socket from blocking the next send. Each
        // time-out surfaces as a SocketException, which the loop ignores.
        udp.Client.ReceiveTimeout = 5;
        var stopwatch = Stopwatch.StartNew();
        // Starting one interval back makes the first pass send at once, because 0 minus -16 is 16,
        // which meets the interval.
        long lastSendMs = -SEND_INTERVAL_MS;
        while (!disposed)
        {
            try
            {
                if (stopwatch.ElapsedMilliseconds - lastSendMs >= SEND_INTERVAL_MS)
                {
                    byte[] packet;
                    lock (mutex)
                    {
                        packet = SUtil.toBytes(clientPacket[0]);
                        // The counter rises inside the same lock as the snapshot, so the main
                        // thread never sees a count that does not match what was sent.
                        lastPlayerToServerPacketIndex++;
                    }
                    udp.Send(packet, packet.Length);
                    lastSendMs = stopwatch.ElapsedMilliseconds;
                }

                IPEndPoint from = null;
                handleDatagram(udp.Receive(ref from));
            }
            catch (SocketException)
            {
                // a time-out, or nothing listening yet
            }
            catch (System.ObjectDisposedException)
            {
                return;
            }
        }
    }

    unsafe void handleDatagram(byte[] datagram)
    {
        // A datagram too short to hold even its type is dropped before anything reads it.
        if (datagram.Length < sizeof(PacketType))
            return;

        switch (SUtil.fromBytes<PacketType>(datagram))
        {
            case PacketType.ServerToClient:
                // Only an exact-size packet is read, so a truncated or foreign datagram is
                // ignored.
                if (datagram.Length != sizeof(ServerToClientPacket))
                    return;
                var packet = SUtil.fromBytes<ServerToClientPacket>(datagram);
                lock (mutex)
                {
                    lastActionReceivedByServerIndex = packet.lastActionReceived;
                    lastActionProcessedByServerIndex = packet.lastActionProcessed;
                    lastPlayerDataList = packet.players;
                }
                break;
            case PacketType.WorldChunk:
                // Chunks build up across calls, and only the chunk that completes a world gives a
                // non-null result.
                var world = reassemblyBuffer.add(datagram);
                if (world != null)
                {
                    lock (mutex)
                        lastWorldPacket = world;
                }
                break;
        }
    }

    public override void Dispose()
    {
        // The flag is set before Close, so when the loop wakes from its interrupted receive it
        // exits, and Join can return.
        disposed = true;
        udp.Close();
        networkThread.Join();
    }
}
