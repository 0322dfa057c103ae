/*
 * Counts the device as online for any reachability but NotReachable.
 */
using UnityEngine;

public class Onliner
{
    public static bool isConnectedToInternet
    {
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }
}
