/*
 * Sets the SpriteRenderer's sprite to Sprites[CurrentIndex] when IndexChanged runs, and reports
 * Sprites.Length as Length.
 */
using UnityEngine;

[RequireComponent (typeof(SpriteRenderer))]
public class ToggleSprite : ToggleComponent
{
	public Sprite[] Sprites;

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
		SpriteRenderer.sprite = Sprites[CurrentIndex];
	}
}
