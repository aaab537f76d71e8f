/*
 * Calls ITMGContext.GetInstance once at startup, before the first scene loads.
 */
using GME;
using UnityEngine;

public class TMGAutoLoader
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void InitializeBeforeSceneLoad()
    {
        ITMGContext.GetInstance();
    }
}
