/*
 * Shows a tooltip prefab while the pointer is over this object. Pointer-enter spawns one instance
 * under a chosen parent, fills its Texts from LocalizationID, and places it either by mouse
 * following or at TargetPosition. Pointer-exit and OnDisable hand it back through Recycle. Awake
 * sizes LocalizationID to the prefab's Text element count; Start binds the event-trigger handlers
 * and OnDestroy unbinds them.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using CombatHelicopters.HUD;
using CombatHelicopters.HeliborneCommon.Utils;

[RequireComponent(typeof(EventTrigger))]
public class Tooltip : MonoBehaviour
{
    [SerializeField]
    private GameObject TooltipPrefab;
    public Transform Parent;
    /// <summary>
    /// -1 turns this off; any other value is the number of levels to climb from this transform to
    /// reach the parent.
    /// </summary>
    public int ParentSteps = -1;
    /// <summary>
    /// One localization key per Text element of the tooltip; Awake resizes the array.
    /// </summary>
    public string[] LocalizationID;

    [SerializeField]
    private RectTransform TargetPosition;

    EventTrigger EventTrigger;

    /// <summary>
    /// Live tooltip, or null while hidden; at most one exists per Tooltip.
    /// </summary>
    private GameObject TooltipInstance;

    //---------------------------------------------------------------------
    public void SetTexts(int index, string text)
    {
        // An out-of-range index is logged and ignored; a new key takes effect at the next spawn,
        // not on a tooltip already showing.
        if (0 <= index && index < LocalizationID.Length)
        {
            LocalizationID[index] = text;
        }
        else
        {
            Debug.LogWarningFormat(
                    "Tooltip.SetTexts(index={0}, LocalizationID.Length={1} text='{2}') ERROR : wrong index",
                    index,
                    LocalizationID.Length,
                    text);
        }
    }
    //---------------------------------------------------------------------

    Transform TryFindParent(int upSteps)
    {
        int step = 0;
        var tr = transform;
        while (step < upSteps && tr != null)
        {
            tr = tr.parent;
            step++;
        }

        // From a transform two levels below the root, 1 step gives its parent and 2 give the root;
        // 3 give null, and the caller then falls back to this transform.
        return step == upSteps ? tr : null;
    }

    void OnPointerEnter(BaseEventData data)
    {
        if (null == TooltipPrefab)
        {
            Debug.LogWarningFormat("Tooltip.OnPointerEnter TooltipPrefab does not set to '{0}'", name);
            return;
        }

        // A tooltip already showing is left as it is, so repeated enter events never stack copies.
        if (null == TooltipInstance)
        {
            // The parent is chosen in this order: the explicit Parent, then ParentSteps when it
            // isn't -1, then the direct parent, then this transform.
            var parent = Parent != null ?
                Parent :
                ParentSteps != -1 ?
                    TryFindParent(ParentSteps) :
                transform.parent != null ?
                    transform.parent :
                    transform;
            if (parent == null)
            {
                parent = transform;
            }

            TooltipInstance = TooltipPrefab.Spawn(parent);
            var texts = TooltipInstance.GetComponent<Texts>();
            // Unity's bool conversion also treats a destroyed component as missing.
            if ((bool)texts)
            {
                texts.SetTexts(LocalizationID);
            }

            var mouseFollower = TooltipInstance.GetComponent<UIMouseFollower>();
            if (mouseFollower != null)
            {
                // Mouse following runs only when no fixed TargetPosition is set.
                mouseFollower.enabled = (null == TargetPosition);
            }

            var frameTargeting = TooltipInstance.GetComponent<AutoPositionByScreenFrame>();
            // With a target, the tooltip starts at the target's world position and any
            // AutoPositionByScreenFrame is pointed at it; without one, that component is turned
            // off.
            if (TargetPosition != null)
            {
                TooltipInstance.transform.position = TargetPosition.position;

                if (frameTargeting != null)
                {
                    frameTargeting.Traget = TargetPosition;
                    frameTargeting.enabled = true;
                }
            }
            else if (frameTargeting != null)
            {
                frameTargeting.enabled = false;
            }
        }
    }

    //---------------------------------------------------------------------
    void OnPointerExit(BaseEventData data)
    {
        HideTooltip();
    }

    //---------------------------------------------------------------------
    private void HideTooltip()
    {
        if (null != TooltipInstance)
        {
            // The pool takes the instance back; the reference is cleared.
            TooltipInstance.Recycle();
            TooltipInstance = null;
        }
    }


    //---------------------------------------------------------------------
    void Awake()
    {
        EventTrigger = GetComponent<EventTrigger>();

        // Requires TooltipPrefab to be set and to carry a Texts component; Resize keeps existing
        // keys up to the new length and pads with null.
        var texts = TooltipPrefab.GetComponent<Texts>();
        Array.Resize(ref LocalizationID, texts.Elements.Length);
    }

    //---------------------------------------------------------------------
    void Start()
    {
        // Handlers are bound in Start, after Awake has cached the trigger.
        EventTrigger.AddTrigger(EventTriggerType.PointerEnter, OnPointerEnter);
        EventTrigger.AddTrigger(EventTriggerType.PointerExit, OnPointerExit);
    }

    //---------------------------------------------------------------------
    private void OnDisable()
    {
        // Disabling the object also removes its tooltip, so none stays on screen.
        HideTooltip();
    }

    //---------------------------------------------------------------------
    private void OnDestroy()
    {
        EventTrigger.DelTrigger(EventTriggerType.PointerEnter, OnPointerEnter);
        EventTrigger.DelTrigger(EventTriggerType.PointerExit, OnPointerExit);
    }
}
