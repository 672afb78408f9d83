/// <summary>
/// Direction of a connection point: an input takes from a linked output.
/// </summary>
public enum ConnectionPointType
{
    Input,
    Output,
}
