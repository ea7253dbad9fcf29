/*
 * Tints a collected set of UI Images and Texts with one shared color and alpha. Components are
 * gathered from a root's children, including inactive ones, except those whose object name ends in
 * NVE. Every change to color or transparency repaints them all, and the alpha always comes from
 * the transparency value, never from the color. SetListeners subscribes to a transparency source
 * and to the interface color setting and applies their current values. RemoveListeners must
 * receive the same source to unsubscribe from it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VisualElements
{
    private List<Image> Images = new List<Image>();
    private List<Text> Texts = new List<Text>();

    private float TransparencyValue = 1f;
    private Color ColorValue = Color.white;

    public VisualElements(GameObject root)
    {
        AddElements(root);
    }

    // To access these components in runtime
    public void AddElements(GameObject root)
    {
        // AddRange does not remove duplicates, so adding the same root twice lists its components
        // twice.
        Images.AddRange(root.GetComponentsInChildren<Image>(true));
        Texts.AddRange(root.GetComponentsInChildren<Text>(true));

        Images.RemoveAll(i => i.gameObject.name.EndsWith("NVE"));
        Texts.RemoveAll(i => i.gameObject.name.EndsWith("NVE"));

        UpdateColors();
    }

    public void SetTransparency(float value)
    {
        Transparency = value;
    }
    private float Transparency
    {
        get { return TransparencyValue; }
        set
        {
            // Clamped to the range 0 to 1, so 1.4 becomes 1. An unchanged value skips the repaint.
            value = Mathf.Clamp(value, 0f, 1f);
            if (value != TransparencyValue)
            {
                TransparencyValue = value;
                UpdateColors();
            }
        }
    }

    public void SetColor(Color value)
    {
        Color = value;
    }
    private Color Color
    {
        get { return ColorValue; }
        set
        {
            if (value != ColorValue)
            {
                ColorValue = value;
                UpdateColors();
            }
        }
    }

    private void UpdateColors()
    {
        Color color = Color;
        color.a = Transparency;
        for (int i = 0, count = Images.Count; i < count; i++)
        {
            Images[i].color = color;
        }
        for (int i = 0, count = Texts.Count; i < count; i++)
        {
            Texts[i].color = color;
        }
    }

    internal void SetListeners(Beep<float> transparencyHolder)
    {
        if(transparencyHolder != null)
		{
			transparencyHolder.OnChanged += SetTransparency;
			SetTransparency(transparencyHolder.Value);
		}
		else
		{
			// With no source, the elements are drawn fully opaque.
			SetTransparency(1f);
		}
		GameSettings.InterfaceColor.OnChanged += SetColor;
		SetColor(GameSettings.InterfaceColor.Value);
    }
    internal void RemoveListeners(Beep<float> transparencyHolder)
    {
        if(transparencyHolder != null)
			transparencyHolder.OnChanged -= SetTransparency;
        GameSettings.InterfaceColor.OnChanged -= SetColor;
    }
}
