/// <summary>
/// Single-player path: writes the local player, applies its queued actions, then steps the world,
/// with no network traffic.
/// </summary>
public class SingleplayerNetworkManager : NetworkManager
{
    public override void update(World world, InputActionManager inputActionManager)
    {
        var holder = SystemHolder.instance;
        world.data.players.set(playerIndex, new PlayerData(holder.settings.playerId, holder.playerObject));
        InputActionManager.apply(world, inputActionManager.myInputActions);
        world.update();
    }
}
