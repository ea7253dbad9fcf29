/*
 * Drives one screen-space marker for a scanned object: a soldier, helicopter, anti-aircraft unit,
 * vehicle, landing zone, helipad, turret or cargo. SetScannedObject stores the object and runs a
 * per-type init that takes size limits, offsets, sprite, colours and label text from the shared
 * TargetHUD settings. UpdateView is then called repeatedly. It projects the object to the screen,
 * sizes the icon by distance, refreshes landing-zone state through PrepareIcon, and decides
 * whether the marker and its label are shown. Awake has to run before any init that writes the
 * cached label outline.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class TargetIconHUD : MonoBehaviour
{
	[Header("Children")]
	public Image icon;
	public Image filler;
	public Text label; 

	public GameObject LZAmountPanel;
	public Image	  LZSoldierIcon;
	public Text		  LZAmountText;
	public Image	  LZResupply;
	/// <summary>
	/// Cached in Awake from the label. The soldier, helicopter, landing-zone and turret inits write
	/// its colour.
	/// </summary>
	private Outline   labelOutline;

	public Text HelicopterName;
	public Image StrikeMarked;
	public Image HelpAwaiting;

	[HideInInspector]
	public TargetHUD settings;
	
	[Header("Current Parameters")]
	public Vector3 offset;
	public float minSize;
	public float addSize;
	public float offsetHeight;
    public float labelOffset;

	private ScannedObject scannedObject = new ScannedObject();

	public bool isEmpty
	{
		get { return scannedObject.isEmpty; }
	}

	/// <summary>
	/// Per-frame refresh for landing zones; for every other type it only hides the filler and the
	/// soldier panel. The zone itself is looked up by the target transform's name.
	/// </summary>
	public void PrepareIcon()
	{
		Sprite PreparedSprite = null;

		switch (scannedObject.type) 
		{
			case ScannedObject.Type.Landingzone:
			{
				LandingZone landingZone = Battlefield.GetLandingZone(scannedObject.targetTransform.name);
				
				switch(landingZone.viewType)
				{
					// Only the Full view type picks a sprite here, and the first matching check
					// wins, so a contested zone shows the contested sprite even when soldiers are
					// present. StrangerIndex selects the per-side variant in each sprite array.
					// Other view types leave PreparedSprite null, and the icon keeps the sprite
					// set at init.
					case LandingZone.ViewType.Full:
							 if(landingZone.ShowContestedIcon())		PreparedSprite = settings.contestedLandingSprite;
						else if(landingZone.ShowOnlySoldiersIcon())		PreparedSprite = settings.soldierLandingSprites[scannedObject.StrangerIndex];
						else if(landingZone.ShowOnlyVehiclesIcon())		PreparedSprite = settings.vehicleLandingSprites[scannedObject.StrangerIndex];
						else if(landingZone.ShowFullIcon())				PreparedSprite = settings.fullLandingSprites[scannedObject.StrangerIndex];
						else											PreparedSprite = settings.emptyLandingSprite;
						
						break;
				}
				
				// landing await
				if(scannedObject.InThisTeam)
				{		
					// Readiness is drawn as a radial fill: a readiness of 40 percent gives
					// fillAmount 0.4.
					if(landingZone.ShowActionReadiness())
					{	
						filler.gameObject.SetActiveWithTest(true);
						if(filler.sprite != settings.landingActionReadinessSprite) filler.sprite = settings.landingActionReadinessSprite;	
						filler.fillMethod = Image.FillMethod.Radial360;
						filler.fillAmount = landingZone.GetActionReadinessPercent()/100.0f;
					}
					else filler.gameObject.SetActiveWithTest(false);
					
					// предупреждение солдат		
					if(landingZone.ShowSoldierAmount())
					{
						// A resupplying zone shows only the resupply image. Otherwise the soldier
						// icon and a percent text such as 75% are shown.
						LZAmountPanel.gameObject.SetActiveWithTest(true);
						
						// Поддержка солдатами.
						if(landingZone.IsProvidingSoldierResupply())
						{
							LZAmountText.gameObject.SetActiveWithTest(false);
							LZSoldierIcon.gameObject.SetActiveWithTest(false);
							LZResupply.gameObject.SetActiveWithTest(true);
						}
						else
						{
							LZResupply.gameObject.SetActiveWithTest(false);
							LZSoldierIcon.gameObject.SetActiveWithTest(true);
							LZAmountText.gameObject.SetActiveWithTest(true);
							LZAmountText.text = landingZone.GetSoldierPercent() + "%";	
						}
					}
					else LZAmountPanel.gameObject.SetActiveWithTest(false);
				}
				else
				{
					// Zones of the other side never show the readiness filler or the soldier
					// panel.
					LZAmountPanel.gameObject.SetActiveWithTest(false);
					filler.gameObject.SetActiveWithTest(false);
				}
				
			} break;	
			default:

				filler.gameObject.SetActiveWithTest(false);
				LZAmountPanel.gameObject.SetActiveWithTest(false);
				
				break;
		}	
		
		// The sprite is reassigned only when it differs from the current one, so an unchanged
		// frame does not touch the Image.
		if(PreparedSprite != null && PreparedSprite != icon.sprite)
			icon.sprite = PreparedSprite;
	}

	public void UpdateView(PhotonHelicopterBase localHelicopter, bool showNicknames)
	{
		// Without a local helicopter, both the marker and its label are hidden.
		if(localHelicopter == null)
		{
			SetActiveGameObject(false);
			SetActiveLabel(false);

			return;
		}

		// Both flags start false, so any branch that does not reach a visible target ends with the
		// marker and label hidden by the two calls at the bottom.
		bool gameObjectActive = false;
		bool labelActive = false;

		if (!scannedObject.IsHide)
		{
			Camera camera = Camera.main;
			Vector3 position = scannedObject.CurrentPosition + offset;
			Vector3 screen = camera.WorldToScreenPoint(position);

			// A positive z means the point lies in front of the camera; points behind it are never
			// drawn.
			if (screen.z > 0)
			{
				float distance;
				bool isTargetVisible = scannedObject.IsTargetVisible(camera.transform.position, localHelicopter, position, out distance);

				// For a zone capturable only by vehicles, visibility depends on its team alone.
				// Team 0 hides it and any other team shows it, whatever the line-of-sight result
				// was.
				if (scannedObject.type == ScannedObject.Type.Landingzone && scannedObject.landingZone.onlyVehicleCapture)
					isTargetVisible = ((scannedObject.landingZone.team == 0) ? false : true);

				if (isTargetVisible)
				{
					// Height shrinks linearly with distance: distance 0 gives minSize + addSize
					// and distance 1 gives minSize. With minSize 20, addSize 10 and distance 0.5,
					// the height is 25 and the width 50, while a helicopter icon stays square at
					// 25 by 25.
					float height = minSize + (1.0f - distance) * addSize;
					float width = 2.0f * height;

					if (scannedObject.type == ScannedObject.Type.Helicopter)
						width = height;
					
					gameObjectActive = true;
					
					PrepareIcon();
					
					transform.position = new Vector3(screen.x, screen.y + offsetHeight, 0);
					icon.rectTransform.sizeDelta = new Vector2(width, height);

					switch (scannedObject.type)
					{
						case ScannedObject.Type.Soldier:
						{
							if(showNicknames)
							{
								labelActive = !string.IsNullOrEmpty(label.text);
								
								if(labelActive)
								{
									// Label scale follows the icon. At full size the factor is 1;
									// at a height of 25 out of a maximum of 30 it is about 0.83.
									float koefficient = height / (minSize + addSize);
									label.rectTransform.localPosition = new Vector3(0, height, 0);
									label.rectTransform.localScale = Vector3.one * koefficient;
								}
							}

							StrikeMarked.gameObject.SetActiveWithTest(scannedObject.IsMarkedForStrike);
							HelpAwaiting.gameObject.SetActiveWithTest(scannedObject.IsRequestingHelp);
							
							break;
						}
						case ScannedObject.Type.Helicopter:
						{
							// A helicopter locked by the camera aim always gets its label, even
							// with nicknames turned off.
							bool lockedHelicopter = CameraAim.IsHelicopterLocked(scannedObject.helicopterBase);

							// Всегда рисуем, если вертушка захвачена
							if ((showNicknames && scannedObject.helicopterBase.IsRemoteHelicopter()) || lockedHelicopter)
							{
								labelActive = true;
								
								if (lockedHelicopter)
								{
									// A locked name is wrapped as "> name <" only once. When the
									// lock ends, Substring(2, Length - 4) strips two characters
									// from each end, turning "> Bob <" back into "Bob".
									if (!label.text.StartsWith(">"))
										label.text = "> " + label.text + " <";
								}
								else
								{
									if (label.text.StartsWith(">"))
										label.text = label.text.Substring(2, label.text.Length - 4);
								}

								label.rectTransform.localPosition = new Vector3(0, 0.6f * height, 0);
							}

							break;
						}
						case ScannedObject.Type.Landingzone:
						{
							// Landing-zone labels are always shown, placed labelOffset above the
							// icon and scaled by the same factor as the icon.
							float koefficient = height / (minSize + addSize);
							labelActive = true;
							label.rectTransform.localPosition = new Vector3(0, koefficient * labelOffset, 0);
							label.rectTransform.localScale = Vector3.one * koefficient;
							break;
						}
                        case ScannedObject.Type.DynamicTurret:
                            {
                                if (showNicknames)
                                {
                                    labelActive = !string.IsNullOrEmpty(label.text);

                                    if (labelActive)
                                    {
                                        float koefficient = height / (minSize + addSize);
                                        label.rectTransform.localPosition = new Vector3(0, height, 0);
                                        label.rectTransform.localScale = Vector3.one * koefficient;
                                    }
                                }
                                StrikeMarked.gameObject.SetActiveWithTest(scannedObject.IsMarkedForStrike);

                                break;
                            }
                        case ScannedObject.Type.Antiaircraft:
                        case ScannedObject.Type.Vehicle:
                        {
							StrikeMarked.gameObject.SetActiveWithTest(scannedObject.IsMarkedForStrike);

							break;
						}
                        // Helipads and cargo get only the icon, with no label or strike mark.
                        case ScannedObject.Type.Helipad:
                        case ScannedObject.Type.Cargo:
                        {
                            break;
                        }
						// The marker stays active for an unknown type, because gameObjectActive
						// was already set; only an error is logged.
						default:
						{
							Debug.LogError("Unknown scannedObject type '" + scannedObject.type + "' in targetIconHUD UpdateView");
							break;
						}
					}
				}
			}
		}

		SetActiveGameObject(gameObjectActive);
		SetActiveLabel(labelActive);
	}

	public void SetScannedObject(ScannedObject scannedObject, bool showNicknames)
	{
		this.scannedObject = scannedObject;
		this.InitByCurrentType(showNicknames);
	}

	/// <summary>
	/// HelicopterName is hidden first, so only the helicopter init can bring it back. An exception
	/// in any init is caught and logged rather than rethrown. In that case the strike and help
	/// marks are not reset, and the fields keep whatever the init had written so far.
	/// </summary>
	public void InitByCurrentType(bool showNicknames = false)
	{
		HelicopterName.gameObject.SetActiveWithTest(false);

		try
		{
			switch (scannedObject.type)
			{
				case ScannedObject.Type.Soldier:
				{
					InitAsSoldier();

					break;
				}

				case ScannedObject.Type.Helicopter:
				{
					InitAsHelicopter(showNicknames);

					break;
				}

				case ScannedObject.Type.Antiaircraft:
				{
					InitAsAntiaircraft();

					break;
				}

				case ScannedObject.Type.Vehicle:
				{
					InitAsVehicle();
					
					break;
				}

				case ScannedObject.Type.Landingzone:
				{
					InitAsLandingZone();
					
					break;
				}
				case ScannedObject.Type.Helipad:
				{
					InitAsHelipad();

					break;
				}
                case ScannedObject.Type.DynamicTurret:
                {
                    InitAsDynamicTurret();

                    break;
                }
                case ScannedObject.Type.Cargo:
                {
                    InitAsCargo();

                    break;
                }
                default:
				{
					Debug.LogError("Unknown target type in iconHUD: " + scannedObject.type);
					
					break;
				}
			}

			// The strike and help marks start hidden; UpdateView turns them on each frame for the
			// types that use them.
			StrikeMarked.gameObject.SetActiveWithTest(false);
			HelpAwaiting.gameObject.SetActiveWithTest(false);
		}
		catch(Exception e)
		{
			Debug.Log("TargetIconHUD.InitByCurrentType with showNicknames = " + showNicknames + ", caught exception: " + e);
		}
	}

    private void InitAsCargo()
    {
        scannedObject.InitAsCargo();

        int strangerIndex = scannedObject.StrangerIndex;

        minSize = settings.cargoMinSize;
        addSize = settings.cargoAddSize;

        offsetHeight = settings.cargoHeight;
        offset = settings.cargoOffset;

        // Cargo has no label and no per-side sprite; its sprite depends only on the cargo's
        // additional type.
        icon.sprite = GetCargoIcon(scannedObject.additionalType);
        icon.color = Color.white;
        label.text = string.Empty;

    }

	private void InitAsSoldier()
	{
			scannedObject.InitAsSoldier();

			int strangerIndex = scannedObject.StrangerIndex;
			
			minSize = settings.soldiersMinSize;
			addSize = settings.soldiersAddSize;
			
			offsetHeight = settings.soldierHeight;
			offset = settings.soldierOffset;
			
			icon.sprite = settings.soldiersSprites[strangerIndex];
			icon.color = Color.white;

			int playerId = PhotonStarter.Ref.LocalPlayerId();

			// Only the local player's own soldier gets a nickname label. Every other soldier gets
			// empty text, which UpdateView treats as having no label.
			if (playerId == Battlefield.GetWarriorOwnerID(scannedObject.targetTransform))
			{
				label.text = CombatStatistics.GetName(playerId);
				label.fontSize = settings.soldierFontSize;
				label.color = settings.soldierLabelsColors[strangerIndex];
				labelOutline.effectColor = settings.soldierLabelsOutlinesColors[strangerIndex];
			}
			else
				label.text = string.Empty;
	}

	private void InitAsHelicopter(bool showNicknames)
	{
			scannedObject.InitAsHelicopter();

			int strangerIndex = scannedObject.StrangerIndex;
			
			minSize = settings.helicoptersMinSize;
			addSize = settings.helicoptersAddSize;
			
			offsetHeight = settings.helicopterHeight;
			offset = settings.helicopterOffset;

			icon.color = settings.helicoptersIconsColors[strangerIndex];
            icon.sprite = GetHelicopterIcon(scannedObject.helicopterBase);

            // The icon is set square at minSize here; UpdateView replaces this size once the
            // target is visible.
            float size  = minSize;
			float width = size;
			
			icon.rectTransform.sizeDelta = new Vector2(width, size);
			
			// The label reads as the localized friend or enemy word followed by the pilot name,
			// resolved from the helicopter transform.
			string teamString = scannedObject.InThisTeam ? Localization.Get("Combat.HUD.Friend") : Localization.Get("Combat.HUD.Enemy");
			
			label.text = teamString + " " + CombatStatistics.GetName(PhotonStarter.Ref.ResolveHeliId(scannedObject.targetTransform));
			
			// The model-name line appears only when the game setting allows it and the helicopter
			// is remote.
			if(GameSettings.ShowHelicopterNames && scannedObject.helicopterBase.IsRemoteHelicopter())
            { 
                HelicopterName.gameObject.SetActiveWithTest(true);
                HelicopterName.text = GameData.GetHelicopterName(scannedObject.helicopterBase.GetModelName(), scannedObject.helicopterBase.GetArmamentNum());
                HelicopterName.color = settings.helicoptersLabelsColors[strangerIndex];
                HelicopterName.fontSize = settings.helicopterFontSize;
                HelicopterName.gameObject.GetComponent<Outline>().effectColor = settings.helicoptersLabelsOutlinesColors[strangerIndex];
            }
            // The parent layout is marked for rebuild whether or not the name was shown, so the
            // panel lays itself out again after the name line appears or disappears.
            LayoutRebuilder.MarkLayoutForRebuild(HelicopterName.transform.parent.GetComponent<RectTransform>());

            label.fontSize = settings.helicopterFontSize;
			label.color = settings.helicoptersLabelsColors[strangerIndex];
			labelOutline.effectColor = settings.helicoptersLabelsOutlinesColors[strangerIndex];

			// A helicopter that is not remote never shows its label from this init.
			if(scannedObject.helicopterBase.IsRemoteHelicopter())
				SetActiveLabel(showNicknames);
			else SetActiveLabel(false);
	}

	private void InitAsAntiaircraft()
	{
			scannedObject.InitAsAntiaircraft();
			
			int strangerIndex = scannedObject.StrangerIndex;
			
			minSize = settings.antiaircraftsMinSize;
			addSize = settings.antiaircraftsAddSize;
			
			offsetHeight = settings.zenitkaHeight;
			offset = settings.zenitkaOffset;
			
			icon.sprite = settings.antiaircraftsSprites[strangerIndex];
			icon.color = Color.white;
			label.text = string.Empty;
	}

	private void InitAsVehicle()
	{
			scannedObject.InitAsVehicle();
			
			int strangerIndex = scannedObject.StrangerIndex;
			
			minSize = settings.vehiclesMinSize;
			addSize = settings.vehiclesAddSize;
			
			offsetHeight = settings.vehicleHeight;
			offset = settings.vehicleOffset;
			
			icon.sprite = settings.vehiclesSprites[strangerIndex];
			icon.color = Color.white;
			label.text = string.Empty;
	}

	private void InitAsLandingZone()
	{
			scannedObject.InitAsLandingZone();

            labelOffset  = settings.landingLabelOffset;
			minSize      = settings.landingsMinSize;
			addSize      = settings.landingsAddSize;
			offsetHeight = settings.landingHeight;
			offset       = settings.landingOffset;

			// Only docks get a fixed sprite here. Other zones start without a sprite until
			// PrepareIcon picks one from the zone state.
			switch(scannedObject.landingZone.viewType)
			{
				case LandingZone.ViewType.Dock:
					icon.sprite = settings.dockSprite;
					break;

				default: 
					icon.sprite = null;
					break;
			};

			icon.color   = Color.white;

			label.text	 = scannedObject.landingZone.Alias;
			label.fontSize = settings.landingFontSize;
			label.color  = settings.landingzoneLabelColor;
			labelOutline.effectColor = settings.landingzoneLabelOutlineColor;
	}

	private void InitAsHelipad()
	{
			scannedObject.InitAsHelipad();
			
			minSize      = settings.helipadsMinSize;
			addSize      = settings.helipadsAddSize;
			offsetHeight = settings.helipadHeight;
			offset       = settings.helipadOffset;
			
			icon.sprite  = settings.helipadSprite;
			icon.color   = Color.white;
			label.text = string.Empty;
	}

    private void InitAsDynamicTurret()
    {
        scannedObject.InitAsDynamicTurret();

        int strangerIndex = scannedObject.StrangerIndex;

        // Turrets reuse the soldier sizes, offsets, sprites and label colours, and get a label
        // only when the local player owns them.
        minSize = settings.soldiersMinSize;
        addSize = settings.soldiersAddSize;

        offsetHeight = settings.soldierHeight;
        offset = settings.soldierOffset;

        icon.sprite = settings.soldiersSprites[strangerIndex];
        icon.color = Color.white;

        int playerId = PhotonStarter.Ref.LocalPlayerId();

        if (playerId == DynamicTurretsManager.GetTurretOwnerID(scannedObject.targetTransform))
        {
            label.text = CombatStatistics.GetName(playerId);
            label.fontSize = settings.soldierFontSize;
            label.color = settings.soldierLabelsColors[strangerIndex];
            labelOutline.effectColor = settings.soldierLabelsOutlinesColors[strangerIndex];
        }
        else
            label.text = string.Empty;
    }

    protected void Awake()
	{
		labelOutline = label.GetComponent<Outline>();
	}

    private void SetActiveGameObject(bool value)
	{
		gameObject.SetActiveWithTest(value);
	}

	private void SetActiveLabel(bool value)
	{
		label.gameObject.SetActiveWithTest(value);
	}

    private Sprite GetHelicopterIcon(PhotonHelicopterBase heli)
    {
        Sprite helicopterIcon = null;
        // With None, the icon stays null; this also covers a null helicopter.
        HelicopterInfo.CombatClass helicopterIconIndex = HelicopterInfo.CombatClass.None;

        if (heli != null)
        {
            helicopterIconIndex = heli.GetCombatClass();
        }
        if (helicopterIconIndex != HelicopterInfo.CombatClass.None)
        {
            int index = (int)helicopterIconIndex;
            // Sprites are stored three per side. With StrangerIndex 1 and a combat class whose
            // numeric value is 2, element 5 is used.
            helicopterIcon = settings.HelicoptersIconsByCombatClass[3 * scannedObject.StrangerIndex + index];
        }

        return helicopterIcon;
    }

    private Sprite GetCargoIcon(int additionalType)
    {
        // Cargo types count from one here: additionalType 1 selects element 0 of cargoSprites.
        Sprite cargoIcon = settings.cargoSprites[additionalType - 1];
        return cargoIcon;
    }
}
