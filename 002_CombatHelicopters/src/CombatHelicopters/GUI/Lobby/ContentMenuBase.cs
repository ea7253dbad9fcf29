/*
 * Base for lobby menus, with a helper that destroys every child of a transform.
 */
using UnityEngine;

namespace CombatHelicopters.GUI.Lobby
{
    public class ContentMenuBase : MonoBehaviour
    {

        protected void ClearChildren(Transform from)
        {
            for (int i = from.childCount - 1; i >= 0; i--)
            {
                Destroy(from.GetChild(i).gameObject);
            }
        }
    }
}
