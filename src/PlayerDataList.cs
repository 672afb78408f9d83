/// <summary>
/// Fixed bytes holding MAX_PLAYERS PlayerData slots of 40 bytes each. Entries are reinterpreted by
/// index, so indices must be below MAX_PLAYERS.
/// </summary>
public unsafe struct PlayerDataList
{
    fixed byte players[Config.GAMEPLAY.MAX_PLAYERS * 40];

    public PlayerData get(int i)
    {
        fixed (byte* p = players)
            return ((PlayerData*)p)[i];
    }

    public void set(int i, PlayerData player)
    {
        fixed (byte* p = players)
            ((PlayerData*)p)[i] = player;
    }
}
