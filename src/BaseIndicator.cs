/*
 * Unity component that keeps an on/off value and lets subclasses react when it is set.
 */
using UnityEngine;

public class BaseIndicator : MonoBehaviour
{
    public bool state;

    public virtual void SetState(bool state)
    {
        this.state = state;
    }
}
