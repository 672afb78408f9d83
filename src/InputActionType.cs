/// <summary>
/// Kind of queued player action; None is the default, unset value.
/// </summary>
public enum InputActionType
{
    None,
    DeleteProp,
    CollectMakerOutput,
}
