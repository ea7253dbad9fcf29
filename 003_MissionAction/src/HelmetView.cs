/*
 * Shows one helmet model under a root transform, swapping instances when the prefab changes and
 * showing a placeholder icon when there is none. SetHelmet recycles the old instance, spawns the
 * new one and raises OnPrefabReplaced with the instance and the prefab; a HelmetRotator can use
 * this to pick up the new transform. SetHat builds on SetHelmet. It swaps the model only if the
 * prefab differs, then copies paint, sticker and flag textures onto the instance's
 * HelmetCustomizer, and refreshes it only when something actually changed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HelmetView : MonoBehaviour
{
    /// <summary>
    /// A serializable subclass, so that the two-argument event can be wired in the inspector.
    /// </summary>
    [System.Serializable]
    public class TwoGameObjectsEvent : UnityEvent<GameObject, GameObject> { }

    [SerializeField]
    GameObject HelmetPrefab;
    [SerializeField]
    Transform ModelRoot;

    [SerializeField]
    GameObject BackgroundPrefab;
    [SerializeField]
    Transform BackgroundRoot;

    Transform Background;

    [SerializeField]
    GameObject NoHelmetIcon;

    GameObject CurrentHelmetInstance;
    /// <summary>
    /// The live instance in the scene, as opposed to CurrentPrefab, which is the asset it was
    /// created from.
    /// </summary>
    public GameObject CurrentHelmet { get { return CurrentHelmetInstance; } }

    public GameObject CurrentPrefab { get { return HelmetPrefab; } }

    /// <summary>
    /// Looked up on every access, so it always reflects whichever instance is current, or null when
    /// there is none.
    /// </summary>
    public HelmetCustomizer HelmetCustomizer
    {
        get
        {
            var curent_helmet = CurrentHelmet;
            return curent_helmet != null ? curent_helmet.GetComponent<HelmetCustomizer>() : null;
        }
    }

    public HelmetRotator HelmetRotator { get { return GetComponent<HelmetRotator>(); } }

    public TwoGameObjectsEvent OnPrefabReplaced = new TwoGameObjectsEvent();

    public void SetHelmet(GameObject prefab, bool forced = false)
    {
        // Passing the same prefab does nothing unless forced. Awake forces it so that the
        // serialized prefab gets instantiated even though it already equals HelmetPrefab.
        if (false == forced && prefab == HelmetPrefab)
        {
            return;
        }

        if (null != CurrentHelmetInstance)
        {
            CurrentHelmetInstance.Recycle();
        }

        if (null != prefab)
        {
            // Passing false for worldPositionStays keeps the prefab's local position, rotation and
            // scale relative to ModelRoot.
            CurrentHelmetInstance = Instantiate(prefab, ModelRoot, false) as GameObject;
            HelmetPrefab = prefab;

            NoHelmetIcon.SetActiveWithTest(false);
        }
        else
        {
            CurrentHelmetInstance = null;
            HelmetPrefab = null;

            NoHelmetIcon.SetActiveWithTest(true);
        }

        // Raised in both the spawn case and the cleared case; with a null prefab, both arguments
        // are null.
        OnPrefabReplaced.Invoke(CurrentHelmetInstance, HelmetPrefab);
    }

    bool hatIsSet = false;

    public void SetHat(PlayersHat hat)
    {
        var config = HatsManager.Instance.Options;

        var is_hat_changed = false;
        if (CurrentPrefab != hat.Model.Prefab)
        {
            SetHelmet(hat.Model.Prefab);
            is_hat_changed = true;
        }

        // Read after any SetHelmet call above, so it belongs to the new instance.
        var customizer = HelmetCustomizer;
        if (customizer != null && customizer.PaintTexture != hat.Paint.Texture)
        {
            customizer.PaintTexture = hat.Paint.Texture;
            is_hat_changed = true;
        }

        if (customizer != null)
        {
            // A hat without a sticker clears the texture, but this counts as a change only if a
            // texture was set.
            if (null == hat.Sticker)
            {
                if (customizer.StickerTexture != null)
                {
                    customizer.StickerTexture = null;
                    is_hat_changed = true;
                }
            }
            else if (customizer.StickerTexture != hat.Sticker.Texture)
            {
                customizer.StickerTexture = hat.Sticker.Texture;
                is_hat_changed = true;
            }
        }

        if (customizer != null)
        {
            if (null == hat.Flag)
            {
                if (customizer.FlagTexture != null)
                {
                    customizer.FlagTexture = null;
                    is_hat_changed = true;
                }
            }
            else if (customizer.FlagTexture != hat.Flag.Texture)
            {
                customizer.FlagTexture = hat.Flag.Texture;
                is_hat_changed = true;
            }
        }

        // The customizer is refreshed, and hatIsSet is raised, only when at least one part
        // differed from what was already shown.
        if (is_hat_changed)
        {
            if (customizer != null)
            {
                customizer.Refresh();
            }
            hatIsSet = true;
        }
    }

    void Awake()
    {
        // If SetHat has already applied a hat, the serialized default prefab is not instantiated
        // over it.
        if (!hatIsSet)
        {
            SetHelmet(HelmetPrefab, true);
        }
    }
}
