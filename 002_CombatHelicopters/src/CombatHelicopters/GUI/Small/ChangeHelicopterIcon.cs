/*
 * Swaps a UI Image between a bright and a dark sprite.
 */
namespace CombatHelicopters.GUI.Small
{
    using UnityEngine;
    using UnityEngine.UI;

    public class ChangeHelicopterIcon : MonoBehaviour
    {
        [SerializeField] private Image icon;

        /// <summary>
        /// If no icon is assigned, the Image on the same GameObject is fetched on first use and
        /// cached in the field.
        /// </summary>
        public Image Image
        {
            get
            {
                if (icon == null)
                {
                    icon = GetComponent<Image>();
                }

                return icon;
            }
            private set => icon = value;
        }

        public Sprite brightIcon;
        public Sprite darkIcon;

        public void SwitchToBright()
        {
            Image.sprite = brightIcon;
        }

        public void SwitchToDark()
        {
            Image.sprite = darkIcon;
        }
    }
}
