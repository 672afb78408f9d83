/// <summary>
/// Running totals of the game's goal progress.
/// </summary>
public struct GoalData
{
    public double lifeSupportPointsRemaining;
    public long researchPointsProduced;
    public int substratesClaimed;
    public int machinesMade;
    public bool hasEverUnlockedPipes;
}
