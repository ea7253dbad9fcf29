/*
 * Holds only a public flag under an inspector header. The class defines no methods.
 */
using UnityEngine;

public class EnableOnlyInHangar : MonoBehaviour {
    [Header("Объект на котором висит этот скрипт будет включаться только в ангаре")]
    public bool yes = true;

}
