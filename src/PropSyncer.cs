/*
 * Mirrors world props near the player as pooled Unity objects and maps world handles back to those
 * objects. Each live object is keyed by its prop's prototype, position and rotation. sync first
 * returns to their prototype's pool the objects whose prop is gone, changed or beyond the fade-out
 * radius. It then walks every allocated prop slot and instantiates an object for each prop inside
 * the fade-in radius that has no key yet. The tryGet overloads follow the owner chain from
 * connection point to node to prop, so each returns null when any hop fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PropSyncer
{
    private readonly World world;

    /// <summary>
    /// One pool per prototype, created on first use in sync; release looks up the pool by the
    /// object's prototype, which is the pool the object came from.
    /// </summary>
    private Dictionary<PropPrototypeId, GameObjectPool<PropBehaviour>> objectPools =
        new Dictionary<PropPrototypeId, GameObjectPool<PropBehaviour>>();

    /// <summary>
    /// Keyed by prop state rather than by handle: a prop that moves or rotates gets a new key and a
    /// new object, while its old object fails isStillAlive and is released.
    /// </summary>
    public Dictionary<LiveKey, PropBehaviour> liveObjects = new Dictionary<LiveKey, PropBehaviour>();

    public PropSyncer(World world)
    {
        this.world = world;
    }

    public unsafe PropBehaviour tryGet(PropHandle propHandle)
    {
        Prop* prop = world.tryGet(propHandle);
        if (prop == null)
        {
            return null;
        }

        // Null when the prop has no object yet, for example when it is outside the fade-in radius.
        liveObjects.TryGetValue(getLiveKey(prop), out var val);
        return val;
    }

    public unsafe NodeBody tryGet(NodeHandle nodeHandle)
    {
        Node* node = world.tryGet(nodeHandle);
        if (node == null)
        {
            return null;
        }

        // Two hops: node to the owning prop's live object, then its node body by the node's index;
        // the connection point overload below adds a third hop on top of this one.
        var prop = tryGet(node->owner);
        if (prop == null)
        {
            return null;
        }

        return prop.myNodeBodies[node->indexInOwner];
    }

    public unsafe ConnectionPointBody tryGet(ConnectionPointHandle connectionPointHandle)
    {
        ConnectionPoint* connectionPoint = world.tryGet(connectionPointHandle);
        if (connectionPoint == null)
        {
            return null;
        }

        var node = tryGet(connectionPoint->owner);
        if (node == null)
        {
            return null;
        }

        return node.myConnectionPointBodies[connectionPoint->indexInOwner];
    }

    unsafe LiveKey getLiveKey(Prop* prop)
    {
        return new LiveKey()
        {
            id = prop->prototypeId,
            position = prop->position,
            eulerRotation = prop->eulerRotation
        };
    }

    /// <summary>
    /// A live object stays only while its handle still resolves to a prop with the same prototype,
    /// position and rotation and that prop is within 100 units of the player.
    /// </summary>
    unsafe bool isStillAlive(PropBehaviour liveObject)
    {
        Prop* prop = world.tryGet(liveObject.propHandle);
        if (prop == null)
            return false;

        if (prop->prototypeId != liveObject.PropPrototypeId)
            return false;

        if (prop->position != liveObject.transform.position)
            return false;

        if (prop->eulerRotation != liveObject.transform.eulerAngles)
            return false;

        // Squared distances skip the square root: 100 units becomes 10000.
        if ((prop->position - SystemHolder.instance.playerObject.transform.position).sqrMagnitude > SystemSync.FADEOUT_DISTANCE * SystemSync.FADEOUT_DISTANCE)
            return false;

        return true;
    }

    public unsafe void sync(bool isInitialSync)
    {
        // destroy any objects that don't currently correspond to a valid prop, or are too far away from the player
        List<LiveKey> toRemove = null;
        // Removing while iterating would invalidate the enumerator, so dead keys are collected and
        // removed after the loop; the list is allocated only when something dies.
        foreach (var kvp in liveObjects)
        {
            if (isStillAlive(kvp.Value))
                continue;

            var obj = kvp.Value;
            objectPools[obj.PropPrototypeId].destroy(obj);
            toRemove ??= new List<LiveKey>();
            toRemove.Add(kvp.Key);
        }

        if (toRemove != null)
        {
            foreach (var liveKey in toRemove)
            {
                liveObjects.Remove(liveKey);
            }
        }

        // Walks every slab slot, freed ones included, so the allocated flag filters them.
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop* prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated)
            {
                float distance = (prop->position - SystemHolder.instance.playerObject.transform.position).sqrMagnitude;
                // Squared distances are compared, so this means a radius of 90 units.
                if (distance <= SystemSync.FADEIN_DISTANCE * SystemSync.FADEIN_DISTANCE)
                {
                    LiveKey liveKey = getLiveKey(prop);
                    // Only props with no object under their current key are instantiated; an
                    // existing object is left as it is.
                    if (!liveObjects.TryGetValue(liveKey, out var val))
                    {
                        if (!objectPools.TryGetValue(prop->prototypeId, out var objectPool))
                        {
                            objectPool = new GameObjectPool<PropBehaviour>();
                            objectPools.Add(prop->prototypeId, objectPool);
                        }

                        PropBehaviour prefab = PropPrototypes.instance[prop->prototypeId].prefab;

                        val = objectPool.instantiate(prefab);
                        liveObjects[liveKey] = val;
                        val.transform.SetParent(SystemHolder.instance.liveListObject.transform);

                        // True only after the first sync and within 50 units (2500 squared): a
                        // prop at 40 units counts as new, one at 60 does not, and on the first
                        // sync none does.
                        bool isCloseToPlayer = !isInitialSync && distance < SystemSync.COUNT_AS_NEW_PLACEMENT_DISTANCE * SystemSync.COUNT_AS_NEW_PLACEMENT_DISTANCE;
                        val.transform.position = prop->position;
                        val.transform.eulerAngles = prop->eulerRotation;
                        // The stored handle lets isStillAlive resolve this prop again on later
                        // syncs.
                        val.propHandle = prop->getHandleToSelf();

                        val.resetVisualisation(isCloseToPlayer);
                    }

                    // A maker's output slot follows the stored count on every sync.
                    foreach (var slot in val.GetComponentsInChildren<StackOutputSlotContinuous>(true))
                        slot.SetAmount(prop->data.itemMaker.storedCount);
                }
            }
        }
    }

    /// <summary>
    /// Exact float equality on position and rotation, so any change in either yields a different
    /// key.
    /// </summary>
    public struct LiveKey : IEquatable<LiveKey>
    {
        public PropPrototypeId id;
        public Vec3f position;
        public Vec3f eulerRotation;

        public bool Equals(LiveKey other)
        {
            return id == other.id && position.Equals(other.position) && eulerRotation.Equals(other.eulerRotation);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(id, position, eulerRotation);
        }
    }
}
