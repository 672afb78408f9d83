/*
 * Assigns one randomly chosen mesh from meshOptions once, then removes this component.
 */
using UnityEngine;

public class RandomMeshOnStart : MonoBehaviour
{
    public Mesh[] meshOptions;

    void Start()
    {
        GetComponent<MeshFilter>().mesh = meshOptions[Random.Range(0, meshOptions.Length)];
        Destroy(this);
    }
}
