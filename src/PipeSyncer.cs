/*
 * Rebuilds the pipe visuals on every sync. It scans all allocated connection points and draws each
 * link once, from the point that stores it. The prop syncer must already have live bodies for both
 * ends, so it has to sync before this does. All earlier pipe objects go back to the pool before
 * new ones are placed. The isInitialSync flag is not read.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mirrors each pipe link whose two connection point bodies are live as a pooled object between
/// them.
/// </summary>
public class PipeSyncer
{
    private readonly World world;
    private GameObjectPool<Transform> pool = new GameObjectPool<Transform>();
    private Transform prefab;
    public List<Transform> liveObjects = new List<Transform>();

    public PipeSyncer(World world)
    {
        this.world = world;
        var prefabObject = new GameObject("Pipe");
        prefabObject.SetActive(false);
        prefab = prefabObject.transform;
    }

    public unsafe void sync(bool isInitialSync)
    {
        foreach (var obj in liveObjects)
            pool.destroy(obj);
        liveObjects.Clear();

        var propSyncer = SystemHolder.instance.syncer.propSyncer;
        for (int i = 0; i < world.connectionPoints.slabs.size; i++)
        {
            ConnectionPoint* point = world.connectionPoints.slabs.get(i);
            // Only points holding a link are visited, and each stored link yields at most one
            // pipe.
            if (!point->slabHeader.allocated || point->pipeLink == ConnectionPointHandle.Null)
                continue;

            var from = propSyncer.tryGet(point->pipeLink);
            // The point's own handle is rebuilt from its slab id to look up its body.
            var to = propSyncer.tryGet(new ConnectionPointHandle(point->slabHeader.id));
            // A link whose end has no live body gets no pipe.
            if (from == null || to == null)
                continue;

            var pipe = pool.instantiate(prefab);
            pipe.SetParent(SystemHolder.instance.liveListObject.transform);
            // The pipe sits at the midpoint: ends at (0,0,0) and (4,2,0) put it at (2,1,0).
            pipe.position = (from.transform.position + to.transform.position) / 2;
            liveObjects.Add(pipe);
        }
    }
}
