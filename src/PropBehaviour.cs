using UnityEngine;

/// <summary>
/// A prop's object in the scene: placed in the editor (then moved into the world), or a pooled
/// mirror of a world prop.
/// </summary>
public class PropBehaviour : MonoBehaviour
{
    public PropPrototypeId PropPrototypeId;
    [HideInInspector] public PropHandle propHandle;
    [HideInInspector] public NodeBody[] myNodeBodies;

    public PropBehaviour()
    {
    }

    public PropBehaviour(PropPrototypeId id)
    {
        PropPrototypeId = id;
    }

    void Awake()
    {
        // Node bodies in child order, which is the prototype's node order.
        myNodeBodies = GetComponentsInChildren<NodeBody>(true);
    }

    public void resetVisualisation(bool isNewPlacement)
    {
        foreach (var part in GetComponentsInChildren<MachinePart>(true))
            part.resetVisualization();
    }
}
