/*
 * Steps a label through a fixed list of options with left and right buttons, wrapping at both
 * ends. intOptions holds the values and optionCodes the matching localization keys, paired by
 * index. SetupOption picks the starting value and the callback, and each click then passes the new
 * index to that callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MultipleOptionElement : MonoBehaviour
{
    public Button left;
    public Button right;
    public Text label;

    private int currentIndex;
    private OptionSelected callback;

    public List<string> optionCodes;
    public List<int> intOptions;

    public delegate void OptionSelected(int option);
    private void Start()
    {
        left.onClick.RemoveAllListeners();
        left.onClick.AddListener(() => LeftButtonCallback());
        right.onClick.RemoveAllListeners();
        right.onClick.AddListener(() => RightButtonCallback());
    }

    public void SetupOption(int option, OptionSelected cb)
    {
        // A value that is not in intOptions gives -1, which SetupCurrentIndex wraps to the last
        // entry.
        currentIndex = intOptions.FindIndex(op => op == option);
        SetupCurrentIndex();
        callback = cb;
    }

    private void LeftButtonCallback()
    {
        currentIndex--;
        SetupCurrentIndex();
        callback(currentIndex);
    }

    private void RightButtonCallback()
    {
        currentIndex++;
        SetupCurrentIndex();
        callback(currentIndex);
    }

    private void SetupCurrentIndex()
    {
        if (currentIndex >= intOptions.Count)
        {
            currentIndex = 0;
        }
        if (currentIndex < 0)
        {
            // With three options, stepping left from 0 lands on 2; with one option the index stays
            // 0.
            currentIndex = intOptions.Count > 1 ? intOptions.Count - 1 : 0;
        }

        label.text = Localization.Get(optionCodes[currentIndex]);
    }

    public int GetCurrentOption()
    {
        return intOptions[currentIndex];
    }
}
