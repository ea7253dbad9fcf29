/*
 * Keeps this object at the mouse position plus Offset, reapplied in Awake, Start and every Update.
 */
using UnityEngine;

public class UIMouseFollower : MonoBehaviour
{
    [SerializeField]
    private Vector3 Offset = Vector3.zero;

    public void Refresh()
    {
        transform.position = Input.mousePosition + Offset;
    }

    private void Awake()
    {
        Refresh();
    }

    private void Start()
    {
        Refresh();
    }

    private void Update()
    {
        Refresh();
    }
}
