/// <summary>
/// Research topics whose values index ResearchData bits.
/// </summary>
public enum ResearchId
{
    Base,
    Pipes,
}
