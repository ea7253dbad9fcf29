/*
 * Swaps an Image's sprite between two assigned sprites. The Image comes from the serialized field
 * or is fetched lazily from the same GameObject on first use.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeHelicopterIcon : MonoBehaviour {
	public Image Image
	{
		get
		{
			if (this.icon == null)
			{
				this.icon = base.GetComponent<Image>();
			}
			return this.icon;
		}
		private set
		{
			this.icon = value;
		}
	}
	public void SwitchToBright()
    {
        Image.sprite = brightIcon;
    }

    public void SwitchToDark()
    {
        Image.sprite = darkIcon;
    }
    [SerializeField] private Image icon;
    public Sprite brightIcon;
    public Sprite darkIcon;



}
