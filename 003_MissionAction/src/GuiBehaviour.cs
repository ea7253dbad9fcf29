/*
 * Base for UI components that lazily looks up and caches the RectTransform and Image on the same
 * object. Each getter queries again while its cached value compares equal to null, which includes
 * a missing component.
 */
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;

public class GUIBehaviour : ModernBehaviour
{
	private RectTransform _RectTransform;
	public RectTransform RectTransform
	{
			get
			{
					if (_RectTransform == null)
					{
							_RectTransform = GetComponent<RectTransform>();
					}
					return _RectTransform;
			}
	}

	private Image _Image;
	public Image Image
	{
			get
			{
					if (_Image == null)
					{
							_Image = GetComponent<Image>();
					}
					return _Image;
			}
	}
}
