/*
 * Applies up to three textures to the paint, sticker and flag renderers of a helmet model. Refresh
 * runs on its own in Awake and OnEnable when at least one texture is set. After changing a texture
 * at runtime, callers must call Refresh again to see it.
 */
using UnityEngine;

public class HelmetCustomizer : MonoBehaviour
{
   	[Header("Параметры")]
	public Texture PaintTexture;
	public Texture StickerTexture;
	public Texture FlagTexture;
	
	[Header("Объекты редактирования")]
	[SerializeField] private Renderer PaintRenderer;
	[SerializeField] private Renderer StickerRenderer;
	[SerializeField] private Renderer FlagRenderer;

	public void Refresh()
	{
		if (null != PaintRenderer && null != PaintTexture)
		{
			PaintRenderer.material.mainTexture = PaintTexture;
		}

		// Paint keeps its old look when its texture is missing, but a missing sticker or flag
		// texture hides that renderer's object.
		if (null != StickerRenderer)
		{
			if (null != StickerTexture)
			{
				StickerRenderer.material.mainTexture = StickerTexture;
				StickerRenderer.gameObject.SetActive(true);
			}
			else
			{
				StickerRenderer.gameObject.SetActive(false);
			}
		}

		if (null != FlagRenderer)
		{
			if (null != FlagTexture)
			{
				FlagRenderer.material.mainTexture = FlagTexture;
				FlagRenderer.gameObject.SetActive(true);
			}
			else
			{
				FlagRenderer.gameObject.SetActive(false);
			}
		}
	}

	void Awake()
	{
		if (null != PaintTexture || null != StickerTexture || null != FlagTexture)
		{
			Refresh();
		}
	}

	private void OnEnable()
	{
		if (null != PaintTexture || null != StickerTexture || null != FlagTexture)
		{
			Refresh();
		}
	}
}
