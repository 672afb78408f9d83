/// <summary>
/// Group number shared by telepads.
/// </summary>
public struct TelepadData
{
    public int group;
}
