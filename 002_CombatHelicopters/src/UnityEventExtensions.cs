/*
 * Serializable UnityEvent subclasses with bool, int, string, int-and-bool and TechTreeManager
 * arguments. Unity serializes these concrete, non-generic classes, so their listeners can be wired
 * in the Inspector.
 */
using UnityEngine.Events;

public static class UnityEventExtensions
{
    [System.Serializable]
    public class Bool : UnityEvent<bool> { }

    [System.Serializable]
    public class Int : UnityEvent<int> { }

    [System.Serializable]
    public class String : UnityEvent<string> { }

    [System.Serializable]
    public class IntBool : UnityEvent<int, bool> { }

    [System.Serializable]
    public class TechTreeManager : UnityEvent<ServerCommon.DataClasses.TechTreeManager> { }
}
