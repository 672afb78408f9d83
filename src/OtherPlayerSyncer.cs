/*
 * Runs once per sync. It frees every object placed last time, then places one again for each
 * filled player slot other than the local player. The world is fixed at construction, and the
 * prefab is an empty, inactive object. Positions therefore always come from the world's player
 * list, never from earlier objects.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mirrors every other player in the world's player list as a pooled object at their position.
/// </summary>
public class OtherPlayerSyncer
{
    private readonly World world;
    private GameObjectPool<Transform> pool = new GameObjectPool<Transform>();
    private Transform prefab;
    public List<Transform> liveObjects = new List<Transform>();

    public OtherPlayerSyncer(World world)
    {
        this.world = world;
        // The prefab stays inactive so it never appears in the scene. The pool activates each copy
        // it hands out.
        var prefabObject = new GameObject("OtherPlayer");
        prefabObject.SetActive(false);
        prefab = prefabObject.transform;
    }

    public void sync()
    {
        // Every object goes back to the pool first, so no object is tied to a particular player
        // index from one sync to the next.
        foreach (var obj in liveObjects)
            pool.destroy(obj);
        liveObjects.Clear();

        for (int i = 0; i < Config.GAMEPLAY.MAX_PLAYERS; i++)
        {
            PlayerData player = world.data.players.get(i);
            // Empty slots and the local player's own slot get no object.
            if (player.id == NetUid.Empty || player.id == SystemHolder.instance.settings.playerId)
                continue;

            var obj = pool.instantiate(prefab);
            obj.SetParent(SystemHolder.instance.liveListObject.transform);
            obj.position = player.position;
            obj.eulerAngles = player.rotation;
            liveObjects.Add(obj);
        }
    }
}
