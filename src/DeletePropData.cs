/// <summary>
/// Action payload naming the prop that a player deletes.
/// </summary>
public struct DeletePropData
{
    public PropNetworkIdentifier prop;
}
