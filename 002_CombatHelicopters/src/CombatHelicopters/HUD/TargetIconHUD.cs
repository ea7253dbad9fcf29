/*
 * Draws one marker on the HUD for a single scanned object: a sprite, an optional label and, for
 * landing zones, readiness and soldier-count extras. TargetHUD assigns settings, then
 * SetScannedObject runs InitByCurrentType, which copies the per-type sizes, offsets, sprites and
 * label style from settings into this icon's current parameters. Every frame, UpdateView projects
 * the object's position through the camera cached in Awake and scales the marker by how visible
 * the target is. It then calls PrepareIcon to refresh the landing-zone extras and switches the
 * marker and label on or off.
 */
using UnityEngine;
using UnityEngine.UI;
using CombatHelicopters.Client;
using CombatHelicopters.Photon;

namespace CombatHelicopters.HUD
{
    public class TargetIconHUD : MonoBehaviour
    {
        /// <summary>
        /// Starts as a fresh ScannedObject, so isEmpty and UpdateView have something to read before
        /// SetScannedObject replaces it.
        /// </summary>
        private ScannedObject scannedObject = new ScannedObject();

        [Header("Children")]
        public Image icon;
        public Image filler;
        public Text label;
        public GameObject LZAmountPanel;
        public Image LZSoldierIcon;
        public Text LZAmountText;
        public Image LZResupply;
        private Outline labelOutline;
        public Text HelicopterName;
        public Image StrikeMarked;
        public Image HelpAwaiting;
        [HideInInspector]
        public TargetHUD settings;

        /// <summary>
        /// The InitAs methods fill these and UpdateView reads them. minSize, addSize, offsetHeight
        /// and offset are overwritten on every init; labelOffset is set only for landing zones, the
        /// one type that reads it.
        /// </summary>
        [Header("Current Parameters")]
        public Vector3 offset;
        public float minSize;
        public float addSize;
        public float offsetHeight;
        public float labelOffset;

        /// <summary>
        /// Read from Camera.main once in Awake. While it is null, UpdateView returns early and
        /// leaves the marker's active state as it was.
        /// </summary>
        private Camera _cachedCamera;

        public bool isEmpty
        {
            get { return scannedObject.isEmpty; }
        }

        /// <summary>
        /// Refreshes the landing-zone visuals on each visible frame: it picks the sprite for a
        /// neutral zone and, for the local team, shows the readiness ring and the soldier panel.
        /// Other types only have the filler and the panel turned off. The sprite is written only
        /// when one was chosen and it differs, so zones that are not neutral keep the sprite
        /// InitAsLandingZone set.
        /// </summary>
        public void PrepareIcon()
        {
            Sprite sprite = null;
            switch (scannedObject.type)
            {
                case ScannedObject.Type.Landingzone:
                    // The zone is looked up by the name of the target transform.
                    LandingZone lanidingzone = Battlefield.GetLandingZone(scannedObject.targetTransform.name);
                    switch (lanidingzone.viewType)
                    {
                        case LandingZone.ViewType.Neutral:
                            // The checks run in this order, so a contested zone gets the contested
                            // sprite even if a later check would also pass; the per-team arrays
                            // are indexed by StrangerIndex.
                            if (lanidingzone.ShowContestedIcon())
                            {
                                sprite = settings.contestedLandingSprite;
                            }
                            else if (lanidingzone.ShowOnlySoldiersIcon())
                            {
                                sprite = settings.soldierLandingSprites[scannedObject.StrangerIndex];
                            }
                            else if (lanidingzone.ShowOnlyVehiclesIcon())
                            {
                                sprite = settings.vehicleLandingSprites[scannedObject.StrangerIndex];
                            }
                            else if (lanidingzone.ShowFullIcon())
                            {
                                sprite = settings.fullLandingSprites[scannedObject.StrangerIndex];
                            }
                            else
                            {
                                sprite = settings.emptyLandingSprite;
                            }
                            break;
                    }
                    if (scannedObject.InThisTeam)
                    {
                        if (lanidingzone.ShowActionReadiness())
                        {
                            filler.gameObject.SetActive(true);
                            if (filler.sprite != settings.landingActionReadinessSprite)
                                filler.sprite = settings.landingActionReadinessSprite;
                            filler.fillMethod = Image.FillMethod.Radial360;
                            // The percentage is divided by 100, so 75 percent fills three quarters
                            // of the radial ring.
                            filler.fillAmount = lanidingzone.GetActionReadinessPercent() / 100f;
                        }
                        else
                        {
                            filler.gameObject.SetActive(false);
                        }
                        if (lanidingzone.ShowSoldierAmount())
                        {
                            LZAmountPanel.gameObject.SetActive(true);
                            // During resupply, the resupply image replaces the count and the
                            // soldier icon; otherwise the panel shows the soldier percentage, for
                            // example "40%".
                            if (lanidingzone.IsProvidingSoldierResupply())
                            {
                                LZAmountText.gameObject.SetActive(false);
                                LZSoldierIcon.gameObject.SetActive(false);
                                LZResupply.gameObject.SetActive(true);
                            }
                            else
                            {
                                LZResupply.gameObject.SetActive(false);
                                LZSoldierIcon.gameObject.SetActive(true);
                                LZAmountText.gameObject.SetActive(true);
                                LZAmountText.text = lanidingzone.GetSoldierPercent() + "%";
                            }
                        }
                        else
                        {
                            LZAmountPanel.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        // Zones not in the local team show neither readiness nor soldier counts.
                        LZAmountPanel.gameObject.SetActive(false);
                        filler.gameObject.SetActive(false);
                    }
                    break;
                default:
                    filler.gameObject.SetActive(false);
                    LZAmountPanel.gameObject.SetActive(false);
                    break;
            }
            if (sprite != null && sprite != icon.sprite)
                icon.sprite = sprite;
        }

        /// <summary>
        /// Decides each frame whether the marker and its label are shown, and where. Both flags
        /// start false and are applied together at the end, so any path that does not set them
        /// hides the marker; a null local helicopter hides both at once.
        /// </summary>
        public void UpdateView(PhotonHelicopterBase localHelicopter, bool showNicknames)
        {
            if (localHelicopter == null)
            {
                SetActiveGameObject(false);
                SetActiveLabel(false);
                return;
            }
            bool gameObjectActive = false;
            bool labelActive = false;

            if (!scannedObject.IsHide)
            {
                Camera cam = _cachedCamera;
                if (cam == null)
                {
                    return;
                }

                Vector3 worldPosition = scannedObject.CurrentPosition + offset;
                Vector3 screenPoint = cam.WorldToScreenPoint(worldPosition);
                // A positive z means the point lies in front of the camera; points behind it would
                // project to mirrored screen positions.
                if (screenPoint.z > 0.0f)
                {
                    float visibilityPercents;
                    bool targetIsVisible = scannedObject.IsTargetVisible(cam.transform.position, localHelicopter, worldPosition, out visibilityPercents);
                    // Landing zones that only vehicles can capture are shown whenever their team
                    // is not 0, whatever the visibility test returned.
                    if (scannedObject.type == ScannedObject.Type.Landingzone && scannedObject.landingZone.onlyVehicleCapture) targetIsVisible = (scannedObject.landingZone.team != 0);
                    if (targetIsVisible)
                    {
                        // Less visible targets get bigger markers. With minSize 20, addSize 10 and
                        // visibilityPercents 0.4, size is 20 + 0.6 × 10 = 26 and the icon is 52
                        // wide by 26 high; helicopter icons stay square.
                        float size = minSize + (1f - visibilityPercents) * addSize;
                        float x = 2 * size;
                        if (scannedObject.type == ScannedObject.Type.Helicopter)
                        {
                            x = size;
                        }
                        gameObjectActive = true;
                        PrepareIcon();
                        // The screen pixels from WorldToScreenPoint are used directly as the
                        // position, raised by offsetHeight, and z is flattened to 0.
                        transform.position = new Vector3(screenPoint.x, screenPoint.y + offsetHeight, 0);
                        icon.rectTransform.sizeDelta = new Vector2(x, size);
                        switch (scannedObject.type)
                        {
                            case ScannedObject.Type.Helipad:
                                break;
                            case ScannedObject.Type.Cargo:
                                break;
                            case ScannedObject.Type.Soldier:
                                if (showNicknames)
                                {
                                    // Soldiers not owned by the local player have an empty label
                                    // from InitAsSoldier, so only the player's own soldiers can
                                    // show one.
                                    labelActive = !string.IsNullOrEmpty(label.text);
                                    if (labelActive)
                                    {
                                        // The scale is the current size over the largest size,
                                        // minSize + addSize; 26 over 30 gives about 0.87.
                                        float labelScale = size / (minSize + addSize);
                                        label.rectTransform.localPosition = new Vector3(0, size, 0);
                                        label.rectTransform.localScale = Vector3.one * labelScale;
                                    }
                                }
                                StrikeMarked.gameObject.SetActive(scannedObject.IsMarkedForStrike);
                                HelpAwaiting.gameObject.SetActive(scannedObject.IsRequestingHelp);
                                break;
                            case ScannedObject.Type.Helicopter:
                                bool lockByKillCam = CameraAim.IsHelicopterLocked(scannedObject.helicopterBase);
                                // The label is shown for remote helicopters when nicknames are on,
                                // and for any helicopter the kill camera has locked.
                                if (!(showNicknames && scannedObject.helicopterBase.IsRemoteHelicopter()) && !lockByKillCam) break;
                                labelActive = true;
                                if (lockByKillCam)
                                {
                                    // Adds the "> name <" frame once; the StartsWith check stops
                                    // it from stacking on later frames.
                                    if (!label.text.StartsWith(">"))
                                    {
                                        label.text = "> " + label.text + " <";
                                    }
                                }
                                else if (label.text.StartsWith(">"))
                                {
                                    // Strips two characters from each end: "> Foo <" (7
                                    // characters) becomes Substring(2, 3) = "Foo".
                                    label.text = label.text.Substring(2, label.text.Length - 4);
                                }
                                label.rectTransform.localPosition = new Vector3(0f, 0.6f * size, 0);
                                break;
                            case ScannedObject.Type.Landingzone:
                                float newLabelSize = size / (minSize + addSize);
                                labelActive = true;
                                // Landing-zone labels sit labelOffset above the icon and are
                                // scaled by the same ratio as the marker.
                                label.rectTransform.localPosition = new Vector3(0f, newLabelSize * labelOffset, 0f);
                                label.rectTransform.localScale = Vector3.one * newLabelSize;
                                break;
                            case ScannedObject.Type.DynamicTurret:
                                if (showNicknames)
                                {
                                    labelActive = !string.IsNullOrEmpty(label.text);
                                    if (labelActive)
                                    {
                                        float labelSize = size / (minSize + addSize);
                                        label.rectTransform.localPosition = new Vector3(0, size, 0);
                                        label.rectTransform.localScale = Vector3.one * labelSize;
                                    }
                                }
                                StrikeMarked.gameObject.SetActive(scannedObject.IsMarkedForStrike);
                                break;
                            case ScannedObject.Type.Antiaircraft:
                            case ScannedObject.Type.Vehicle:
                                StrikeMarked.gameObject.SetActive(scannedObject.IsMarkedForStrike);
                                break;
                            default:
                                Debug.LogError("Unknown scannedObject type '" + scannedObject.type + "' in targetIconHUD UpdateView");
                                break;
                        }
                    }
                }
            }

            SetActiveGameObject(gameObjectActive);
            SetActiveLabel(labelActive);
        }

        /// <summary>
        /// Replaces the tracked object and rebuilds the icon for its type; settings must already be
        /// assigned.
        /// </summary>
        public void SetScannedObject(ScannedObject scannedObject, bool showNicknames)
        {
            this.scannedObject = scannedObject;
            InitByCurrentType(showNicknames);
        }

        /// <summary>
        /// Calls the InitAs method for the current type, then clears the strike and help markers,
        /// which UpdateView turns back on as needed. The helicopter name row is hidden first, so
        /// only InitAsHelicopter can show it. Any exception is logged and swallowed: the icon keeps
        /// whatever was set before the throw, and the markers are not reset.
        /// </summary>
        public void InitByCurrentType(bool showNicknames = false)
        {
            HelicopterName.gameObject.SetActive(false);
            try
            {
                switch (scannedObject.type)
                {
                    case ScannedObject.Type.Soldier:
                        InitAsSoldier();
                        break;
                    case ScannedObject.Type.Helicopter:
                        InitAsHelicopter(showNicknames);
                        break;
                    case ScannedObject.Type.Antiaircraft:
                        InitAsAntiaircraft();
                        break;
                    case ScannedObject.Type.Vehicle:
                        InitAsVehicle();
                        break;
                    case ScannedObject.Type.Landingzone:
                        InitAsLandingZone();
                        break;
                    case ScannedObject.Type.Helipad:
                        InitAsHelipad();
                        break;
                    case ScannedObject.Type.DynamicTurret:
                        InitAsDynamicTurret();
                        break;
                    case ScannedObject.Type.Cargo:
                        InitAsCargo();
                        break;
                    default:
                        Debug.LogError("Unknown target type in iconHUD: " + scannedObject.type);
                        break;
                }
                StrikeMarked.gameObject.SetActive(false);
                HelpAwaiting.gameObject.SetActive(false);
            }
            catch (System.Exception e)
            {
                Debug.Log("TargetIconHUD.InitByCurrentType with showNicknames = " + showNicknames + ", caught exception: " + e);
            }
        }

        /// <summary>
        /// The cargo sprite is chosen by additionalType rather than by team, and cargo never has a
        /// label.
        /// </summary>
        private void InitAsCargo()
        {
            scannedObject.InitAsCargo();
            int index = scannedObject.StrangerIndex;
            minSize = settings.cargoMinSize;
            addSize = settings.cargoAddSize;
            offsetHeight = settings.cargoHeight;
            offset = settings.cargoOffset;
            icon.sprite = GetCargoIcon(scannedObject.additionalType);
            icon.color = Color.white;
            label.text = string.Empty;
        }

        /// <summary>
        /// Copies the soldier sizes and the sprite for the object's team. The label names the local
        /// player only when this soldier belongs to them; otherwise it stays empty, which keeps it
        /// hidden in UpdateView.
        /// </summary>
        private void InitAsSoldier()
        {
            scannedObject.InitAsSoldier();
            int index = scannedObject.StrangerIndex;
            minSize = settings.soldiersMinSize;
            addSize = settings.soldiersAddSize;
            offsetHeight = settings.soldierHeight;
            offset = settings.soldierOffset;
            icon.sprite = settings.soldiersSprites[index];
            icon.color = Color.white;
            int myOwner = PhotonStarter.Ref.LocalPlayerId();
            int warriorOwner = Battlefield.GetWarriorOwnerID(scannedObject.targetTransform);
            if (myOwner == warriorOwner)
            {
                label.text = CombatStatistics.GetName(myOwner);
                label.fontSize = settings.soldierFontSize;
                label.color = settings.soldierLabelsColors[index];
                labelOutline.effectColor = settings.soldierLabelsOutlinesColors[index];
            }
            else
            {
                label.text = string.Empty;
            }
        }

        /// <summary>
        /// Copies the helicopter settings, colours the icon by team and picks its sprite from the
        /// combat class. The label holds a localized Friend or Enemy word plus the CombatStatistics
        /// name for the helicopter's resolved identity. The model-name row is shown for remote
        /// helicopters when that setting is on. The label appears at once for a remote helicopter
        /// if nicknames are on, and is hidden for the local one.
        /// </summary>
        private void InitAsHelicopter(bool showNicknames)
        {
            scannedObject.InitAsHelicopter();
            int index = scannedObject.StrangerIndex;
            minSize = settings.helicoptersMinSize;
            addSize = settings.helicoptersAddSize;
            offsetHeight = settings.helicopterHeight;
            offset = settings.helicopterOffset;
            icon.color = settings.helicoptersIconsColors[index];
            icon.sprite = GetHelicopterIcon(scannedObject.helicopterBase);
            float size = minSize;
            float x = size;
            // Starts square at minSize until UpdateView resizes it by visibility.
            icon.rectTransform.sizeDelta = new Vector2(x, size);
            string newLabelText = scannedObject.InThisTeam ? Localization.Get("Combat.HUD.Friend") : Localization.Get("Combat.HUD.Enemy");
            newLabelText += " " + CombatStatistics.GetName(PhotonStarter.Ref.ResolveHelicopterIdentity(scannedObject.targetTransform));
            label.text = newLabelText;
            if (GameSettings.ShowHelicopterNames && scannedObject.helicopterBase.IsRemoteHelicopter())
            {
                HelicopterName.gameObject.SetActive(true);
                HelicopterName.text = GameData.GetHelicopterName(scannedObject.helicopterBase.GetModelName(), scannedObject.helicopterBase.GetArmamentNum());
                HelicopterName.color = settings.helicoptersLabelsColors[index];
                HelicopterName.fontSize = settings.helicopterFontSize;
                HelicopterName.gameObject.GetComponent<Outline>().effectColor = settings.helicoptersLabelsOutlinesColors[index];
            }
            // The name row's text may have changed, so its parent layout is flagged to be
            // recalculated.
            LayoutRebuilder.MarkLayoutForRebuild(HelicopterName.transform.parent.GetComponent<RectTransform>());
            label.fontSize = settings.helicopterFontSize;
            label.color = settings.helicoptersLabelsColors[index];
            labelOutline.effectColor = settings.helicoptersLabelsOutlinesColors[index];
            if (scannedObject.helicopterBase.IsRemoteHelicopter())
            {
                SetActiveLabel(showNicknames);
            }
            else
            {
                SetActiveLabel(false);
            }
        }

        /// <summary>
        /// Antiaircraft and vehicles differ only in which settings they copy, and neither has a
        /// label.
        /// </summary>
        private void InitAsAntiaircraft()
        {
            scannedObject.InitAsAntiaircraft();
            int index = scannedObject.StrangerIndex;
            minSize = settings.antiaircraftsMinSize;
            addSize = settings.antiaircraftsAddSize;
            offsetHeight = settings.zenitkaHeight;
            offset = settings.zenitkaOffset;
            icon.sprite = settings.antiaircraftsSprites[index];
            icon.color = Color.white;
            label.text = string.Empty;
        }

        private void InitAsVehicle()
        {
            scannedObject.InitAsVehicle();
            int index = scannedObject.StrangerIndex;
            minSize = settings.vehiclesMinSize;
            addSize = settings.vehiclesAddSize;
            offsetHeight = settings.vehicleHeight;
            offset = settings.vehicleOffset;
            icon.sprite = settings.vehiclesSprites[index];
            icon.color = Color.white;
            label.text = string.Empty;
        }

        /// <summary>
        /// Only Dock zones get a fixed sprite here. Other view types start with no sprite, and only
        /// Neutral zones get one later from PrepareIcon. The label is the zone's alias.
        /// </summary>
        private void InitAsLandingZone()
        {
            scannedObject.InitAsLandingZone();
            labelOffset = settings.landingLabelOffset;
            minSize = settings.landingsMinSize;
            addSize = settings.landingsAddSize;
            offsetHeight = settings.landingHeight;
            offset = settings.landingOffset;
            switch (scannedObject.landingZone.viewType)
            {
                default:
                    icon.sprite = null;
                    break;
                case LandingZone.ViewType.Dock:
                    icon.sprite = settings.dockSprite;
                    break;
            }
            icon.color = Color.white;
            label.text = scannedObject.landingZone.Alias;
            label.fontSize = settings.landingFontSize;
            label.color = settings.landingzoneLabelColor;
            labelOutline.effectColor = settings.landingzoneLabelOutlineColor;
        }

        /// <summary>
        /// Helipads use one shared sprite for both teams and carry no label.
        /// </summary>
        private void InitAsHelipad()
        {
            scannedObject.InitAsHelipad();
            minSize = settings.helipadsMinSize;
            addSize = settings.helipadsAddSize;
            offsetHeight = settings.helipadHeight;
            offset = settings.helipadOffset;
            icon.sprite = settings.helipadSprite;
            icon.color = Color.white;
            label.text = string.Empty;
        }

        /// <summary>
        /// Dynamic turrets reuse the soldier sizes, sprites and label style, but the owner is
        /// looked up through DynamicTurretsManager instead of Battlefield.
        /// </summary>
        private void InitAsDynamicTurret()
        {
            scannedObject.InitAsDynamicTurret();
            int index = scannedObject.StrangerIndex;
            minSize = settings.soldiersMinSize;
            addSize = settings.soldiersAddSize;
            offsetHeight = settings.soldierHeight;
            offset = settings.soldierOffset;
            icon.sprite = settings.soldiersSprites[index];
            icon.color = Color.white;
            int myOwner = PhotonStarter.Ref.LocalPlayerId();
            int turretOwner = DynamicTurretsManager.GetTurretOwnerID(scannedObject.targetTransform);
            if (myOwner == turretOwner)
            {
                label.text = CombatStatistics.GetName(myOwner);
                label.fontSize = settings.soldierFontSize;
                label.color = settings.soldierLabelsColors[index];
                labelOutline.effectColor = settings.soldierLabelsOutlinesColors[index];
            }
            else
            {
                label.text = string.Empty;
            }
        }

        /// <summary>
        /// labelOutline must be set here before the InitAs methods write its colour; the camera is
        /// read once and is not refreshed later.
        /// </summary>
        protected void Awake()
        {
            labelOutline = label.GetComponent<Outline>();
            _cachedCamera = Camera.main;
        }

        private void SetActiveGameObject(bool value)
        {
            gameObject.SetActive(value);
        }

        private void SetActiveLabel(bool value)
        {
            label.gameObject.SetActive(value);
        }

        /// <summary>
        /// Returns null for a null helicopter or for class None. The array holds three entries per
        /// team, so StrangerIndex 1 with a class value of 2 reads element 1 × 3 + 2 = 5.
        /// </summary>
        private Sprite GetHelicopterIcon(PhotonHelicopterBase heli)
        {
            Sprite icon = null;
            EnhancedHelicopterCombatClass helicopterCombatClass = EnhancedHelicopterCombatClass.None;
            if (heli != null)
                helicopterCombatClass = heli.GetCombatClass();
            if (helicopterCombatClass != EnhancedHelicopterCombatClass.None)
            {
                int classIdx = (int)helicopterCombatClass;
                icon = settings.HelicoptersIconsByCombatClass[scannedObject.StrangerIndex * 3 + classIdx];
            }
            return icon;
        }

        /// <summary>
        /// additionalType 1 maps to element 0, so cargo types are numbered from 1.
        /// </summary>
        private Sprite GetCargoIcon(int additionalType)
        {
            int index = additionalType - 1;
            return settings.cargoSprites[index];
        }
    }
}
