/*
 * Shows on the Image the sprite at CurrentIndex whenever IndexChanged runs, and can resize the
 * Image to that sprite's native size.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ToggleImage : ToggleComponent
{
	[SerializeField]
	protected Sprite[] Sprites;

	[SerializeField]
	protected bool SetNativeSize;

	private Image _Image;

	/// <summary>
	/// The lazy lookup lets IndexChanged work even if it runs before Awake.
	/// </summary>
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

	public override int Length
	{
		get
		{
			return Sprites.Length;
		}
	}
	
	void Awake()
	{
		Init();
	}
	
	protected override void IndexChanged()
	{
		// CurrentIndex must lie within Sprites, or this array access throws.
		Image.sprite = Sprites[CurrentIndex];

		if (SetNativeSize)
		{
			Image.SetNativeSize();
		}
	}
}
