/*
 * Resizes a border Image to fit the label on the same object. UpdateBorderSize reads the label's
 * preferred size, adds deltaWidth or deltaHeight, and writes the result into the border's
 * sizeDelta, changing only the axes that are switched on. The label is looked up lazily and
 * cached, and a legacy Text is used in preference to a TextMeshProUGUI.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace CombatHelicopters.GUI
{
public class TextBorderAutoSize : MonoBehaviour
{
    public Image border;

    public bool affectWidth = true;
    public float deltaWidth;

    public bool affectHeight;
    public float deltaHeight;

    private Text _label;
    private TextMeshProUGUI _TMPlabel;
    private Text Label
    {
        get
        {
            if (_label == null)
            {
                _label = GetComponent<Text>();
            }
            return _label;
        }
    }
    private TextMeshProUGUI TMPLabel
    {
        get
        {
            if (_TMPlabel == null)
            {
                _TMPlabel = GetComponent<TextMeshProUGUI>();
            }
            return _TMPlabel;
        }
    }

    /// <summary>
    /// ContextMenu lets this be run by hand from the component's inspector menu.
    /// </summary>
    [ContextMenu("UpdateBorderSize")]
    public void UpdateBorderSize()
    {
        if(border == null)
        {
            return;
        }


        // Starting from the current size leaves a disabled axis unchanged: with only affectWidth
        // set, a preferred width of 120 and deltaWidth 20, the border becomes 140 wide and keeps
        // its old height.
        var size = border.rectTransform.sizeDelta;
        if (affectWidth)
        {
            float newWidth = 0;
            if (Label != null)
            {
                newWidth = Label.preferredWidth;
            } else
            {
                newWidth = TMPLabel.preferredWidth;
            }
            size.x = newWidth + deltaWidth;
        }
        if (affectHeight)
        {
            float newHeight = 0;
            if (Label != null)
            {
                newHeight = Label.preferredHeight;
            }
            else
            {
                newHeight = TMPLabel.preferredHeight;
            }
            size.y = newHeight + deltaHeight;
        }
        border.rectTransform.sizeDelta = size;
    }
}
}
