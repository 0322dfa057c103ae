using System.Collections.Generic;
using UnityEngine;

public class BattleUManager : MonoBehaviour
{
    // What the battle screen shows as won or lost.
    public Dictionary<ResourceType, int> resourcesLoot = new Dictionary<ResourceType, int>();
}
