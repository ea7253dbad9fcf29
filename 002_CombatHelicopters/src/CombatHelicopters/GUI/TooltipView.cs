/*
 * A single on-screen tooltip that TooltipTrigger drives. Awake registers the static instance and
 * hides the object; ShowTooltip updates the text, moves the object and activates it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI
{
public class TooltipView : MonoBehaviour
{
  public Text tooltipText;
  private static TooltipView instance;

  public bool IsActive => this.gameObject.activeSelf;

  private void Awake()
  {
    instance = this;

    HideTooltip();
  }
  
  public void ShowTooltip(string text, Vector3 pos)
  {
    if (tooltipText.text != text)
    {
      tooltipText.text = text;
    }
    this.transform.position = pos;
    this.gameObject.SetActive(true);
  }

  public void HideTooltip()
  {
    this.gameObject.SetActive(false);
  }

  public static TooltipView Instance
  {
    get
    {
      if (instance == null)
      {
        // Fills the static reference by searching the scene when Awake has not set it.
        instance = FindObjectOfType<TooltipView>();
      }
      return instance;
    }
  }
}
}
