/*
 * Keeps its GameObject alive across scene loads by calling DontDestroyOnLoad in Awake.
 */
using UnityEngine;

public class DestroyDisabler : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

}
