/*
 * Keeps one minimap icon and one tactical-map icon for each helicopter on the battlefield, keyed
 * by the helicopter's transform and created or released in response to battlefield notifications.
 * Every frame, Update moves and rotates both icons to the helicopter's projected position, or
 * hides them while the helicopter is not visible to the local team. Icon colours depend on whether
 * the helicopter is on the local team, is the player's own, or is an enemy. Radio chatter fires an
 * animator trigger on both icons. The subscriptions made in Awake are removed in OnDestroy.
 */
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.Maps;
using JEM.Unity.Common;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CombatHelicopters.HUD.Game.Minimap;

/// <summary>
/// MapHUD supplies the world-to-UI projection for both the small and the big icons.
/// </summary>
[RequireComponent(typeof(MapHUD))]
public class MapHUDHelicopters : MonoBehaviour
{
    [SerializeField]
    private GameObject IconPrefab;

    [SerializeField]
    private RectTransform IconsParent;

    [Space]
    [SerializeField]
    private GameObject BigIconPrefab;

    [SerializeField]
    private RectTransform BigIconsParent;

    /// <summary>
    /// The attribute lets values serialized under the name "BigFriendColor" load into this field;
    /// the colour is used on both the minimap and the tactical map.
    /// </summary>
    [FormerlySerializedAs("BigFriendColor")]
    [SerializeField]
    private Color FriendColor;

    [FormerlySerializedAs("BigEnemyColor")]
    [SerializeField]
    private Color EnemyColor;

    [Space]
    [SerializeField]
    private Color PlayerColor = Color.white;

    /// <summary>
    /// Filled by OnHelicopterWasAdded, emptied by OnHelicopterWasDeleted and read every frame by
    /// Update and by the chatter handler.
    /// </summary>
    private readonly Dictionary<Transform, HelicopterIconData> _icons = new();

    private MapHUD _mapHUD;

    private void Awake()
    {
        _mapHUD = GetComponent<MapHUD>();

        // Because the handlers are attached in Awake rather than OnEnable, icons are still added
        // and removed while this component is disabled.
        BattlefieldNotificationCenter.HelicopterWasAdded += OnHelicopterWasAdded;
        BattlefieldNotificationCenter.HelicopterWasDeleted += OnHelicopterWasDeleted;
        BattlefieldNotificationCenter.HelicopterSentChatter += OnHelicopterRadioChatter;
    }

    private void OnDestroy()
    {
        BattlefieldNotificationCenter.HelicopterWasAdded -= OnHelicopterWasAdded;
        BattlefieldNotificationCenter.HelicopterWasDeleted -= OnHelicopterWasDeleted;
        BattlefieldNotificationCenter.HelicopterSentChatter -= OnHelicopterRadioChatter;
    }

    private void Update()
    {
        foreach (KeyValuePair<Transform, HelicopterIconData> pair in _icons)
        {
            Transform helicopter = pair.Key;
            // A destroyed Unity object compares equal to null, so this catches a helicopter
            // destroyed without a delete notification.
            if (helicopter == null)
            {
                Debug.LogWarning($"{nameof(MapHUDHelicopters)}.{nameof(Update)} helicopter suddenly is null");
                _icons.Remove(helicopter);
                // Returning right after Remove stops iterating a dictionary that has just changed,
                // which would otherwise throw; the remaining icons are updated on the next frame.
                return;
            }

            if (pair.Value.IsVisible(helicopter))
            {
                RectTransform iconT = pair.Value.Transform;
                // The false argument picks the minimap projection, and true on the big icon picks
                // the tactical map.
                Vector2 pos = _mapHUD.TransformToUI(helicopter.position, false);
                iconT.anchoredPosition = pos;
                // Negating the yaw turns a clockwise world heading into the counterclockwise Z
                // rotation that UI elements use.
                float angle = -helicopter.eulerAngles.y;
                iconT.localRotation = Quaternion.Euler(0, 0, angle);
                iconT.gameObject.SetActive(true);

                RectTransform bigIconT = pair.Value.BigTransform;
                Vector2 bigIconPos = _mapHUD.TransformToUI(helicopter.position, true);
                bigIconT.anchoredPosition = bigIconPos;
                // Only the inner image rotates on the tactical map, so the name text on the big
                // icon stays upright.
                pair.Value.BigRotationRoot.localRotation = Quaternion.Euler(0, 0, angle);
                bigIconT.gameObject.SetActive(true);

                Animation _ = pair.Value.Transform.GetComponent<Animation>();
            }
            else
            {
                pair.Value.Transform.gameObject.SetActive(false);
                pair.Value.BigTransform.gameObject.SetActive(false);
            }
        }
    }

    private void OnHelicopterWasAdded(PhotonHelicopterBase helicopter, EnhancedNationTeam team)
    {
        Transform helicopterTransform = helicopter.transform;
        // A duplicate add is logged and ignored, so the icons created first are kept.
        if (_icons.ContainsKey(helicopterTransform))
        {
            Debug.LogErrorFormat($"{nameof(MapHUDHelicopters)}.{nameof(OnHelicopterWasAdded)}: helicopter {{0}} already added", helicopterTransform.name);
            return;
        }

        // Minimap.
        GameObject iconObject = IconPrefab.Spawn(IconsParent);
        RectTransform t = iconObject.GetComponent<RectTransform>();
        Image image = iconObject.GetComponent<Image>();

        // The local-team check runs before the Player check, so a team equal to the current team
        // is always coloured as a friend.
        if (PlayerData.CurrentTeam == team)
        {
            image.color = FriendColor;
        }
        else if (team == EnhancedNationTeam.Player)
        {
            image.color = PlayerColor;
        }
        else
        {
            image.color = EnemyColor;
        }

        // Tactical map.
        GameObject bigIcon = BigIconPrefab.Spawn(BigIconsParent);

        // The big icon prefab must have children named "Image", "Name" and "OwnCross" for these
        // lookups to succeed.
        Image bigImage = bigIcon.transform.Find("Image").GetComponent<Image>();

        var text = bigIcon.transform.Find("Name").GetComponent<TextMeshProUGUI>();

        Transform crossT = bigIcon.transform.Find("OwnCross");

        if (PlayerData.CurrentTeam == team)
        {
            bigImage.color = FriendColor;
            text.color = FriendColor;
            crossT.gameObject.SetActive(false);
        }
        else if (team == EnhancedNationTeam.Player)
        {
            bigImage.color = PlayerColor;
            text.color = FriendColor;
            // Storing the player's helicopter under the current team makes IsVisible treat it as
            // friendly, so it is never hidden.
            team = PlayerData.CurrentTeam;
            crossT.gameObject.SetActive(true);
        }
        else
        {
            bigImage.color = EnemyColor;
            text.color = EnemyColor;
            crossT.gameObject.SetActive(false);
        }

        text.text = helicopter.GetPlayerName();

        var bigT = bigIcon.GetComponent<RectTransform>();
        var rotationRoot = bigImage.GetComponent<RectTransform>();

        var data = new HelicopterIconData
        {
            Transform = t,
            BigTransform = bigT,
            BigRotationRoot = rotationRoot,
            Team = team,
            MinimapAnimator = t.GetComponent<Animator>(),
            TacticalAnimator = bigT.GetComponentInChildren<Animator>()
        };

        _icons.Add(helicopterTransform, data);
    }

    private void OnHelicopterWasDeleted(Transform helicopterTransform)
    {
        // Both pooled icons are recycled before the entry is removed; an unknown transform is only
        // logged.
        if (_icons.TryGetValue(helicopterTransform, out HelicopterIconData data))
        {
            data.Transform.Recycle();
            data.BigTransform.Recycle();
            _icons.Remove(helicopterTransform);
        }
        else
        {
            Debug.LogErrorFormat($"{nameof(MapHUDHelicopters)}.{nameof(OnHelicopterWasDeleted)}: helicopter {{0}} not found", helicopterTransform.name);
        }
    }

    /// <summary>
    /// The trigger name is hashed once and shared by all instances.
    /// </summary>
    private static readonly int StartChatter = Animator.StringToHash("StartChatter");

    private void OnHelicopterRadioChatter(PhotonHelicopterBase helicopter, EnhancedNationTeam team)
    {
        Transform helicopterTransform = helicopter.transform;

        // Chatter from a helicopter without icons is ignored, and each animator is optional, so
        // each one is null-checked.
        if (!_icons.TryGetValue(helicopterTransform, out HelicopterIconData data))
            return;

        if (data.MinimapAnimator != null)
            data.MinimapAnimator.SetTrigger(StartChatter);

        if (data.TacticalAnimator != null)
            data.TacticalAnimator.SetTrigger(StartChatter);
    }

    private class HelicopterIconData
    {
        public RectTransform Transform;
        public RectTransform BigTransform;
        public RectTransform BigRotationRoot;
        public Animator MinimapAnimator;
        public Animator TacticalAnimator;
        public EnhancedNationTeam Team;

        /// <summary>
        /// Icons on the local team are always visible; any other icon is shown only when the
        /// match's sky scanner reports that helicopter as detected.
        /// </summary>
        public bool IsVisible(Transform helicopterTransform)
        {
            return Team == PlayerData.CurrentTeam || JEMSingletonBehaviour<MatchLogic>.GetInstance().SkyScanner.CheckEnemyHelicopterVisibility(helicopterTransform);
        }
    }
}
