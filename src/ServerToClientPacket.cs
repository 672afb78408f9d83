/// <summary>
/// What the server sends a client every tick beside the world: its acknowledgements and the
/// players.
/// </summary>
public struct ServerToClientPacket
{
    public PacketType packetType;
    public int lastActionReceived;
    public int lastActionProcessed;
    public PlayerDataList players;
}
