/*
 * Wraps a SquadInfo card with an activity date strip and public select, edit and delete buttons.
 * The card is spawned into the container on the first SetSquad and reused on later calls, while
 * the strip's sprite, color and text follow the selection state.
 */
using UnityEngine;
using UnityEngine.UI;

public class SquadInfoFull : GuiBehaviour
{
	public Button SelectButton;

	public Button EditButton;
	public Button DeleteButton;

	[Space(10)]
	[SerializeField]
	private Transform SquadInfoContainer;
	[SerializeField]
	private GameObject SquadInfoPrefab;
	private SquadInfo SquadInfo;

	[Space(10)]
	[SerializeField]
	private Text DateText;

	[SerializeField]
	private Image DateBackground;
	[SerializeField]
	private Sprite ActiveSprite;
	[SerializeField]
	private Sprite InactiveSprite;

	[SerializeField]
	private Color ActiveColor = Color.white;
	[SerializeField]
	private Color InactiveColor = Color.grey;

	public void SetSquad(SquadData squad, bool isSelected)
	{
		// The card is spawned lazily, once per instance.
		if(SquadInfo == null)
			SquadInfo = SquadInfoPrefab.Spawn(SquadInfoContainer).GetComponent<SquadInfo>();

		SquadInfo.SetSquad(squad, isSelected);

		DateBackground.sprite = isSelected ? ActiveSprite : InactiveSprite;
		DateBackground.color = isSelected ? ActiveColor : InactiveColor;

		// The selected squad shows the current-squad label; the others insert LastUsed as
		// day-month-year into the localized last-activity text.
		DateText.text = isSelected ?
			Localization.Get("Lobby.Squad.SquadList.CurrentSquad") :
			string.Format(Localization.Get("Lobby.Squad.SquadList.LastActivity"), squad.LastUsed.ToString("dd-MM-yyyy"));
	}

	public void DoRecycle()
	{
		SquadInfo.Recycle();
	}
}
