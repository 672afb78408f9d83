using System.Collections.Generic;
using UnityEngine;

public static class Constants
{
    public static string profileFolder => Application.persistentDataPath;

    public const long machineMakerGoalJuiceNeeded = 3600;

    /// <summary>
    /// Goal juice per second that one satisfied sink node gives, by the item type of its point 0.
    /// </summary>
    public static readonly Dictionary<FluidPrototypeId, int> goalSinkNodeValues = new Dictionary<FluidPrototypeId, int>()
    {
        { FluidPrototypeId.None, 0 },
        { FluidPrototypeId.Spark, 1 },
        { FluidPrototypeId.Plasma, 4 },
        { FluidPrototypeId.Nanites, 16 },
    };

    /// <summary>
    /// Research points needed in all for each substrate, in order.
    /// </summary>
    public static readonly long[] substrateCosts = { 600, 1800, 4200, 9000, 18600, 37800 };
}
