/// <summary>
/// Slab-stored prop holding its prototype, transform, data, up to eight node ids, and one upgrade
/// flag per bit slot 0–31. Callers keep nodeCount below MAX_NODES.
/// </summary>
public unsafe struct Prop
{
    public const int MAX_NODES = 8;

    public SlabHeader slabHeader;
    public PropPrototypeId prototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;
    public PropData data;
    public int nodeCount;
    fixed int nodes[MAX_NODES];
    uint upgradedBits;

    public NodeHandle getNode(int i)
    {
        return new NodeHandle(nodes[i]);
    }

    public void addNode(NodeHandle handle)
    {
        nodes[nodeCount++] = handle.id;
    }

    public PropHandle getHandleToSelf()
    {
        return new PropHandle(slabHeader.id);
    }

    public bool getUpgraded(int slot)
    {
        return (upgradedBits & (1u << slot)) != 0;
    }

    public void setUpgraded(int slot, bool value)
    {
        upgradedBits = value ? upgradedBits | (1u << slot) : upgradedBits & ~(1u << slot);
    }
}
