/*
 * Turns off keyboard and controller navigation for a set of selectables at Start. If the
 * serialized array is empty, it uses the Selectable components on this same object instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class NavigationSwitcher : MonoBehaviour
{
    [SerializeField]
    private Selectable[] SelectableElements;

    void Start()
    {
        if (SelectableElements.Length == 0)
        {
            SelectableElements = GetComponents<Selectable>();
        }

        foreach (var item in SelectableElements)
        {
            var newNavigation = new Navigation();
            newNavigation.mode = Navigation.Mode.None;
            item.navigation = newNavigation;
        }
    }
}
