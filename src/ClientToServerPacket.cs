using System.Runtime.InteropServices;

/// <summary>
/// What a client sends steadily: its player and up to 15 actions the server has not acknowledged,
/// in a fixed 256 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 256)]
public unsafe struct ClientToServerPacket
{
    public const int MAX_ACTIONS = 15;

    public PacketType packetType;
    public PlayerData playerData;
    fixed byte actions[MAX_ACTIONS * 12];

    public InputAction this[int i]
    {
        get
        {
            fixed (byte* p = actions)
                return ((InputAction*)p)[i];
        }
        set
        {
            fixed (byte* p = actions)
                ((InputAction*)p)[i] = value;
        }
    }
}
