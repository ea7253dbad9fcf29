/*
 * Spawns a tooltip from a prefab when the pointer enters this object and recycles it when the
 * pointer leaves or the object is disabled. The prefab's Texts component receives LocalizationID,
 * which Awake sizes to match its elements. The tooltip is parented to Parent, else a transform
 * ParentSteps levels up, else the direct parent, else this object. It either follows the mouse or
 * snaps to TargetPosition.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

// Use for place tooltip, for example,
// 1. use prefab, set reference
// 2. place in hierarchy
// 3. resize array LocalizationID
[RequireComponent(typeof(EventTrigger))]
public class Tooltip : MonoBehaviour
{
    [SerializeField]
    GameObject TooltipPrefab;
    // 0.1 - use Parent instead parent
    public Transform Parent = null;
    // 0.2 - find parent by steps instead of parent reference
    public int ParentSteps = -1;

    // 0.3 - sometimes should autopostion the obsercer
    [SerializeField]
    RectTransform TargetPosition = null;

    public string[] LocalizationID;

    EventTrigger EventTrigger;
    GameObject TooltipInstance = null;

    /// <summary>
    /// Only changes the stored entry; the new text appears the next time a tooltip is spawned,
    /// because texts are applied at spawn.
    /// </summary>
    public void SetTexts(int index, string text)
    {
        if (0 <= index && index < LocalizationID.Length) 
        {
            LocalizationID[index] = text;
        }
        else
        {
            Debug.LogWarningFormat("Tooltip.SetTexts(index={0}, LocalizationID.Length={1} text='{2}') ERROR : wrong index", index, LocalizationID.Length, text);
        }
    }

    /// <summary>
    /// Walks upSteps parents up and returns null when the hierarchy ends too early; 0 returns this
    /// transform, 2 returns the grandparent, and 2 on an object whose parent is a root returns
    /// null.
    /// </summary>
    Transform TryFindParent(int upSteps)
    {
        int steps = 0;
        Transform t = transform;
        for (; steps < upSteps && t != null; t = t.parent, steps++)
        {
        }

        if (steps == upSteps)
        {
            return t;
        }
        return null;
    }

    void OnPointerEnter(BaseEventData data)
    {
        if (null == TooltipPrefab)
        {
            Debug.LogWarningFormat("Tooltip.OnPointerEnter TooltipPrefab does not set to '{0}'", name);
            return;
        }

        // At most one tooltip exists at a time, so repeated enters while it is shown do nothing.
        if (null == TooltipInstance)
        {
            // A null result from the step search falls back to this object's own transform.
            Transform parent = Parent != null ? Parent : ParentSteps != -1 ? TryFindParent(ParentSteps) : transform.parent != null ? transform.parent : transform;
            if (parent == null)
            {
                parent = transform;
            }
            TooltipInstance = TooltipPrefab.Spawn(parent);
            Texts texts = TooltipInstance.GetComponent<Texts>();
            if (texts)
            {
                texts.SetTexts(LocalizationID);
            }

            UIMouseFollower follower = TooltipInstance.GetComponent<UIMouseFollower>();
            if (follower != null)
            {
                // Mouse following applies only when no fixed target is set.
                follower.enabled = null == TargetPosition;
            }

            AutoPositionByScreenFrame autoPositioner = TooltipInstance.GetComponent<AutoPositionByScreenFrame>();

            // With a target, the tooltip starts at the target's position and the screen-frame
            // positioner is pointed at it; otherwise that positioner is turned off.
            if (TargetPosition != null)
            {
                TooltipInstance.transform.position = TargetPosition.position;
                if (autoPositioner != null)
                {
                    autoPositioner.Traget = TargetPosition;
                    autoPositioner.enabled = true;
                }
            }
            else if (autoPositioner != null)
            {
                autoPositioner.enabled = false;
            }

        }
    }

    void OnPointerExit(BaseEventData data)
    {
        HideTooltip();
    }

    void HideTooltip()
    {
        // TooltipInstance is cleared after Recycle, so a later hover spawns a new one.
        if (null != TooltipInstance)
        {
            TooltipInstance.Recycle();
            TooltipInstance = null;
        }
    }

    /// <summary>
    /// Requires TooltipPrefab to have a Texts component. Resizing keeps existing IDs, drops extras
    /// and leaves new slots null, which Texts.SetTexts hides.
    /// </summary>
    void Awake()
    {
        EventTrigger = GetComponent<EventTrigger>();
        Texts texts = TooltipPrefab.GetComponent<Texts>();
        Array.Resize(ref LocalizationID, texts.Elements.Length);
    }

    void Start()
    {
        EventTrigger.AddTrigger(EventTriggerType.PointerEnter, OnPointerEnter);
        EventTrigger.AddTrigger(EventTriggerType.PointerExit, OnPointerExit);
    }

    /// <summary>
    /// Removes a shown tooltip so it does not stay on screen while this object is disabled.
    /// </summary>
    void OnDisable()
    {
        HideTooltip();
    }

    /// <summary>
    /// Unregisters the handlers added in Start.
    /// </summary>
    void OnDestroy()
    {
        EventTrigger.DelTrigger(EventTriggerType.PointerEnter, OnPointerEnter);
        EventTrigger.DelTrigger(EventTriggerType.PointerExit, OnPointerExit);
    }
}
