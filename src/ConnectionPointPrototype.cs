/// <summary>
/// Template whose direction and item type NodeLogic.addNode copies into each new connection point.
/// </summary>
public class ConnectionPointPrototype
{
    public ConnectionPointType connectionType;
    public FluidPrototypeId staticItemType;
}
