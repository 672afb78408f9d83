/// <summary>
/// Research topic tied to a research node.
/// </summary>
public struct ResearchNodeData
{
    public ResearchId researchId;
}
