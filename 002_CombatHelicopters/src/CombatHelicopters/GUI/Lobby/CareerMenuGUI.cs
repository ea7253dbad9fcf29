/*
 * On each enable, shows the profile instead of the tutorials and asks the main menu, if it exists
 * yet, to use this menu's background.
 */
namespace CombatHelicopters.GUI.Lobby
{
    using UnityEngine;

    public class CareerMenuGUI : ContentMenuBase
    {
        [Header("Корень обучалок")]
        [SerializeField] private GameObject tutorialsRoot;

        [Header("Корень профиля")]
        [SerializeField] private GameObject ProfileRoot;

        public Sprite CustomBackground;

        public static CareerMenuGUI Instance;

        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            // Tutorials are hidden on every enable, so reopening the menu always starts on the
            // profile.
            tutorialsRoot.SetActive(false);
            ProfileRoot.SetActive(true);
            if (MainMenuGUI.Instance != null)
            {
                MainMenuGUI.Instance.ChangeBack(CustomBackground);
            }
        }
    }
}
