/*
 * Creates nodes with their connection points and works out each tick which nodes and points are
 * satisfied. addNode allocates a node, then one connection point per prototype, giving each point
 * its owner and index. update walks the allocated nodes in slab order in two passes. It relies on
 * PropLogic.outputPointSatisfied to decide outputs.
 */
using System.Collections.Generic;

public static class NodeLogic
{
    public static unsafe NodeHandle addNode(World world, List<ConnectionPointPrototype> connections)
    {
        // The node is allocated first so that each new point can record it as owner.
        var handle = world.nodes.allocate();
        for (int i = 0; i < connections.Count; i++)
        {
            var pointHandle = world.connectionPoints.allocate();
            ConnectionPoint* point = world.get(pointHandle);
            point->owner = handle;
            // indexInOwner matches the prototype's position, so point i of the node comes from
            // connections[i].
            point->indexInOwner = i;
            point->connectionType = connections[i].connectionType;
            point->staticItemType = connections[i].staticItemType;
            world.get(handle)->addConnectionPoint(pointHandle);
        }
        return handle;
    }

    /// <summary>
    /// Inputs first, from the outputs of the tick before: an input is satisfied when its pipe links
    /// it to a satisfied output of its item type, and a node when all its typed inputs are. Then
    /// each output, by PropLogic's rule.
    /// </summary>
    public static unsafe void update(World world)
    {
        for (int i = 0; i < world.nodes.slabs.size; i++)
        {
            Node* node = world.nodes.slabs.get(i);
            if (!node->slabHeader.allocated)
                continue;

            // A node starts satisfied and only a typed, unsatisfied input clears this.
            node->satisfied = true;
            for (int j = 0; j < node->connectionPointCount; j++)
            {
                ConnectionPoint* point = world.get(node->getConnectionPoint(j));
                if (point->connectionType != ConnectionPointType.Input)
                    continue;

                // source is null when the link resolves to no point, for example an unlinked
                // input, which then stays unsatisfied.
                ConnectionPoint* source = world.tryGet(point->pipeLink);
                point->satisfied = source != null
                    && source->connectionType == ConnectionPointType.Output
                    && source->satisfied
                    && source->staticItemType == point->staticItemType;
                // A None-typed input still gets its own satisfied flag but never blocks the node.
                // A Plasma input linked to a satisfied Spark output fails the type match and
                // clears the node.
                if (point->staticItemType != FluidPrototypeId.None && !point->satisfied)
                    node->satisfied = false;
            }
        }

        // Outputs are set only after every input is read. In a single pass, an input's result
        // would depend on slab order, since it could see an output already updated this tick.
        for (int i = 0; i < world.nodes.slabs.size; i++)
        {
            Node* node = world.nodes.slabs.get(i);
            if (!node->slabHeader.allocated)
                continue;

            for (int j = 0; j < node->connectionPointCount; j++)
            {
                ConnectionPoint* point = world.get(node->getConnectionPoint(j));
                if (point->connectionType == ConnectionPointType.Output)
                    point->satisfied = PropLogic.outputPointSatisfied(world, node, point);
            }
        }
    }
}
