/*
 * Shows one helmet model under ModelRoot and dresses it from a PlayersHat. SetHelmet swaps the
 * instance when the prefab changes and toggles NoHelmetIcon. It reports the new instance and
 * prefab through OnPrefabReplaced, whose signature matches HelmetRotator.OnHatPrefabReplaced.
 * SetHat swaps the model first if needed, then copies the paint, sticker and flag textures onto
 * the instance's HelmetCustomizer. It calls the customizer's Refresh once, and only when something
 * changed.
 */
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.WorldCommon.UI.Hats;
using System;
using UnityEngine;
using UnityEngine.Events;

public class HelmetView : MonoBehaviour
{
    public GameObject CurrentHelmet
    {
        get { return CurrentHelmetInstance; }
    }

    public GameObject CurrentPrefab
    {
        get { return HelmetPrefab; }
    }

    /// <summary>
    /// Null when there is no instance or the instance has no HelmetCustomizer; SetHat then skips
    /// all texture work.
    /// </summary>
    public HelmetCustomizer HelmetCustomizer
    {
        get
        {
            GameObject currentHelmet = CurrentHelmet;

            if (currentHelmet != null)
            {
                return currentHelmet.GetComponent<HelmetCustomizer>();
            }

            return null;
        }    
    }

    public HelmetRotator HelmetRotator
    {
        get 
        { 
            return GetComponent<HelmetRotator>();
        }    
    }

    [SerializeField] private GameObject HelmetPrefab;
    [SerializeField] private Transform ModelRoot;
    [SerializeField] private GameObject BackgroundPrefab;
    [SerializeField] private Transform BackgroundRoot;
    [SerializeField] private GameObject NoHelmetIcon;
    private Transform Background;
    private GameObject CurrentHelmetInstance;
    [Serializable] public class TwoGameObjectsEvent : UnityEvent<GameObject, GameObject> { }
    public TwoGameObjectsEvent OnPrefabReplaced = new TwoGameObjectsEvent();
    private bool hatIsSet;

    /// <summary>
    /// Returns early for the prefab already shown unless forced, so repeated calls don't respawn
    /// the model.
    /// </summary>
    public void SetHelmet(GameObject prefab, bool forced = false)
    {
        if (!forced && prefab == HelmetPrefab)
        {
            return;
        }

        if (CurrentHelmetInstance != null)
        {
            // The old instance goes to Recycle before any replacement is created.
            CurrentHelmetInstance.Recycle();
        }

        if (prefab != null)
        {
            // Passing false keeps the prefab's local position, rotation and scale under ModelRoot.
            CurrentHelmetInstance = Instantiate(prefab, ModelRoot, false);
            HelmetPrefab = prefab;

            NoHelmetIcon.SetActive(false);
        }
        else
        {
            CurrentHelmetInstance = null;
            HelmetPrefab = null;
            NoHelmetIcon.SetActive(true);
        }

        // Also fires when the helmet is cleared, with both arguments null.
        OnPrefabReplaced.Invoke(CurrentHelmetInstance, HelmetPrefab);
    }

    public void SetHat(PlayersHat hat)
    {
        HelmetsCustomizationOptions opt = HatsManager.Instance.Options;
        bool wasUpdate = false;

        if (CurrentPrefab != hat.Model.Prefab)
        {
            SetHelmet(hat.Model.Prefab);
            wasUpdate = true;
        }

        // Read after a possible SetHelmet, so it refers to the new instance.
        HelmetCustomizer customizer = HelmetCustomizer;

        if (customizer != null && customizer.PaintTexture != hat.Paint.Texture)
        {
            customizer.PaintTexture = hat.Paint.Texture;
            wasUpdate = true;
        }

        if (customizer != null)
        {
            // A hat without a sticker clears the sticker texture; the flag below follows the same
            // rule.
            if (null == hat.Sticker)
            {
                if (customizer.StickerTexture != null)
                {
                    customizer.StickerTexture = null;
                    wasUpdate = true;
                }
            }
            else if (customizer.StickerTexture != hat.Sticker.Texture)
            {
                customizer.StickerTexture = hat.Sticker.Texture;
                wasUpdate = true;
            }


            if (null == hat.Flag)
            {
                if (customizer.FlagTexture != null)
                {
                    customizer.FlagTexture = null;
                    wasUpdate = true;
                }
            }
            else if (customizer.FlagTexture != hat.Flag.Texture)
            {
                customizer.FlagTexture = hat.Flag.Texture;
                wasUpdate = true;
            }
        }

        if (wasUpdate)
        {
            if (customizer != null)
            {
                customizer.Refresh();
            }
            // Set only when SetHat applied a change, not on every call.
            hatIsSet = true;
        }

    }

    private void Awake()
    {
        // HelmetPrefab already holds the serialized prefab here, so forced is needed to get past
        // the same-prefab check and create the instance.
        if(!hatIsSet)
        SetHelmet(HelmetPrefab, true);
    }
}
