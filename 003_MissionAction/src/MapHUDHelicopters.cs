/*
 * Keeps two map icons per helicopter, a minimap icon and a larger tactical icon that shows the
 * pilot's name, keyed by the helicopter's Transform in Icons. The notification center's added,
 * deleted and chatter events create, recycle and animate these icons; they are subscribed in Awake
 * and removed in OnDestroy. Update moves and turns every icon each frame, and hides the ones that
 * IsVisible rejects. Sprites and name colours come from the serialized fields, chosen by comparing
 * the event's team with PlayerData.CurrentTeam.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(MapHUD))]
public class MapHUDHelicopters : MonoBehaviour
{
	[SerializeField]
	private GameObject IconPrefab;

	[SerializeField]
	private RectTransform IconsParent;

	[SerializeField]
	private GameObject BigIconPrefab;

	[SerializeField]
	private RectTransform BigIconsParent;

	[SerializeField]
	private Sprite PlayerIcon;

	[SerializeField]
	private Sprite FriendIcon;

	[SerializeField]
	private Sprite EnemyIcon;

	[SerializeField]
	private Sprite BigPlayerIcon;

	[SerializeField]
	private Sprite BigFriendIcon;

	[SerializeField]
	private Sprite BigEnemyIcon;

	[SerializeField]
	private Color BigFriendColor;

	[SerializeField]
	private Color BigEnemyColor;

	private MapHUD MapHUD;

	/// <summary>
	/// One entry per helicopter. A second add for the same Transform is logged and ignored, and
	/// Update drops an entry whose Transform has been destroyed.
	/// </summary>
	private Dictionary<Transform, HelicopterIconData> Icons = new Dictionary<Transform, HelicopterIconData>();

	private class HelicopterIconData
	{
		public RectTransform Transform;

		public RectTransform BigTransform;

		public RectTransform BigRotationRoot;

		public Animator MinimapAnimator;

		public Animator TacticalAnimator;

		/// <summary>
		/// Stored after the team-0 rewrite in OnHelicopterWasAdded, so the player's own helicopter
		/// holds CurrentTeam here.
		/// </summary>
		public int Team;

		/// <summary>
		/// Own-team helicopters are always shown. Any other is shown only while the match's
		/// SkyScanner reports it visible, and Update checks this afresh every frame.
		/// </summary>
		public bool IsVisible(Transform helicopterTransform)
		{
			bool flag = false;
			flag = flag || Team == PlayerData.CurrentTeam;
			return flag || Singleton<MatchLogic>.Instance.SkyScanner.CheckEnemyHelicopterVisibility(helicopterTransform);
		}
	}

	private void OnHelicopterWasAdded(PhotonHelicopterBase helicopter, int team)
	{
		Transform transform = helicopter.transform;
		
		if (Icons.ContainsKey(transform))
		{
			Debug.LogErrorFormat("MapHUDHelicopters.OnHelicopterWasAdded: helicopter {0} already added", transform.name);
			return;
		}
		
		// The own-team test runs before the team-0 test, so team 0 reaches the player sprite only
		// when CurrentTeam is not 0.
		GameObject gameObject = IconPrefab.Spawn(IconsParent);
		Image component = gameObject.GetComponent<Image>();
		if (PlayerData.CurrentTeam == team)
		{
			component.sprite = FriendIcon;
		}
		else if (team == 0)
		{
			component.sprite = PlayerIcon;
		}
		else
		{
			component.sprite = EnemyIcon;
		}
		RectTransform component2 = gameObject.GetComponent<RectTransform>();
		GameObject gameObject2 = BigIconPrefab.Spawn(BigIconsParent);
		// The big prefab needs children named Image, Name and OwnCross; if one is missing, Find
		// returns null and the chained GetComponent or gameObject access throws.
		Image component3 = gameObject2.transform.Find("Image").GetComponent<Image>();
		Text text = gameObject2.transform.Find("Name").GetComponent<Text>();
		if (PlayerData.CurrentTeam == team)
		{
			component3.sprite = BigFriendIcon;
			text.color = BigFriendColor;
			gameObject2.transform.Find("OwnCross").gameObject.SetActiveWithTest(false);
		}
		else if (team == 0)
		{
			component3.sprite = BigPlayerIcon;
			text.color = BigFriendColor;
			// Rewrites team so the stored entry counts as friendly and IsVisible always shows the
			// player's own helicopter. OwnCross is switched on only in this branch.
			team = PlayerData.CurrentTeam;
			gameObject2.transform.Find("OwnCross").gameObject.SetActiveWithTest(true);
		}
		else
		{
			component3.sprite = BigEnemyIcon;
			text.color = BigEnemyColor;
			gameObject2.transform.Find("OwnCross").gameObject.SetActiveWithTest(false);
		}
		text.text = helicopter.GetPlayerName();
		RectTransform component4 = gameObject2.GetComponent<RectTransform>();
		// Update rotates the inner Image, not the big root, so the Name label beside it stays
		// upright.
		RectTransform component5 = component3.GetComponent<RectTransform>();
		HelicopterIconData helicopterIconData = new HelicopterIconData();
		helicopterIconData.Transform = component2;
		helicopterIconData.BigTransform = component4;
		helicopterIconData.BigRotationRoot = component5;
		helicopterIconData.Team = team;
		helicopterIconData.MinimapAnimator = component2.GetComponent<Animator>();
		// Either animator is null when the prefab has none; OnHelicopterRadioChatter checks both
		// before use.
		helicopterIconData.TacticalAnimator = component4.GetComponentInChildren<Animator>();
		HelicopterIconData value = helicopterIconData;
		Icons.Add(transform, value);
	}

	private void OnHelicopterWasDeleted(Transform helicopterTransform)
	{
		HelicopterIconData value = null;
		// Both icons are recycled before the entry is removed; an unknown Transform only logs an
		// error.
		if (Icons.TryGetValue(helicopterTransform, out value))
		{
			value.Transform.Recycle();
			value.BigTransform.Recycle();
			Icons.Remove(helicopterTransform);
		}
		else
		{
			Debug.LogErrorFormat("MapHUDHelicopters.OnHelicopterWasDeleted: helicopter {0} not found", helicopterTransform.name);
		}
	}

	private void OnHelicopterRadioChatter(PhotonHelicopterBase helicopter, int team)
	{
		Transform transform = helicopter.transform;
		HelicopterIconData value = null;
		// Chatter from a helicopter that has no entry is ignored without logging.
		if (Icons.TryGetValue(transform, out value))
		{
			if (value.MinimapAnimator != null)
			{
				value.MinimapAnimator.SetTrigger("StartChatter");
			}
			if (value.TacticalAnimator != null)
			{
				value.TacticalAnimator.SetTrigger("StartChatter");
			}
		}
	}

	private void Awake()
	{
		MapHUD = GetComponent<MapHUD>();
		BattlefieldNotificationCenter.Instance.HelicopterWasAdded.AddListener(OnHelicopterWasAdded);
		BattlefieldNotificationCenter.Instance.HelicopterWasDeleted.AddListener(OnHelicopterWasDeleted);
		BattlefieldNotificationCenter.Instance.HelicopterSentChatter.AddListener(OnHelicopterRadioChatter);
	}

	private void Update()
	{
		foreach (KeyValuePair<Transform, HelicopterIconData> icon in Icons)
		{
			Transform key = icon.Key;
			// Unity's == reports a destroyed Transform as null. Removing during the foreach
			// invalidates the enumerator, so the loop stops right after, and the remaining icons
			// are updated next frame.
			if (null == key)
			{
				Debug.LogError("MapHUDHelicopters.Update helicopter suddenly is null");
				Icons.Remove(key);
				break;
			}
			bool flag = icon.Value.IsVisible(key);
			if (flag)
			{
				RectTransform transform = icon.Value.Transform;
				Vector2 anchoredPosition = MapHUD.TransformToUI(key.position);
				transform.anchoredPosition = anchoredPosition;
				// World yaw turns clockwise seen from above, while UI z-rotation turns
				// counter-clockwise, so the yaw is negated: a heading of 90 gives a z of -90. Both
				// icons use this angle.
				float x = 0f - key.eulerAngles.y;
				transform.localRotation = Quaternion.Euler(0f, 0f, x);
				transform.gameObject.SetActiveWithTest(true);
				RectTransform bigTransform = icon.Value.BigTransform;
				// The true argument is passed for every big-icon position in these files. The
				// minimap and tactical positions are computed separately from the same world
				// point.
				Vector2 anchoredPosition2 = MapHUD.TransformToUI(key.position, true);
				bigTransform.anchoredPosition = anchoredPosition2;
				icon.Value.BigRotationRoot.localRotation = Quaternion.Euler(0f, 0f, x);
				bigTransform.gameObject.SetActiveWithTest(true);
			}
			else
			{
				// Hidden icons keep their entry and reappear as soon as IsVisible returns true.
				icon.Value.Transform.gameObject.SetActiveWithTest(false);
				icon.Value.BigTransform.gameObject.SetActiveWithTest(false);
			}
		}
	}

	private void OnDestroy()
	{
		// Unsubscription is skipped when the notification center instance is already null.
		if (BattlefieldNotificationCenter.Instance != null)
		{
			BattlefieldNotificationCenter.Instance.HelicopterWasAdded.RemoveListener(OnHelicopterWasAdded);
			BattlefieldNotificationCenter.Instance.HelicopterWasDeleted.RemoveListener(OnHelicopterWasDeleted);
			BattlefieldNotificationCenter.Instance.HelicopterSentChatter.RemoveListener(OnHelicopterRadioChatter);
		}
	}
}
