/*
 * On Awake, clones the assigned object under this transform, keeping its local position, and names
 * the copy after both objects.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoInstantiator : MonoBehaviour
{
    [SerializeField] GameObject Original = null;

    void Awake()
    {
        if(Original != null)
        {
            GameObject go = GameObject.Instantiate(Original, transform, false);
            go.name = string.Format("{0} by {1}", Original.name, gameObject.name);
        }
    }
}
