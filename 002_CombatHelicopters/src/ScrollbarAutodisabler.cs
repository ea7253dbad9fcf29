/*
 * Each frame, makes the scrollbar interactable only while its handle is smaller than the track,
 * that is, while the content overflows.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Scrollbar))]
public class ScrollbarAutodisabler : MonoBehaviour
{
    Scrollbar Scrollbar;

    void Awake()
    {
        Scrollbar = GetComponent<Scrollbar>();
    }

    void Update()
    {
        bool state = Scrollbar.size < 1f;
        // Assigns only when the value differs, so an unchanged frame writes nothing.
        if (Scrollbar.interactable != state)
        {
            Scrollbar.interactable = state;
        }
    }
}
