using System;

public abstract class NetworkManager : IDisposable
{
    /// <summary>
    /// This player's slot in the world's player list.
    /// </summary>
    public int playerIndex;

    public abstract void update(World world, InputActionManager inputActionManager);

    public virtual void Dispose()
    {
    }
}
