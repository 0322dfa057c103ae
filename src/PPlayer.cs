/*
 * Keeps the player's state in static fields shared game-wide: name, both ratings from 0, three PvP
 * enemy slots and scenario unlock times.
 */
using System.Collections.Generic;

public static class PPlayer
{
    public static string name;
    public static bool man;

    public static Dictionary<ResourceType, int> resources = new Dictionary<ResourceType, int>
    {
        { ResourceType.RatingPvP, 0 },
        { ResourceType.RatingTD, 0 }
    };

    public static PvpInfo[] pvpEnemies = new PvpInfo[3];

    // Unlock time of each scenario, in Unix seconds.
    public static Dictionary<string, double> scenariosUnlock = new Dictionary<string, double>();
}
