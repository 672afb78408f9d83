/*
 * Holds the simulation state: three pools of props, nodes and connection points reached by
 * handles, plus one WorldData struct for everything else. update raises the tick, then runs node
 * logic before prop logic. save writes WorldData's bytes, then for props, nodes and connection
 * points in that order an Int32 byte count and that slab's used bytes. load reads in the same
 * order, so saved data only loads back into the same struct layouts.
 */
using System;
using System.Collections.Generic;
using System.IO;

public unsafe class World
{
    public SlabPool<Prop> props = new SlabPool<Prop>(4096);
    public SlabPool<Node> nodes = new SlabPool<Node>(8192);
    public SlabPool<ConnectionPoint> connectionPoints = new SlabPool<ConnectionPoint>(16384);

    public WorldData data;

    /// <summary>
    /// Rebuilt by PropLogic every tick from the props in the world.
    /// </summary>
    public List<PropHandle> goals = new List<PropHandle>();
    public Dictionary<PropHandle, PropHandle> goalSinkToGoalMap = new Dictionary<PropHandle, PropHandle>();

    /// <summary>
    /// One-shot flag: the next load clears the syncer's initialSyncDone and then clears this flag.
    /// </summary>
    public bool resetSyncerOnNextLoad;

    public World()
    {
        // 48 hours at the base decay of one point a second.
        data.goalData.lifeSupportPointsRemaining = 172800;
    }

    public Prop* get(PropHandle handle) => props.tryGet(handle);
    public Node* get(NodeHandle handle) => nodes.tryGet(handle);
    public ConnectionPoint* get(ConnectionPointHandle handle) => connectionPoints.tryGet(handle);
    public Prop* tryGet(PropHandle handle) => props.tryGet(handle);
    public Node* tryGet(NodeHandle handle) => nodes.tryGet(handle);
    public ConnectionPoint* tryGet(ConnectionPointHandle handle) => connectionPoints.tryGet(handle);

    public void update()
    {
        // The tick rises before the logic runs, so the first update runs with tick 1, and prop
        // logic always follows node logic within a tick.
        data.currentTick++;
        NodeLogic.update(this);
        PropLogic.update(this);
    }

    /// <summary>
    /// The world data, then each slab's used slots, as raw bytes.
    /// </summary>
    public byte[] save()
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write(SUtil.toBytes(data));
        saveSlabs(writer, props.slabs);
        saveSlabs(writer, nodes.slabs);
        saveSlabs(writer, connectionPoints.slabs);
        return stream.ToArray();
    }

    public void load(byte[] saved)
    {
        var reader = new BinaryReader(new MemoryStream(saved));
        // WorldData is written with no length prefix, so exactly sizeof(WorldData) bytes are read
        // and the slab blocks follow straight after.
        data = SUtil.fromBytes<WorldData>(reader.ReadBytes(sizeof(WorldData)));
        loadSlabs(reader, props.slabs);
        loadSlabs(reader, nodes.slabs);
        loadSlabs(reader, connectionPoints.slabs);

        if (resetSyncerOnNextLoad)
        {
            SystemHolder.instance.syncer.initialSyncDone = false;
            resetSyncerOnNextLoad = false;
        }
    }

    static void saveSlabs<T>(BinaryWriter writer, SlabArray<T> slabs) where T : unmanaged
    {
        // The count lets load size each block; an empty slab writes just 0.
        writer.Write(slabs.usedBytes.Length);
        writer.Write(slabs.usedBytes);
    }

    static void loadSlabs<T>(BinaryReader reader, SlabArray<T> slabs) where T : unmanaged
    {
        byte[] bytes = reader.ReadBytes(reader.ReadInt32());
        // Slot count is byte count over element size: 4000 bytes of a 40-byte T give 100 slots.
        // CopyTo throws if usedBytes is shorter than the block.
        slabs.size = bytes.Length / sizeof(T);
        bytes.CopyTo(slabs.usedBytes);
    }
}
