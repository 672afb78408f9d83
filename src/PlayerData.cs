/// <summary>
/// One player's id and where they stand; 40 bytes, as saves and packets carry it.
/// </summary>
public struct PlayerData
{
    public NetUid id;
    public Vec3f position;
    public Vec3f rotation;

    public PlayerData(NetUid id, FirstPersonController player)
    {
        this.id = id;
        position = player.transform.position;
        rotation = player.transform.eulerAngles;
    }
}
