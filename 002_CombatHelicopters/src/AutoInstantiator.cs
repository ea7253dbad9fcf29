/*
 * In Awake, clones the assigned object as a child of this one, naming the clone after both.
 */
using UnityEngine;

public class AutoInstantiator : MonoBehaviour
{
    [SerializeField]
    private GameObject Original;


    void Awake()
    {
        if (Original != null)
        {
            var clone = Instantiate(Original, transform);
            clone.name = Original.name + " by " + gameObject.name;
        }
    }

}
