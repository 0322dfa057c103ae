using UnityEngine;

// The PvP scene's manager.
public class PvPSManager : MonoBehaviour
{
}
