/*
 * Shows one sprite from an array on a UI Image, chosen by the toggle's current index. The index
 * rules come from the base class; this class supplies the count and applies each change.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ToggleImage : ToggleComponent
{
	[SerializeField]
	protected Sprite[] Sprites;

	[SerializeField]
	protected bool SetNativeSize = false;


	private Image _Image;
	private Image Image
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


	/// <summary>
	/// The sprite count serves as the number of toggle states, so every index must have a sprite.
	/// </summary>
	public override int Length
	{
			get
			{
					return Sprites.Length;
			}
	}

	private void Awake()
	{
			Init();
	}

	protected override void IndexChanged()
	{
			Image.sprite = Sprites[CurrentIndex];

			// When enabled, the Image's rect is resized to the new sprite's own pixel size.
			if (SetNativeSize)
			{
					Image.SetNativeSize();
			}
	}
}
