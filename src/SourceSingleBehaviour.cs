using UnityEngine;

/// <summary>
/// Editor data that SystemSync copies into the prop when the scene's props move into the world.
/// </summary>
public class SourceSingleBehaviour : MonoBehaviour
{
    public FluidPrototypeId editorOnly_fluidType;
}
