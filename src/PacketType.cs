/// <summary>
/// First field of every datagram, used to route it when it arrives.
/// </summary>
public enum PacketType
{
    None,
    ClientToServer,
    ServerToClient,
    WorldChunk,
}
