/*
 * Queues this player's actions, each with a rising sequence number, and applies batches of actions
 * to the world. The add overloads wrap each payload in an InputAction and number it. The network
 * managers pass myInputActions, or actions received from a client, to apply.
 */
using System.Collections.Generic;

public class InputActionManager
{
    /// <summary>
    /// This player's actions not yet handed to the network manager.
    /// </summary>
    public List<InputAction> myInputActions = new List<InputAction>();
    /// <summary>
    /// Starts at zero and is pre-incremented, so the first action is 1 and zero never marks a real
    /// action.
    /// </summary>
    int lastSequenceNumber;

    public void add(DeletePropData data)
    {
        add(new InputAction() { type = InputActionType.DeleteProp, deleteProp = data });
    }

    public void add(CollectMakerOutputData data)
    {
        add(new InputAction() { type = InputActionType.CollectMakerOutput, collectMakerOutput = data });
    }

    void add(InputAction action)
    {
        action.sequenceNumber = ++lastSequenceNumber;
        myInputActions.Add(action);
    }

    /// <summary>
    /// Applies the actions in order, then empties the list.
    /// </summary>
    public static unsafe void apply(World world, List<InputAction> actions)
    {
        foreach (var action in actions)
        {
            switch (action.type)
            {
                case InputActionType.DeleteProp:
                    // Deleting a prop that no longer resolves does nothing.
                    deleteProp(world, action.deleteProp.prop.propHandle);
                    break;
                case InputActionType.CollectMakerOutput:
                    Prop* prop = world.tryGet(action.collectMakerOutput.prop.propHandle);
                    // A stale handle is skipped, so duplicate or late actions are harmless.
                    if (prop != null)
                        PropLogic.tryCollectItems(world, prop);
                    break;
            }
        }
        // Clearing the caller's own list keeps the same actions from being applied twice.
        actions.Clear();
    }

    static unsafe void deleteProp(World world, PropHandle handle)
    {
        Prop* prop = world.tryGet(handle);
        if (prop == null)
            return;

        // Each node's connection points are freed before the node itself. The prop is freed last
        // because the loop still reads its node list.
        for (int i = 0; i < prop->nodeCount; i++)
        {
            Node* node = world.get(prop->getNode(i));
            for (int j = 0; j < node->connectionPointCount; j++)
                world.connectionPoints.free(node->getConnectionPoint(j));
            world.nodes.free(prop->getNode(i));
        }
        world.props.free(handle);
    }
}
