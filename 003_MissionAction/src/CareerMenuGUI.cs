/*
 * Exposes the last awakened instance statically. On each enable it resets the career menu to its
 * profile page, hides the tutorials and applies its own background.
 */
using UnityEngine;

public class CareerMenuGUI : ContentMenuBase
{

    [Header("Корень обучалок")]
	[SerializeField] private GameObject tutorialsRoot;
    [Header("Корень профиля")]
    [SerializeField] private GameObject ProfileRoot;

    public Sprite CustomBackground;


	public static CareerMenuGUI Instance;

	void Awake()
	{
		Instance = this;
	}

    void OnEnable()
    {
        tutorialsRoot.SetActiveWithTest(false);
        ProfileRoot.SetActive(true);
        MainMenuGUI.Instance.ChangeBack(CustomBackground);
    }
}
