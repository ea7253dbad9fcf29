/*
 * Extends Keybind to report an analog strength for the action in Value. UpdateState keeps the
 * largest contribution over all bindings: a held key or mouse button gives KeyFactor, and a
 * pressed axis gives its magnitude times AxisFactor. Value shares the dirty flag with KeybindBase,
 * so it is recomputed once after each SetDirty.
 */
using System;
using System.Linq;
using UnityEngine;

public class KeybindValue : Keybind
{
	private float _Value;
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

	private float KeyFactor = 1;
	private float AxisFactor = 1;

	public KeybindValue(string tag, float keyFactor, float axisFactor) : base(tag)
	{
		KeyFactor = keyFactor;
		AxisFactor = axisFactor;
	}
	
	protected override void UpdateState()
	{
		// Starting at zero with Mathf.Max keeps the result at 0 or above, e.g. with KeyFactor 1
		// and AxisFactor 0.5, an axis at -0.8 bound to its negative side gives 0.4, or 1 if a
		// bound key is also held.
		_Value = 0;
		for (int i = 0; i < Keys.Count; i++)
		{
			KeybindParameters key = Keys[i];
			switch (key.Type)
			{
				case KeybindParameters.KeyType.None:
					{
						break;
					}
				case KeybindParameters.KeyType.Key:
					{
						if(Input.GetKey(key.KeyCode))
						{
							_Value = Mathf.Max(_Value, KeyFactor);
						}
						break;
					}
				case KeybindParameters.KeyType.Axis:
					{
						float axisValue = Input.GetAxis(key.AxisName);
						bool isPressed = (axisValue != 0) && key.AxisPositive == (axisValue > 0);
						if(isPressed)
						{
							_Value = Mathf.Max(_Value, Mathf.Abs(axisValue) * AxisFactor);
						}
						break;
					}
				case KeybindParameters.KeyType.Mouse:
					{
						if (Input.GetMouseButton(key.MouseButton))
						{
							_Value = Mathf.Max(_Value, KeyFactor);
						}
						break;
					}
				default:
					{
						Debug.LogError("Unsupported key type: " + key.Type);
						break;
					}
			}
		}
	}
}
