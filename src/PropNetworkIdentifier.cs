/// <summary>
/// Names a prop across the network: its handle, the same on every machine that shares the world.
/// </summary>
public struct PropNetworkIdentifier
{
    public PropHandle propHandle;

    public PropNetworkIdentifier(PropBehaviour propBehaviour)
    {
        propHandle = propBehaviour.propHandle;
    }
}
