/// <summary>
/// Compile-time limits shared by player-slot storage and pipe chaining code.
/// </summary>
public static class Config
{
    public static class GAMEPLAY
    {
        public const int MAX_PLAYERS = 4;
    }

    public static class PIPE_PLUS_JUNK
    {
        public const int MAX_CHAINED_CONNECTIONS = 32;
    }
}
