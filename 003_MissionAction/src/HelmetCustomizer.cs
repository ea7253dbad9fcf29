/*
 * Puts up to three textures onto three renderers: paint, sticker and flag. Refresh applies
 * whichever textures are set. A missing sticker or flag texture passes false to SetActiveWithTest
 * for that renderer's object, while a missing paint texture leaves the paint as it was. Awake and
 * OnEnable run Refresh when at least one texture is set. After a texture is changed at runtime,
 * Refresh has to be called again for the change to show.
 */
using UnityEngine;

public class HelmetCustomizer : MonoBehaviour
{
    [Header("Параметры")]

    public Texture PaintTexture;
    public Texture StickerTexture;
    public Texture FlagTexture;

    [Header("Объекты редактирования")]

    [SerializeField]
    Renderer PaintRenderer;

    [SerializeField]
    Renderer StickerRenderer;

    [SerializeField]
    Renderer FlagRenderer;

    public void Refresh()
    {
        if (PaintRenderer != null && PaintTexture != null)
        {
            // Renderer.material gives this renderer its own material instance, so other objects
            // sharing the material are not changed.
            PaintRenderer.material.mainTexture = PaintTexture;
        }

        if (StickerRenderer != null)
        {
            if (StickerTexture != null)
            {
                StickerRenderer.material.mainTexture = StickerTexture;
                StickerRenderer.gameObject.SetActiveWithTest(true);
            }
            else
            {
                StickerRenderer.gameObject.SetActiveWithTest(false);
            }
        }

        if (FlagRenderer != null)
        {
            if (FlagTexture != null)
            {
                FlagRenderer.material.mainTexture = FlagTexture;
                FlagRenderer.gameObject.SetActiveWithTest(true);
            }
            else
            {
                FlagRenderer.gameObject.SetActiveWithTest(false);
            }
        }
    }

    void Awake()
    {
        // With all three textures null, nothing runs, so the sticker and flag objects keep their
        // current active state.
        if (PaintTexture != null || StickerTexture != null || FlagTexture != null)
        {
            Refresh();
        }
    }

    void OnEnable()
    {
        if (PaintTexture != null || StickerTexture != null || FlagTexture != null)
        {
            Refresh();
        }
    }
}
