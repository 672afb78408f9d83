/*
 * Scene marker for a connection point, holding its fluid and direction for editor use.
 */
using UnityEngine;

public class ConnectionPointBody : MonoBehaviour
{
    public FluidPrototypeId editorOnly_fluidType;
    public ConnectionPointType editorOnly_connectionPointType;
}
