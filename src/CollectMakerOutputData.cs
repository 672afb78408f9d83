/// <summary>
/// Action payload naming the prop whose made output a player collects.
/// </summary>
public struct CollectMakerOutputData
{
    public PropNetworkIdentifier prop;
}
