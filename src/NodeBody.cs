/*
 * Collects every connection point body under this object, including inactive ones.
 */
using UnityEngine;

public class NodeBody : MonoBehaviour
{
    [HideInInspector] public ConnectionPointBody[] myConnectionPointBodies;

    void Awake()
    {
        myConnectionPointBodies = GetComponentsInChildren<ConnectionPointBody>(true);
    }
}
