using UnityEngine;

/// <summary>
/// A part of a prop's object that shows some of the prop's state.
/// </summary>
public class MachinePart : MonoBehaviour
{
    [HideInInspector] public GameObject owner;

    protected virtual void Awake()
    {
        owner = GetComponentInParent<PropBehaviour>().gameObject;
    }

    public virtual void resetVisualization()
    {
    }
}
