/*
 * Turns a Keybind's slots into one number per frame instead of edge flags. A held key or mouse
 * button yields KeyFactor, and an axis on the slot's side yields its magnitude times AxisFactor;
 * the largest result across slots wins. Reading Value refreshes lazily through the shared Update,
 * which also clears IsDirty for the inherited flags.
 */
using UnityEngine;

/// <summary>
/// Used for Axis inputs (so that they can be adjusted)
/// Otherwise it's just a Keybind
/// </summary>
public class ValueKeybind : Keybind
{
    private float _Value;

    private float KeyFactor = 1f;
    private float AxisFactor = 1f;
    
    public ValueKeybind(string tag, float keyFactor, float axisFactor) 
        : base(tag)
    {
        KeyFactor = keyFactor;
        AxisFactor = axisFactor;
    }

    public float Value
    {
        get
        {
            if (IsDirty)
            {
                Update();
            }
            return _Value;
        }
    }

    /// <summary>
    /// Replaces Keybind's flag logic, so only Value is computed here and the inherited down,
    /// pressed and up fields are not set.
    /// </summary>
    protected override void UpdateState()
    {
        _Value = 0;

        for (int i = 0; i < Keys.Count; ++i)
        {
            KeybindParameters kt = Keys[i];
                
            switch (kt.Type)
            {
                case KeybindParameters.KeyType.None:
                    break;
                case KeybindParameters.KeyType.Key:
                    {
                        if (Input.GetKey(kt.KeyCode))
                        {
                            _Value = Mathf.Max(_Value, KeyFactor);
                        }
                        break;
                    }
                case KeybindParameters.KeyType.Axis:
                    {
                        float axis = Input.GetAxis(kt.AxisName);
                        if (axis != 0 && kt.AxisPositive == (axis > 0))
                        {
                            // With AxisFactor 400, a wheel reading of -0.1 on a negative-side slot
                            // gives 40; taking the maximum means two held inputs do not add up.
                            _Value = Mathf.Max(_Value, Mathf.Abs(axis) * AxisFactor); //absolute value, so we can have two keys for one axis
                        }
                        break;
                    }
                case KeybindParameters.KeyType.Mouse:
                {
                    if (Input.GetMouseButton(kt.MouseButton))
                    {
                        _Value = Mathf.Max(_Value, KeyFactor);
                    }
                    break;
                }
                default:
                    Debug.LogError("Unsupported key type: " + kt.Type);
                    break;
            }
        }
    }
}
