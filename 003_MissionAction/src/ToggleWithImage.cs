/*
 * Adds to a Toggle an event that carries the inverted value, and a sprite property for an optional
 * Image.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleWithImage : MonoBehaviour
{
    [SerializeField]
    Image Image;
    public UnityEventExtensions.Bool OnValueChangedInverted;

    private Toggle ToggleValue;
    /// <summary>
    /// Lazily fetches and caches the Toggle so the property works even before Awake.
    /// </summary>
    public Toggle Toggle
    {
        get
        {
            if (null == ToggleValue)
            {
                ToggleValue = GetComponent<Toggle>();
            }
            return ToggleValue;
        }
    }

    public Sprite Sprite
    {
        get
        {
            // With no Image assigned, the getter returns null and the setter does nothing.
            if (Image != null)
            {
                return Image.sprite;
            }
            return null;
        }
        set
        {
            if (Image != null)
            {
                Image.sprite = value;
            }
        }
    }
    
    void Awake()
    {
        ToggleValue = GetComponent<Toggle>();
        // Each value change re-raises OnValueChangedInverted with the opposite value, so turning
        // the toggle on sends false.
        ToggleValue.onValueChanged.AddListener((value) =>
        {
            OnValueChangedInverted.Invoke(!value);
        });
    }

    void OnDestroy()
    {
        ToggleValue.onValueChanged.RemoveAllListeners();
    }
}
