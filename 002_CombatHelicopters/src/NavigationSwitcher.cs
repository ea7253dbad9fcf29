/*
 * Turns off keyboard and controller navigation between a set of selectables when the scene starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class NavigationSwitcher : MonoBehaviour
{
    [SerializeField]
    Selectable[] SelectableElements;

    void Start()
    {
        // An empty inspector list falls back to the selectables on this same object, not those on
        // its children.
        if (SelectableElements.Length == 0)
        {
            SelectableElements = GetComponents<Selectable>();
        }

        var navigation = new Navigation
        {
            mode = Navigation.Mode.None
        };

        foreach (var go in SelectableElements)
        {
            go.navigation = navigation;
        }
    }
}
