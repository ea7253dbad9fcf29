/*
 * Marks a landing spot for one team's cargo and registers it with CargoSystem on Start. It checks
 * whether the spot is free by sweeping a box down onto it; IsEmpty returns the cached answer,
 * while CheckIfEmpty refreshes it first.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[SkipRename]
public class CargoPlace : MonoBehaviour
{
    [SkipRename]
    public int team = 1;
    [SkipRename]
    public Vector3 halfExtents = new Vector3(2, 2, 2);

    private float emptyCheckCooldown = 10f;
    private float emptyCheckNext = 0f;
    private bool isEmpty = true;

    RaycastHit raycastResult;

    void Start()
    {
        CargoSystem.RegisterCargoPlace(this);
    }
    // Update is called once per frame
    void Update()
    {
    }

    void RefreshEmpty()
    {
        // The box starts 10 units above the spot and travels 9.7 minus the half-height, so 7.7
        // units by default; any hit marks the spot occupied.
        if (Physics.BoxCast(transform.position + transform.up * 10f, halfExtents, -transform.up, out raycastResult, Quaternion.identity, 9.7f - halfExtents.y))
        {
            Debug.DrawLine(transform.position, transform.position + transform.up * halfExtents.y, Color.red, 10f);
            isEmpty = false;
        }
        else
        {
            Debug.DrawLine(transform.position, transform.position + transform.up * halfExtents.y, Color.green, 10f);
            isEmpty = true;
        }
    }

    public bool IsEmpty()
    {
        return isEmpty;
    }

    public bool CheckIfEmpty()
    {
        RefreshEmpty();
        return IsEmpty();
    }
}
