/*
 * Resizes a border image to the preferred size of the Text on the same object plus a fixed margin,
 * for each enabled axis.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextBorderAutoSize : MonoBehaviour
{
	public Image border;
	public bool affectWidth = true;
	public float deltaWidth;

	public bool affectHeight;
	public float deltaHeight;

	private Text _label;
	private Text label
	{
		get
		{
			// Looked up on first use and cached; RequireComponent keeps a Text on the object.
			if (_label == null)
				_label = GetComponent<Text>();

			return _label;
		}
	}

	[ContextMenu("UpdateBorderSize")]
	public void UpdateBorderSize()
	{
		if (border != null)
		{
			Vector2 size = border.rectTransform.sizeDelta;
			// For example, preferredWidth 120 and deltaWidth 20 give a border width of 140; axes
			// that are switched off keep their size.
			if (affectWidth) size.x = label.preferredWidth + deltaWidth;
			if (affectHeight) size.y = label.preferredHeight + deltaHeight;
			border.rectTransform.sizeDelta = size;
		}
	}
}
