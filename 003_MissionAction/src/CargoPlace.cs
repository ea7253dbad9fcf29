/*
 * A cargo landing spot that registers with CargoSystem on start and, when asked, box-casts
 * downward to find whether something occupies it, caching the answer.
 */
using System;
using UnityEngine;
using Beebyte.Obfuscator;

[SkipRename]
public class CargoPlace : MonoBehaviour
{
    [SkipRename] public int team = 1;
    [SkipRename] public Vector3 halfExtents = new Vector3(2f, 2f, 2f);
    private float emptyCheckCooldown = 10f;
    private float emptyCheckNext = 0;
    private bool isEmpty = true;
    private RaycastHit raycastResult;
    // Use this for initialization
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
        // The world-aligned box starts 10 units up and travels 9.7 minus its half height, so with
        // a half height of 2 its bottom stops 0.3 units above the spot.
        if (Physics.BoxCast(transform.position + transform.up * 10f, halfExtents, -transform.up, out raycastResult,
            Quaternion.identity, 9.7f - halfExtents.y))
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

    /// <summary>
    /// Returns the cached result, which CheckIfEmpty refreshes first.
    /// </summary>
    public Boolean IsEmpty()
    {
        return isEmpty;
    }

    public bool CheckIfEmpty()
    {
        RefreshEmpty();
        return IsEmpty();
    }
}
