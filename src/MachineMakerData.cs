/// <summary>
/// Stored goal juice and the last machine made by a machine maker.
/// </summary>
public struct MachineMakerData
{
    public long storedGoalJuice;
    public PropHandle lastMachineCreated;
}
