/*
 * Sends one world packet as numbered chunks of at most 1024 bytes and rebuilds it on the receiving
 * side. split runs on the sender. add runs on the receiver and keeps a partial buffer for each
 * packet index until all of that packet's chunks have arrived. Once any packet completes, that
 * packet and all lower indices are discarded from then on, so late chunks of stale worlds are
 * dropped.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Splits a world into datagrams and puts them together again. Chunks may come out of order or
/// twice; once a packet is complete, older ones are dropped.
/// </summary>
public class ReassemblyBuffer
{
    public const int CHUNK_SIZE = 1024;

    public struct ChunkHeader
    {
        public PacketType packetType;
        public uint packetIndex;
        public int chunkIndex;
        public int chunkCount;
        public int totalSize;
    }

    public class ReassembledPacketData
    {
        public uint packetIndex;
        public byte[] data;
    }

    class Partial
    {
        public byte[] data;
        public bool[] received;
        public int missing;
    }

    Dictionary<uint, Partial> partials = new Dictionary<uint, Partial>();
    bool anyComplete;
    uint lastCompleted;

    public static unsafe List<byte[]> split(uint packetIndex, byte[] data)
    {
        var datagrams = new List<byte[]>();
        // The chunk count is rounded up with a minimum of one. For example, 2500 bytes gives 3
        // chunks of 1024, 1024 and 452 bytes, and empty data still sends one header-only datagram.
        int chunkCount = Math.Max(1, (data.Length + CHUNK_SIZE - 1) / CHUNK_SIZE);
        for (int i = 0; i < chunkCount; i++)
        {
            int start = i * CHUNK_SIZE;
            int length = Math.Min(CHUNK_SIZE, data.Length - start);
            // Every chunk repeats the total size and count, so whichever chunk arrives first can
            // size the buffer.
            var header = new ChunkHeader() { packetType = PacketType.WorldChunk, packetIndex = packetIndex, chunkIndex = i, chunkCount = chunkCount, totalSize = data.Length };
            var datagram = new byte[sizeof(ChunkHeader) + length];
            SUtil.toBytes(header).CopyTo(datagram, 0);
            Array.Copy(data, start, datagram, sizeof(ChunkHeader), length);
            datagrams.Add(datagram);
        }
        return datagrams;
    }

    /// <summary>
    /// Takes one datagram; gives the packet it completes, else null.
    /// </summary>
    public unsafe ReassembledPacketData add(byte[] datagram)
    {
        var header = SUtil.fromBytes<ChunkHeader>(datagram);
        // anyComplete is needed because lastCompleted starts at 0, which would otherwise reject
        // packet index 0.
        if (anyComplete && header.packetIndex <= lastCompleted)
            return null;

        if (!partials.TryGetValue(header.packetIndex, out var partial))
        {
            // The buffer is sized from the first chunk seen for this packet index.
            partial = new Partial() { data = new byte[header.totalSize], received = new bool[header.chunkCount], missing = header.chunkCount };
            partials[header.packetIndex] = partial;
        }
        // A duplicate chunk is ignored so it cannot count down missing a second time.
        if (partial.received[header.chunkIndex])
            return null;

        partial.received[header.chunkIndex] = true;
        partial.missing--;
        // Each chunk lands at its index times 1024, so arrival order does not matter.
        Array.Copy(datagram, sizeof(ChunkHeader), partial.data, header.chunkIndex * CHUNK_SIZE, datagram.Length - sizeof(ChunkHeader));
        if (partial.missing > 0)
            return null;

        anyComplete = true;
        lastCompleted = header.packetIndex;
        // The keys are copied first, because removing entries while enumerating the dictionary
        // itself would throw.
        foreach (var index in new List<uint>(partials.Keys))
        {
            // This drops the finished packet along with any older, unfinished ones.
            if (index <= lastCompleted)
                partials.Remove(index);
        }
        return new ReassembledPacketData() { packetIndex = header.packetIndex, data = partial.data };
    }
}
