public struct ConnectionPoint
{
    public SlabHeader slabHeader;
    public NodeHandle owner;
    public int indexInOwner;
    public ConnectionPointType connectionType;
    public FluidPrototypeId staticItemType;
    public bool satisfied;
    /// <summary>
    /// A pipe: an input point's link to the output point that feeds it.
    /// </summary>
    public ConnectionPointHandle pipeLink;

    public void setStaticItemType(World world, FluidPrototypeId type)
    {
        staticItemType = type;
        world.data.dirty = true;
    }
}
