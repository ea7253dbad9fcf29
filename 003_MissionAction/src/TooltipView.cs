/*
 * Works as a single tooltip panel: it registers and hides itself on Awake, and ShowTooltip sets
 * the text, moves the panel to the given position and activates it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipView : MonoBehaviour
{
	public Text tooltipText;

	private static TooltipView instance;

	void Awake()
	{
		instance = this;
		HideTooltip();
	}

	public void ShowTooltip(string text, Vector3 pos)
	{
		// The text is assigned only when it differs from what is already shown.
		if (tooltipText.text != text)
		{
			tooltipText.text = text;
		}
		transform.position = pos;
		gameObject.SetActive(true);
	}

	public void HideTooltip()
	{
		gameObject.SetActive(false);
	}

	public bool IsActive
	{
		get { return gameObject.activeSelf; }
	}

	public static TooltipView Instance
	{
		get
		{
			if (instance == null)
			{
				// Falls back to searching the scene when no Awake has registered an instance yet.
				instance = FindObjectOfType<TooltipView>();
			}
			return instance;
		}
	}
}
