/// <summary>
/// World state outside the slab pools, copied whole as raw bytes by World's save and load.
/// </summary>
public struct WorldData
{
    public ulong currentTick;
    public PlayerDataList players;
    public ResearchData researchData;
    public GoalData goalData;
    public Inventory inventory;
    public bool dirty;
}
