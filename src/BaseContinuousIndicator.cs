/*
 * Unity component that keeps a continuous value and lets subclasses react when it is set.
 */
using UnityEngine;

public class BaseContinuousIndicator : MonoBehaviour
{
    public float state;

    public virtual void SetState(float state)
    {
        this.state = state;
    }
}
