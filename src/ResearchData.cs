/// <summary>
/// Unlock flags stored one bit per ResearchId, so ids must stay below 32.
/// </summary>
public struct ResearchData
{
    uint unlockedBits;

    public bool getUnlocked(ResearchId id)
    {
        return (unlockedBits & (1u << (int)id)) != 0;
    }

    public void setUnlocked(ResearchId id, bool value)
    {
        unlockedBits = value ? unlockedBits | (1u << (int)id) : unlockedBits & ~(1u << (int)id);
    }
}
