/*
 * Shows on a SpriteRenderer the sprite that matches the toggle's current index, with the sprite
 * count as the number of states.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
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

	private void Awake()
	{
		Init();
	}

	protected override void IndexChanged()
	{
		SpriteRenderer.sprite = Sprites[CurrentIndex];
	}
}
