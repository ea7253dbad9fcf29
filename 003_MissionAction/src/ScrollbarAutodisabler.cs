/*
 * Makes the scrollbar interactable only while its handle size is below 1, which means there is
 * content to scroll, and checks this every frame.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Scrollbar))]
public class ScrollbarAutodisabler : MonoBehaviour
{
    private Scrollbar Scrollbar;

    void Awake()
    {
        Scrollbar = GetComponent<Scrollbar>();
    }

    void Update()
    {
        bool shouldBeInteractible = Scrollbar.size < 1;
        // The property is assigned only when it differs, so there is no write on every frame.
        if(Scrollbar.interactable != shouldBeInteractible)
        {
            Scrollbar.interactable = shouldBeInteractible;
        }
    }
}
