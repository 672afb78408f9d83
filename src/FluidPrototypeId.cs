/// <summary>
/// Item type carried by a connection point; None never blocks a node.
/// </summary>
public enum FluidPrototypeId
{
    None,
    Spark,
    Plasma,
    Nanites,
}
