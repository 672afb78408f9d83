/// <summary>
/// Cost of making an item, stored on its prototype.
/// </summary>
public class Recipe
{
    public int cost;
}
