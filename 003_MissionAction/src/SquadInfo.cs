/*
 * Fills a squad card with the squad's name, generation icon, nation flag, header state and one
 * child entry per helicopter. SetSquad copies fields from the SquadData and then syncs the pool of
 * helicopter entries under HelicoptersRoot, reusing entries that already exist. An optional select
 * button is attached through SetSelectButton, which must run before SetSquad for the button's
 * image and label to follow the selection state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SquadInfo : GuiBehaviour
{
	[Space(10)]
	[SerializeField]
	private string SelectedSquadTextTag = string.Empty;

	[SerializeField]
	private Text SquadName;
	[Header("Header image")]
	[SerializeField]
	private Image HeaderImage;
	[SerializeField]
	private Sprite ActiveHeaderSprite;
	[SerializeField]
	private Sprite InactiveHeaderSprite;

	/// <summary>
	/// Set only by SetSelectButton; while either of these is null, SetSquad leaves the button
	/// alone.
	/// </summary>
	private Image SelectImage;
	private GUILocalizeText SelectText;
	private string DefaultTextTag;

	public GameObject FrontNotResearched;
	public GameObject FrontNotValidPoints;

	[Header("Generations")]
	[SerializeField]
	private GenerationUISpawner GenerationsSpawner;

	[Header("Nation")]
	[Space(10)]
	[SerializeField]
	private Image NationImage;

	[SerializeField]
	private Sprite[] NationSprites;

	[Header("Helicopters")]
	[SerializeField]
	private Transform HelicoptersRoot;
	[SerializeField]
	private GameObject HelicopterPrefab;

	public SquadData Squad { get; private set; }
	public bool IsSelected { get; private set; }
	
	private List<HelicopterSquadInfo> HelicopterObjects = new List<HelicopterSquadInfo>(3);

	public void SetSquad(SquadData squad, bool isSelected = true, SinglePlayerMenuGUI.MenuCallbackPack callbacks = null)
	{
		// A null squad logs an error and leaves the card showing whatever it showed before.
		if (squad == null)
		{
			Debug.LogError("Recieved squad is null!");
			return;
		}

		Squad = squad;
		IsSelected = isSelected;

		SquadName.text = Squad.Name;

		GenerationsSpawner.SetGenerationIcons(new List<int> { Squad.Generation }, false);

		// Nation is used directly as an index into NationSprites, so each nation value needs a
		// sprite at that position.
		NationImage.sprite = NationSprites[Squad.Nation];
		HeaderImage.sprite = isSelected ? ActiveHeaderSprite : InactiveHeaderSprite;

		if(SelectImage != null && SelectText != null)
		{
			SelectText.SetTag(isSelected ? SelectedSquadTextTag : DefaultTextTag);
			// The button image is hidden for the selected squad and shown otherwise.
			SelectImage.enabled = !isSelected;
		}

		FrontNotResearched.SetActiveWithTest(false);
		FrontNotValidPoints.SetActiveWithTest(false);

		SetHelicopters(Squad.Helicopters, callbacks);
	}

	public void SetSelectButton(Button button)
	{
		SelectImage = button.GetComponent<Image>();
		SelectText = button.GetComponentInChildren<GUILocalizeText>();
		// Reads the label's tag once, so SetSquad can switch back to it when the squad is not
		// selected.
		DefaultTextTag = SelectText.GetTag();
	}

	private void SetHelicopters(List<SquadData.HelicopterData> helicopters, SinglePlayerMenuGUI.MenuCallbackPack callbacks = null)
	{
		int count = helicopters.Count;

		for (int i = 0; i < count; i++)
		{
			// Entries grow one at a time: when the index reaches the pool size, one new entry is
			// spawned and added, so index i is valid on the next line.
			if (i == HelicopterObjects.Count)
			{
				GameObject heliObj = HelicopterPrefab.Spawn(HelicoptersRoot);
				HelicopterObjects.Add(heliObj.GetComponent<HelicopterSquadInfo>());
			}

			HelicopterSquadInfo hudObject = HelicopterObjects[i];
			hudObject.SetHelicopter(helicopters[i], callbacks);
		}

		// Extra entries are recycled from the end; for example, 3 pooled entries and 1 helicopter
		// recycles 2.
		while (HelicopterObjects.Count > count)
		{
			HelicopterObjects.Last().Recycle();
			HelicopterObjects.RemoveLast();
		}
	}
}
