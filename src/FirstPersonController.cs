using UnityEngine;

public class FirstPersonController : MonoBehaviour
{
    public bool mouselookActive;
    public bool movementActive;
    public float interactionDistance = 5f;

    /// <summary>
    /// What the player looks at, from the last updateRaycast; null for nothing interactable.
    /// </summary>
    [HideInInspector] public IInteractable lookedAt;

    public void updateRaycast()
    {
        lookedAt = null;
        if (Physics.Raycast(transform.position, transform.forward, out RaycastHit hit, interactionDistance))
            lookedAt = hit.collider.GetComponentInParent<IInteractable>();
    }

    public void teleport(Vector3 position, Vector3 rotation)
    {
        transform.position = position;
        transform.eulerAngles = rotation;
    }
}
