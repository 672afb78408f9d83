/// <summary>
/// Interaction modes the player can use; only Normal exists.
/// </summary>
public enum InteractionMode
{
    Normal,
}
