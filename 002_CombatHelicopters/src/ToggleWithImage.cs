/*
 * Pairs a Toggle with an Image whose sprite can be read and set through Sprite. Every toggle
 * change is re-raised as OnValueChangedInverted with the opposite value. Awake subscribes that
 * forwarding to the toggle, and OnDestroy clears the toggle's runtime listeners.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleWithImage : MonoBehaviour
{
    [SerializeField]
    Image Image;

    Toggle _toggleValue; 
    public Toggle Toggle
    {
        get
        {
            // The lazy fetch lets callers read Toggle even before Awake has run.
            if (null == _toggleValue)
            {
                _toggleValue = GetComponent<Toggle>(); 
            }
            return _toggleValue;
        }
    }
    
    public Sprite Sprite
    {
        get
        {
            // With no Image assigned, reads return null and writes are ignored.
            return Image != null ?
                Image.sprite :
                null;
        }
        set
        {
            if (Image != null)
            {
                Image.sprite = value;
            }
        }
    }

    //-------------------------------------------------------------------------------
    // Raised with the inverse of the toggle's value.

    public UnityEventExtensions.Bool OnValueChangedInverted;

    //-------------------------------------------------------------------------------
    void Awake()
    {
        _toggleValue = GetComponent<Toggle>();
        // A change to true raises OnValueChangedInverted with false, and the reverse.
        _toggleValue.onValueChanged.AddListener((value) =>
        {
            OnValueChangedInverted.Invoke(!value);
        });
    }

    void OnDestroy()
    {
        // RemoveAllListeners clears every runtime listener on this toggle's event, not only the
        // one added in Awake.
        _toggleValue.onValueChanged.RemoveAllListeners();
    }

    //-------------------------------------------------------------------------------

}
