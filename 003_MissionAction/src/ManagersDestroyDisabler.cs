/*
 * Keeps the singleton's game object alive across scene loads, but only for the instance the base
 * Awake accepts.
 */
using UnityEngine;

public class ManagersDestroyDisabler : SingletonRecycling<ManagersDestroyDisabler>
{
    protected void Awake()
    {
        base.Awake();

        if (this == Instance)
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
