/// <summary>
/// Slab-stored node holding up to eight connection point ids inline. Callers must keep
/// connectionPointCount below MAX_CONNECTION_POINTS. getHandleToSelf rebuilds the handle from the
/// slab id.
/// </summary>
public unsafe struct Node
{
    public const int MAX_CONNECTION_POINTS = 8;

    public SlabHeader slabHeader;
    public PropHandle owner;
    public int indexInOwner;
    public bool satisfied;
    public int connectionPointCount;
    fixed int connectionPoints[MAX_CONNECTION_POINTS];

    public ConnectionPointHandle getConnectionPoint(int i)
    {
        return new ConnectionPointHandle(connectionPoints[i]);
    }

    public void addConnectionPoint(ConnectionPointHandle handle)
    {
        connectionPoints[connectionPointCount++] = handle.id;
    }

    public NodeHandle getHandleToSelf()
    {
        return new NodeHandle(slabHeader.id);
    }
}
