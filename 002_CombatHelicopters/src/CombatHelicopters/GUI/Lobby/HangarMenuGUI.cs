/*
 * Drives the hangar screen, which has two modes: browsing helicopters in view mode and building a
 * squad in edit mode. On enable it builds a cached, sorted list of helicopter entries once and
 * shows or hides them by progression, filters and the squad's limits. Clicks on the list, the
 * squad panel or the modification menu change a shared set of viewing fields. In edit mode they
 * also update a SquadConstructor that wraps a working copy of the squad, and then the info panel,
 * squad panel and 3D hangar model are redrawn. Locked items open a shared research popup, and a
 * purchase goes through PhotonStarter. A caller must run PrepareForEdit, PrepareForNewSquad or
 * ContinueSavedWithNoCurtain before enabling, because OnDisable clears edit mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Aerodrome;
using CombatHelicopters.GUI.Lobby.Hangar;
using CombatHelicopters.GUI.Lobby.Squadron;
using CombatHelicopters.GUI.Squad;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Managers;
using static CombatHelicopters.HelicopterWindow;
using JEM.Unity.Common;
using JEM.Unity.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Lobby
{
	public class HangarMenuGUI : ContentMenuBase
	{
		/// <summary>
		/// Created on first access under FilterPanelBase with every nation and generation switched
		/// on, so any code that reads it, including OnDisable, also instantiates it.
		/// </summary>
		private FilterPanelController FilterPanel
		{
			get
			{
				if (this._FilterPanel == null)
				{
					this._FilterPanel = global::UnityEngine.Object.Instantiate<GameObject>(this.FilterPanelPrefab, this.FilterPanelBase, false).GetComponent<FilterPanelController>();
					this._FilterPanel.SetAllNations(true);
					this._FilterPanel.SetAllGenerations(true);
				}
				return this._FilterPanel;
			}
		}

		private bool IgnoreFilterPanelEvents
		{
			get
			{
				// Once the squad holds at least one helicopter, nation and generation clicks on
				// the filter panel are ignored, so a squad's restrictions can't change under it.
				return this.squadConstructor != null && this.squadConstructor.GetSquadHelicopterList().Count > 0;
			}
		}

		/// <summary>
		/// Stores the static instance used by RefreshProgression and wires every button. Each
		/// listener list is cleared before adding so a handler is never registered twice on a
		/// button. In Unity, OnEnable runs before Start, so the PrepareHelicopterList call here
		/// usually finds the list already prepared.
		/// </summary>
		private void Start()
		{
			HangarMenuGUI.Instance = this;
			this.modificationMenu.UpdateCallbacks(new HelicopterModificationGUI.ReportVariantSelect(this.WhenModificationSelected), new HelicopterModificationGUI.ReportSoldierAction(this.WhenSoldierAdd), new HelicopterModificationGUI.ReportSoldierAction(this.WhenSoldierRemove), new HelicopterModificationGUI.ReportVariantSelect(this.WhenDoorGunnerSelected), new HelicopterModificationGUI.ReportIRCMSelect(this.WhenIRCMStateSelected), new HelicopterModificationGUI.ReportVariantSelect(this.WhenCamoSelected), new HelicopterModificationGUI.ReportVariantSelect(this.WhenCamoJustPaint));
			this.PrepareHelicopterList();
			this.returnButton.onClick.RemoveAllListeners();
			this.returnButton.onClick.AddListener(delegate()
			{
				this.ReturnToSquadrons(true);
			});
			this.trainingFlight.onClick.RemoveAllListeners();
			this.trainingFlight.onClick.AddListener(delegate()
			{
				this.TrainingFlightRequested(true);
			});
			this.shootingFlightButton.onClick.RemoveAllListeners();
			this.shootingFlightButton.onClick.AddListener(delegate()
			{
				this.TrainingFlightRequested(false);
			});
			this.cancelButton.onClick.RemoveAllListeners();
			this.cancelButton.onClick.AddListener(delegate()
			{
				this.ReturnToSquadrons(false);
			});
			this.scrollLeft.onClick.RemoveAllListeners();
			this.scrollLeft.onClick.AddListener(delegate()
			{
				this.ScrollList(-1f);
			});
			this.scrollRight.onClick.RemoveAllListeners();
			this.scrollRight.onClick.AddListener(delegate()
			{
				this.ScrollList(1f);
			});
			this.squadronChangeName.onClick.RemoveAllListeners();
			this.squadronChangeName.onClick.AddListener(delegate()
			{
				this.SquadronSetupEditRequested();
			});
			this.createNewSquadronButton.onClick.RemoveAllListeners();
			this.createNewSquadronButton.onClick.AddListener(delegate()
			{
				this.CreateNewSquadronRequested();
			});
			this.UnsavedPopup.ButtonYes.onClick.RemoveAllListeners();
			this.UnsavedPopup.ButtonYes.onClick.AddListener(delegate()
			{
				this.UnsavedPopup.Callback.Invoke(true);
			});
			this.UnsavedPopup.ButtonNo.onClick.RemoveAllListeners();
			this.UnsavedPopup.ButtonNo.onClick.AddListener(delegate()
			{
				this.UnsavedPopup.Callback.Invoke(false);
			});
			this.ResearchPopup.ButtonYes.onClick.RemoveAllListeners();
			this.ResearchPopup.ButtonYes.onClick.AddListener(delegate()
			{
				this.ResearchPopup.Callback.Invoke(true);
			});
			this.ResearchPopup.ButtonNo.onClick.RemoveAllListeners();
			this.ResearchPopup.ButtonNo.onClick.AddListener(delegate()
			{
				this.ResearchPopup.Callback.Invoke(false);
			});
		}

		private void OnEnable()
		{
			// Resets the "leave without saving" consent from any earlier visit so HasUnsavedEdits
			// asks again.
			this.proceedUnsaved = false;
			this.UnsavedPopup.Root.SetActive(false);
			this.PrepareHelicopterList();
			this.RebuildHelicopterList();
			// Squad panel, return panel and name panel show only in edit mode; the training flight
			// menu and the new-squadron button show only in view mode.
			this.squadronList.SetActive(this.editMode);
			this.returnPanel.SetActive(this.editMode);
			this.trainingFlightMenu.gameObject.SetActive(!this.editMode);
			this.squadronNamePanel.SetActive(this.editMode);
			this.createNewSquadronPanel.SetActive(!this.editMode);
			if (this.editMode)
			{
				if (this.squadConstructor.GetSquadHelicopterList().Count > 0)
				{
					Debug.Log("existing squadron");
					// Reselects the helicopter the user last viewed if it is in the squad;
					// otherwise a random squad member is picked.
					if (this.viewingModel != "" && this.squadConstructor.GetSquadHelicopterList().Exists((SquadData.HelicopterData h) => h.Model == this.viewingModel))
					{
						SquadData.HelicopterData squadHelicopter = this.squadConstructor.GetSquadHelicopterList().Find((SquadData.HelicopterData h) => h.Model == this.viewingModel);
						this.WhenSquadHelicopterSelected(squadHelicopter);
					}
					else
					{
						SquadData.HelicopterData squadHelicopter = this.squadConstructor.GetSquadHelicopterList().Random<SquadData.HelicopterData>();
						this.WhenSquadHelicopterSelected(squadHelicopter);
					}
					this.squadSetupMenu.Disable();
				}
				else
				{
					Debug.Log("new squadron");
					this.RebuildHelicoptersInSquad(this.squadConstructor.GetSquad());
					this.RefreshSquadronInfo();
					// A squad with no helicopters opens the setup dialog; its cancel callback
					// leads back through ReturnToSquadrons(false).
					this.squadSetupMenu.ShowSetup(ref this.squadConstructor, new SquadSetupGUI.ActionDone(this.SquadSetupDone), new SquadSetupGUI.ActionDone(this.SquadSetupChanged), new SquadSetupGUI.ActionDone(this.SquadCreationCancelled));
					this.ClearHelicopterInformation();
					HangarHUD.Ref.UnloadModel();
				}
			}
			else
			{
				// View mode keeps no squad references, so a later edit session starts only through
				// a Prepare method.
				this.editingSquad = null;
				this.savedSquad = null;
				List<EnhancedHelicopterInfo> listOfHelicopters = this.GetListOfHelicopters();
				EnhancedHelicopterInfo enhancedHelicopterInfo;
				if (this.viewingModel != "" && listOfHelicopters.Exists((EnhancedHelicopterInfo h) => h.name == this.viewingModel))
				{
					enhancedHelicopterInfo = listOfHelicopters.Find((EnhancedHelicopterInfo h) => h.name == this.viewingModel);
				}
				else
				{
					// When viewingModel is empty or no longer in the list, the first sorted
					// helicopter is shown.
					enhancedHelicopterInfo = listOfHelicopters.First<EnhancedHelicopterInfo>();
				}
				this.viewingModel = enhancedHelicopterInfo.name;
				this.WhenListHelicopterSelected(enhancedHelicopterInfo);
				this.squadSetupMenu.Disable();
				// Centring is delayed by 0.1 seconds through the coroutine instead of being done
				// in this call.
				base.StartCoroutine(this.CenterScrollTo(enhancedHelicopterInfo.name, 0.1f));
			}
			this.modificationMenu.SetEditMode(this.editMode);
			JEMSingletonBehaviour<EnhancedAerodromeCamera>.GetInstance().SwitchToSquadronEdit(this.showCurtain);
			// Paired with the unsubscriptions in OnDisable so each enable adds exactly one handler
			// per event.
			this.FilterPanel.OnNationClicked += this.NationClicked;
			this.FilterPanel.OnGenerationClicked += this.GenerationClicked;
		}

		private void OnDisable()
		{
			// In edit mode editingSquad is kept so ContinueSavedWithNoCurtain can resume the same
			// work after the screen is hidden.
			if (!this.editMode)
			{
				this.savedSquad = null;
				this.editingSquad = null;
			}
			this.editMode = false;
			this.showCurtain = true;
			// Dropping the constructor switches RebuildHelicopterList and the modification menu
			// back to view-mode behaviour until a Prepare method creates a new one.
			this.squadConstructor = null;
			this.FilterPanel.SetInteractable(true);
			this.FilterPanel.OnNationClicked -= this.NationClicked;
			this.FilterPanel.OnGenerationClicked -= this.GenerationClicked;
		}

		/// <summary>
		/// Works on a copy made by SquadData.CreateCopy, so the stored squad stays unchanged until
		/// ReturnToSquadrons replaces it. The constructor gets 0 and -1 in place of a generation
		/// and nation.
		/// </summary>
		public void PrepareForEdit(SquadData squad, int gen = 0, int nationTeam = 0, ContentMenuBase toGetBack = null)
		{
			this.editMode = true;
			this.savedSquad = squad;
			this.savedGen = squad.Generation;
			this.savedNationTeam = squad.NationTeam;
			this.editingSquad = SquadData.CreateCopy(squad);
			this.menuToGetBack = toGetBack;
			this.squadConstructor = new SquadConstructor(this.editingSquad, 0, -1);
			this.FilterPanel.SetInteractable(true);
		}

		/// <summary>
		/// Starts from PlayerData.ProduceFreshSquad for the given generation. savedSquad is null,
		/// which makes HasUnsavedEdits report true and makes ReturnToSquadrons add the squad as
		/// new. The nation is handed to the constructor as the enum value minus one.
		/// </summary>
		public void PrepareForNewSquad(int gen = 0, EnhancedNationTeam nationTeam = EnhancedNationTeam.Unknown, ContentMenuBase toGetBack = null)
		{
			this.editMode = true;
			this.savedSquad = null;
			this.savedGen = gen;
			this.savedNationTeam = nationTeam;
			this.editingSquad = PlayerData.ProduceFreshSquad(gen);
			this.menuToGetBack = toGetBack;
			this.squadConstructor = new SquadConstructor(this.editingSquad, gen, (int)nationTeam - 1);
			this.FilterPanel.SetInteractable(true);
		}

		/// <summary>
		/// showCurtain is false, so the next OnEnable passes false to SwitchToSquadronEdit. Edit
		/// mode is restored only if a working squad survived OnDisable; otherwise the screen opens
		/// in view mode.
		/// </summary>
		public void ContinueSavedWithNoCurtain()
		{
			this.showCurtain = false;
			if (this.editingSquad != null)
			{
				this.editMode = true;
				this.squadConstructor = new SquadConstructor(this.editingSquad, 0, -1);
				this.FilterPanel.SetInteractable(true);
			}
		}

		/// <summary>
		/// Static entry point for progression changes; it does nothing when no instance exists or
		/// its GameObject is inactive.
		/// </summary>
		public static void RefreshProgression()
		{
			if (HangarMenuGUI.Instance != null && HangarMenuGUI.Instance.gameObject.activeSelf)
			{
				HangarMenuGUI.Instance.Refresh();
			}
		}

		/// <summary>
		/// Redraws the info panel from the viewing fields and re-evaluates list visibility. Both
		/// modes run the same two calls.
		/// </summary>
		public void Refresh()
		{
			if (this.editMode)
			{
				this.UpdateHelicopterInformation(this.viewingModel, this.viewingModification, this.viewingDoorGunnerVariant, this.viewingIRCM, this.viewingCamo);
				this.RebuildHelicopterList();
				return;
			}
			this.UpdateHelicopterInformation(this.viewingModel, this.viewingModification, this.viewingDoorGunnerVariant, this.viewingIRCM, this.viewingCamo);
			this.RebuildHelicopterList();
		}

		/// <summary>
		/// In edit mode, returns true for a brand new squad, or for an edited squad that differs
		/// from the saved one and is not itself in PlayerData.SquadList. Once the user has agreed
		/// to leave (proceedUnsaved), it returns false until OnEnable resets the flag. Outside edit
		/// mode it always returns false.
		/// </summary>
		public bool HasUnsavedEdits()
		{
			if (this.editMode)
			{
				if (this.proceedUnsaved)
				{
					return false;
				}
				if (this.savedSquad == null)
				{
					return true;
				}
				if (!SquadData.AreTheSame(this.savedSquad, this.editingSquad))
				{
					return !PlayerData.SquadList.Contains(this.editingSquad);
				}
			}
			return false;
		}

		/// <summary>
		/// Remembers the target menu and shows the popup. The popup's callback is replaced, so only
		/// this decision handler runs for its Yes and No buttons.
		/// </summary>
		public void DecideIfProceedTo(ContentMenuBase menuToGo)
		{
			this.proceedAfterQuestionUnsaved = menuToGo;
			this.UnsavedPopup.Root.SetActive(true);
			this.UnsavedPopup.Callback.RemoveAllListeners();
			this.UnsavedPopup.Callback.AddListener(new UnityAction<bool>(this.OnUnsavedProceedDecided));
		}

		private void OnUnsavedProceedDecided(bool decision)
		{
			if (decision)
			{
				// Set before opening the next menu so HasUnsavedEdits reports false from then on.
				this.proceedUnsaved = true;
				this.mainMenu.OpenMenu(this.proceedAfterQuestionUnsaved, true);
			}
			this.UnsavedPopup.Root.SetActive(false);
		}

		private void ScrollList(float dir)
		{
			// Each button press moves 10% of the scroll range, clamped to [0,1]; for example 0.95
			// + 0.1 gives 1.0 and 0.05 - 0.1 gives 0.
			this.helicopterListScroll.horizontalNormalizedPosition = Mathf.Clamp01(this.helicopterListScroll.horizontalNormalizedPosition + dir * 0.1f);
		}

		/// <summary>
		/// Waits one frame when inTime is zero, or inTime seconds otherwise, before reading the
		/// entry positions. It then scrolls to the entry for modelname, or to the far left if there
		/// is none.
		/// </summary>
		private IEnumerator CenterScrollTo(string modelname, float inTime = 0f)
		{
			if (inTime == 0f)
			{
				yield return null;
			}
			else
			{
				yield return new WaitForSeconds(inTime);
			}
			if (this.helicoptersInList.Exists((ListHelicopterGUI h) => h.GetHelicopterModel() == modelname))
			{
				this.helicopterListScroll.horizontalNormalizedPosition = this.helicoptersInList.Find((ListHelicopterGUI h) => h.GetHelicopterModel() == modelname).GetHorizontalValueInParent();
			}
			else
			{
				this.helicopterListScroll.horizontalNormalizedPosition = 0f;
			}
			yield break;
		}

		private void SquadCreationCancelled()
		{
			this.ReturnToSquadrons(false);
		}

		/// <summary>
		/// Marks consent to leave first, so no unsaved prompt follows. Saving needs withSave, a
		/// non-empty squad and a price within MaxPoints. For example, a price of 95 with 100 max
		/// points is saved, but 105 is not, and the screen is left either way.
		/// </summary>
		private void ReturnToSquadrons(bool withSave = false)
		{
			Debug.Log("return requested, withSave = " + withSave);
			this.proceedUnsaved = true;
			if (withSave && !this.editingSquad.IsEmpty)
			{
				float priceWithSoldiers = this.squadConstructor.GetSquad().GetPriceWithSoldiers();
				int maxPoints = this.squadConstructor.MaxPoints;
				if (priceWithSoldiers <= maxPoints)
				{
					if (this.savedSquad == null)
					{
						PlayerData.NewSquad(this.editingSquad);
					}
					else
					{
						PlayerData.ReplaceSquad(this.savedSquad, this.editingSquad);
					}
					// The saved squad becomes the player's current squad whether it was added or
					// replaced.
					PlayerData.SetCurrentSquad(this.editingSquad);
				}
			}
			if (this.menuToGetBack != null)
			{
				this.mainMenu.OpenMenu(this.menuToGetBack, true);
				return;
			}
			// With no menu to go back to, the filters are reset and the screen re-runs its disable
			// and enable steps. OnDisable has cleared editMode, so it comes back in view mode.
			this.FilterPanel.SetAllNations(true);
			this.FilterPanel.SetAllGenerations(true);
			this.OnDisable();
			this.OnEnable();
		}

		private void TrainingFlightRequested(bool fromBase = true)
		{
			// Flights only start from view mode. The training button passes true for fromBase and
			// the shooting button passes false.
			if (this.editMode)
			{
				return;
			}
			Debug.Log(string.Concat(new object[]
			{
				"Hangar TrainingFlightRequested fromBase = ",
				fromBase,
				" for ",
				this.viewingModel,
				".",
				this.viewingModification
			}));
			this.mainMenu.LaunchTrainingFlight(fromBase, this.viewingModel, this.viewingModification, this.viewingDoorGunnerVariant, this.viewingIRCM, this.viewingCamo);
		}

		/// <summary>
		/// Both setup callbacks redraw the list and squad info so new generation or nation limits
		/// take effect.
		/// </summary>
		public void SquadSetupDone()
		{
			if (this.editMode)
			{
				this.RebuildHelicopterList();
				this.RefreshSquadronInfo();
			}
		}

		public void SquadSetupChanged()
		{
			if (this.editMode)
			{
				Debug.Log("squad setup changed, rebuilding list");
				this.RebuildHelicopterList();
				this.RefreshSquadronInfo();
			}
		}

		public void SquadronSetupEditRequested()
		{
			Debug.Log("SquadronSetupEditRequested");
			// No cancel callback is passed, unlike the new-squad setup in OnEnable.
			this.squadSetupMenu.ShowSetup(ref this.squadConstructor, new SquadSetupGUI.ActionDone(this.SquadSetupDone), new SquadSetupGUI.ActionDone(this.SquadSetupChanged), null);
		}

		public void CreateNewSquadronRequested()
		{
			Debug.Log("SquadronSetupEditRequested");
			// This starts a new squad with no generation and an unknown nation team. It then
			// re-runs OnDisable and OnEnable so the screen switches into edit layout without being
			// toggled.
			this.OnDisable();
			this.PrepareForNewSquad(0, EnhancedNationTeam.Unknown, null);
			this.OnEnable();
		}

		/// <summary>
		/// Runs once per component. It creates one hidden entry per helicopter from the cached
		/// list, and RebuildHelicopterList later decides which entries are visible.
		/// </summary>
		private void PrepareHelicopterList()
		{
			if (this.prepared)
			{
				Debug.Log("PrepareHelicopterList - already prepared");
				return;
			}
			Debug.Log("PrepareHelicopterList");
			this.ClearChildren(this.helicopterList);
			if (this.helicoptersInList != null)
			{
				this.helicoptersInList.Clear();
			}
			else
			{
				this.helicoptersInList = new List<ListHelicopterGUI>();
			}
			foreach (EnhancedHelicopterInfo hi in this.GetListOfHelicopters())
			{
				this.AddHelicopterPrefab(hi, this.helicoptersInList);
			}
			this.prepared = true;
		}

		private void AddHelicopterPrefab(EnhancedHelicopterInfo hi, List<ListHelicopterGUI> prefabList)
		{
			ListHelicopterGUI listEntry = this.helicopterPrefab.Spawn(this.helicopterList).GetComponent<ListHelicopterGUI>();
			listEntry.SetupHelicopterVisuals(hi, new ListHelicopterGUI.WhenHelicopterSelected(this.WhenListHelicopterSelected));
			prefabList.Add(listEntry);
			// Entries start hidden so nothing appears before visibility rules are applied.
			listEntry.gameObject.SetActive(false);
		}

		private void RebuildHelicopterList()
		{
			// In edit mode the squad constructor decides which models are possible and affordable.
			// The filter panel then only mirrors its limits.
			if (this.squadConstructor != null)
			{
				this.helicoptersInList.ForEach(delegate(ListHelicopterGUI p)
				{
					string helicopterModel = p.GetHelicopterModel();
					// Research is offered only when ProgressManager allows buying and the game is
					// not in offline play.
					bool canResearch = JEMSingletonBehaviour<ProgressManager>.Instance.CanBuyHelicopter(helicopterModel) && !JEMSingletonBehaviour<PhotonLauncher>.Instance.IsOfflinePlay;
					bool isOpen = JEMSingletonBehaviour<ProgressManager>.Instance.IsHelicopterOpen(helicopterModel);
					if (this.squadConstructor.IsHelicopterPossible(helicopterModel) && (isOpen || canResearch))
					{
						p.gameObject.SetActive(true);
						// An entry the player can research is shown as researchable and marked
						// unaffordable, so it can't be mistaken for a usable pick.
						if (canResearch)
						{
							p.SetupResearchable(true);
							p.SetupAffordable(false);
							return;
						}
						p.SetupResearchable(false);
						p.SetupAffordable(this.squadConstructor.IsHelicopterAffordable(helicopterModel));
						return;
					}
					else
					{
						p.gameObject.SetActive(false);
					}
				});
				// With Generation 0 no generation is marked. Nations are marked from
				// NationRestriction, so an empty restriction leaves none marked.
				this.FilterPanel.SetAllGenerations(false);
				if (this.squadConstructor.Generation > 0)
				{
					this.FilterPanel.SetGeneration(this.squadConstructor.Generation, true);
				}
				this.FilterPanel.SetAllNations(false);
				this.squadConstructor.NationRestriction.ForEach(delegate(int n)
				{
					this.FilterPanel.SetNation(n, true);
				});
				return;
			}
			// In view mode the filter panel drives visibility, and every entry is shown as
			// affordable because no budget applies.
			List<int> allowedNations = this.FilterPanel.GetActiveNations();
			List<int> allowedGenerations = this.FilterPanel.GetActiveGenerations();
			this.helicoptersInList.ForEach(delegate(ListHelicopterGUI heliGui)
			{
				bool canResearch = JEMSingletonBehaviour<ProgressManager>.Instance.CanBuyHelicopter(heliGui.GetHelicopterModel()) && !JEMSingletonBehaviour<PhotonLauncher>.Instance.IsOfflinePlay;
				bool isOpen = JEMSingletonBehaviour<ProgressManager>.Instance.IsHelicopterOpen(heliGui.GetHelicopterModel());
				// SetupResearchable is only updated for entries that pass the filter; hidden
				// entries keep their previous researchable state.
				bool isAllowed = SquadConstructor.HelicopterAllowed(heliGui.heli, allowedGenerations, allowedNations);
				heliGui.gameObject.SetActive(isAllowed && (isOpen || canResearch));
				heliGui.SetupAffordable(true);
				if (isAllowed)
				{
					if (canResearch)
					{
						heliGui.SetupResearchable(canResearch);
						return;
					}
					heliGui.SetupResearchable(false);
				}
			});
		}

		public void WhenListHelicopterSelected(EnhancedHelicopterInfo helicopter)
		{
			Debug.Log("clicked on " + helicopter.name);
			// While online, clicking a locked model only opens the research popup. In offline play
			// locked models can be viewed.
			if (!JEMSingletonBehaviour<ProgressManager>.Instance.IsHelicopterOpen(helicopter.name) && !JEMSingletonBehaviour<PhotonLauncher>.Instance.IsOfflinePlay)
			{
				this.ShowModelResearchPopup(helicopter.name);
				return;
			}
			if (this.editMode)
			{
				// Clicking the model that is already being tried adds it to the squad and selects
				// it there.
				if (this.squadConstructor.GetCurrentHelicopterModel() == helicopter.name)
				{
					this.squadConstructor.AddHelicopterToSquad();
					this.RebuildHelicopterList();
					SquadData.HelicopterData currentHelicopter = this.squadConstructor.GetCurrentHelicopter();
					this.WhenSquadHelicopterSelected(currentHelicopter);
					return;
				}
				this.viewingModel = helicopter.name;
				this.viewingModification = 1;
				// A model being tried starts with modification 1 and door gunner variant 1 when it
				// has door gunner options, otherwise 0. Flares start on only if the model has a
				// flare option, the squad's generation is above 2 and flares are researched. Camo
				// comes from the stored per-model preference.
				this.viewingDoorGunnerVariant = ((helicopter.GetAmountOfDoorGunnerOptions() > 0) ? 1 : 0);
				this.viewingIRCM = (helicopter.HasFlaresOption() && this.squadConstructor.GetSquad().Generation > 2 && JEMSingletonBehaviour<ProgressManager>.Instance.IsFlareOpen(this.viewingModel));
				this.viewingCamo = GameSettings.GetPreferedCamo(this.viewingModel);
				this.squadConstructor.LetsTryHelicopter(helicopter.name, this.viewingModification, this.viewingDoorGunnerVariant, this.viewingIRCM, this.viewingCamo);
				this.RebuildHelicoptersInSquad(this.squadConstructor.GetSquad());
				this.RefreshSquadronInfo();
				this.helicoptersInList.ForEach(delegate(ListHelicopterGUI h)
				{
					h.EnableCurrent(helicopter, this.squadConstructor.IsCurrentHelicopterPotentiallyAffordable());
				});
				this.UpdateHelicopterInformation(this.viewingModel, this.viewingModification, this.viewingDoorGunnerVariant, this.viewingIRCM, this.viewingCamo);
				this.UpdateHangarModel();
				return;
			}
			// In view mode the defaults are applied only when the model changes, so clicking the
			// viewed model again keeps its chosen loadout. The flare check uses the helicopter's
			// first generation instead of the squad's.
			if (helicopter.name != this.viewingModel)
			{
				this.viewingModel = helicopter.name;
				this.viewingModification = 1;
				this.viewingDoorGunnerVariant = ((helicopter.GetAmountOfDoorGunnerOptions() > 0) ? 1 : 0);
				this.viewingIRCM = (helicopter.HasFlaresOption() && helicopter.Generations[0] > 2 && JEMSingletonBehaviour<ProgressManager>.Instance.IsFlareOpen(this.viewingModel));
				this.viewingCamo = GameSettings.GetPreferedCamo(this.viewingModel);
			}
			this.helicoptersInList.ForEach(delegate(ListHelicopterGUI h)
			{
				h.EnableCurrent(helicopter, false);
			});
			this.UpdateHelicopterInformation(this.viewingModel, this.viewingModification, this.viewingDoorGunnerVariant, this.viewingIRCM, this.viewingCamo);
			this.UpdateHangarModel();
		}

		private void UpdateHangarModel()
		{
			HangarHUD.Ref.LoadModel(this.viewingModel, this.viewingModification, this.viewingDoorGunnerVariant, this.viewingIRCM, this.viewingCamo);
		}

		/// <summary>
		/// Loads the model with a camo that is not stored in viewingCamo, so a later
		/// UpdateHangarModel returns to the selected camo.
		/// </summary>
		private void UpdateHangarPaint(int camoNum)
		{
			HangarHUD.Ref.LoadModel(this.viewingModel, this.viewingModification, this.viewingDoorGunnerVariant, this.viewingIRCM, camoNum);
		}

		/// <summary>
		/// Built once and cached in preparedList. Hidden helicopters are included only in the
		/// editor or when IsCurrentSteamIdBelongsToDev returns true.
		/// </summary>
		private List<EnhancedHelicopterInfo> GetListOfHelicopters()
		{
			if (this.preparedList != null)
			{
				return this.preparedList;
			}
			List<EnhancedHelicopterInfo> list = new List<EnhancedHelicopterInfo>();
			foreach (GameObject helicopterObject in HelicopterLoader.HelicopterCollection.Helicopters)
			{
				EnhancedHelicopterInfo helicopterInfo = helicopterObject.GetComponent<EnhancedHelicopterInfo>();
				if (helicopterInfo.IsHidden())
				{
					if (Application.isEditor || PhotonStarter.Ref.IsCurrentSteamIdBelongsToDev())
					{
						list.Add(helicopterInfo);
					}
				}
				else
				{
					list.Add(helicopterInfo);
				}
			}
			// Within one nation the order is by manufacturer, then by first generation, then by
			// year, all ascending. Manufacturer value 0 sorts after every other manufacturer. For
			// example, manufacturers 0 and 2 put the 2 first, and the same manufacturer with first
			// generations 1 and 2 puts generation 1 first.
			list.Sort(delegate(EnhancedHelicopterInfo hA, EnhancedHelicopterInfo hB)
			{
				if (hA.Nation == hB.Nation)
				{
					int manufacturerA = (int)hA.Manufacturer;
					int manufacturerB = (int)hB.Manufacturer;
					if (manufacturerA == manufacturerB)
					{
						int generationA = hA.Generations.First<int>();
						int generationB = hB.Generations.First<int>();
						if (generationA == generationB)
						{
							if (hA.Year == hB.Year)
							{
								return 0;
							}
							if (!(hA.Year < hB.Year))
							{
								return 1;
							}
							return -1;
						}
						else
						{
							if (generationA >= generationB)
							{
								return 1;
							}
							return -1;
						}
					}
					else if (manufacturerA == 0)
					{
						return 1;
					}
					else if (manufacturerB == 0)
					{
						return -1;
					}
					else
					{
						if (manufacturerA >= manufacturerB)
						{
							return 1;
						}
						return -1;
					}
				}
				// When nations differ, only hA's nation is checked: the enum's default value sorts
				// before the other, and any other value makes hA compare greater.
				if (hA.Nation != default(CombatHelicopters.Common.EnhancedNation))
				{
					return 1;
				}
				return -1;
			});
			this.preparedList = list;
			return this.preparedList;
		}

		/// <summary>
		/// Rebuilds the squad panel from scratch. An "add" placeholder is spawned only while the
		/// squad has fewer than 3 helicopters and the helicopter being tried may fit the budget.
		/// For example, 2 helicopters and an affordable try gives a placeholder, and 3 gives none.
		/// </summary>
		private void RebuildHelicoptersInSquad(SquadData squad)
		{
			this.ClearChildren(this.squadronList.transform);
			this.helicoptersInSquad.Clear();
			foreach (SquadData.HelicopterData heli in squad.Helicopters)
			{
				this.helicoptersInSquad.Add(this.NewSquadHelicopterGUI(squad, heli));
			}
			if (squad.Helicopters.Count < 3 && this.squadConstructor.IsCurrentHelicopterPotentiallyAffordable())
			{
				this.addHelicopter = this.prefabPossibleHelicopter.Spawn(this.squadronList.transform).transform;
				return;
			}
			if (this.addHelicopter != null)
			{
				global::UnityEngine.Object.Destroy(this.addHelicopter.gameObject);
			}
			this.addHelicopter = null;
		}

		private SquadronHelicopterGUI NewSquadHelicopterGUI(SquadData squad, SquadData.HelicopterData heli)
		{
			SquadronHelicopterGUI squadronEntry = this.prefabSquadronHelicopter.Spawn(this.squadronList.transform).GetComponent<SquadronHelicopterGUI>();
			squadronEntry.SetupHelicopterVisuals(squad, heli, new SquadronHelicopterGUI.WhenHelicopterSelected(this.WhenSquadHelicopterSelected), null, null);
			return squadronEntry;
		}

		public void WhenSquadHelicopterSelected(SquadData.HelicopterData heli)
		{
			// In edit mode, switches the constructor's current helicopter to this squad member
			// when it is trying a different model, using modification 1, door gunner 0, no flares
			// and camo 0 as arguments. The viewing fields below still copy the member's own
			// loadout.
			if (this.editMode && this.squadConstructor.GetCurrentHelicopterModel() != heli.Model)
			{
				this.squadConstructor.LetsTryHelicopter(heli.Model, 1, 0, false, 0);
			}
			this.RebuildHelicoptersInSquad(this.squadConstructor.GetSquad());
			this.RefreshSquadronInfo();
			// Deselects all visible list entries, because the selection now lives in the squad
			// panel.
			this.helicoptersInList.ForEach(delegate(ListHelicopterGUI h)
			{
				if (h.gameObject.activeSelf)
				{
					h.Disable();
				}
			});
			this.helicoptersInSquad.ForEach(delegate(SquadronHelicopterGUI h)
			{
				h.EnableSelectedIcon(heli);
				h.EnableDeleteButton(heli, new SquadronHelicopterGUI.WhenHelicopterDelete(this.WhenSquadHelicopterDelete));
			});
			this.viewingModel = heli.Model;
			this.viewingModification = heli.Armament;
			this.viewingDoorGunnerVariant = heli.DoorGunnerVariant;
			this.viewingIRCM = heli.Flares;
			this.viewingCamo = heli.CamoNum;
			this.UpdateHelicopterInformation(heli);
			this.UpdateHangarModel();
		}

		/// <summary>
		/// Bound to the placeholder's button in RefreshSquadronInfo. It only acts while a
		/// helicopter is being tried.
		/// </summary>
		public void WhenCurrentHelicopterAdd()
		{
			if (this.squadConstructor.IsTryingHelicopter())
			{
				this.squadConstructor.AddHelicopterToSquad();
				this.RebuildHelicopterList();
				SquadData.HelicopterData currentHelicopter = this.squadConstructor.GetCurrentHelicopter();
				this.WhenSquadHelicopterSelected(currentHelicopter);
			}
		}

		public void WhenSquadHelicopterDelete(SquadData.HelicopterData heli)
		{
			// Deletion is by model name, and any try is dropped. A remaining member is then picked
			// at random; with none left, the info panel is cleared and the hangar model unloaded.
			this.squadConstructor.DeleteHelicopterFromSquad(heli.Model);
			this.squadConstructor.LetsNotTryAnything();
			this.RebuildHelicopterList();
			if (this.squadConstructor.GetSquadHelicopterList().Count > 0)
			{
				SquadData.HelicopterData squadHelicopter = this.squadConstructor.GetSquadHelicopterList().Random<SquadData.HelicopterData>();
				this.WhenSquadHelicopterSelected(squadHelicopter);
				return;
			}
			this.RebuildHelicoptersInSquad(this.squadConstructor.GetSquad());
			this.RefreshSquadronInfo();
			this.ClearHelicopterInformation();
			HangarHUD.Ref.UnloadModel();
		}

		public void UpdateHelicopterInformation(SquadData.HelicopterData heli)
		{
			this.UpdateHelicopterInformation(heli.Model, heli.Armament, heli.DoorGunnerVariant, heli.Flares, heli.CamoNum);
		}

		/// <summary>
		/// Re-activates the modification menu, which ClearHelicopterInformation hides.
		/// squadConstructor is passed as it stands, so it is null in view mode.
		/// </summary>
		public void UpdateHelicopterInformation(string model, int armament, int doorGunner = 0, bool ircm = false, int camo = 0)
		{
			this.modificationMenu.gameObject.SetActive(true);
			this.modificationMenu.UpdateInfo(model, armament, this.squadConstructor, doorGunner, ircm, camo);
			this.heliName.text = GameData.GetHelicopterName(model, armament);
		}

		public void ClearHelicopterInformation()
		{
			this.modificationMenu.gameObject.SetActive(false);
			this.heliName.text = "";
		}

		/// <summary>
		/// While online, a locked modification opens the research popup and leaves the selection
		/// unchanged.
		/// </summary>
		public void WhenModificationSelected(int modId)
		{
			if (!JEMSingletonBehaviour<PhotonLauncher>.Instance.IsOfflinePlay && !JEMSingletonBehaviour<ProgressManager>.Instance.IsModificationOpen(this.viewingModel, modId))
			{
				this.ShowModificationResearchPopup(this.viewingModel, modId);
				return;
			}
			this.viewingModification = modId;
			// In edit mode with a helicopter being tried, the change goes to the constructor. If
			// that helicopter is already a squad member, WhenSquadHelicopterSelected redraws
			// everything; otherwise the squad panel, list highlight, info and model are refreshed
			// here.
			if (this.editMode && this.squadConstructor.IsTryingHelicopter())
			{
				this.squadConstructor.LetsTryModification(modId, false);
				if (this.squadConstructor.IsCurrentHelicopterFromSquad())
				{
					this.WhenSquadHelicopterSelected(this.squadConstructor.GetCurrentHelicopter());
					return;
				}
				this.RebuildHelicoptersInSquad(this.squadConstructor.GetSquad());
				this.RefreshSquadronInfo();
				this.helicoptersInList.ForEach(delegate(ListHelicopterGUI h)
				{
					h.EnableCurrent(this.squadConstructor.GetCurrentHelicopter().GetHelicopterInfo(), this.squadConstructor.IsCurrentHelicopterPotentiallyAffordable());
				});
				this.UpdateHelicopterInformation(this.squadConstructor.GetCurrentHelicopter());
				this.UpdateHangarModel();
				return;
			}
			// Outside edit mode, or when nothing is being tried, the change is only a preview of
			// the viewing fields.
			this.UpdateHelicopterInformation(this.viewingModel, this.viewingModification, this.viewingDoorGunnerVariant, this.viewingIRCM, this.viewingCamo);
			this.UpdateHangarModel();
		}

		/// <summary>
		/// Follows the same gate and update path as WhenModificationSelected, for the door gunner
		/// variant.
		/// </summary>
		public void WhenDoorGunnerSelected(int variant)
		{
			if (!JEMSingletonBehaviour<PhotonLauncher>.Instance.IsOfflinePlay && !JEMSingletonBehaviour<ProgressManager>.Instance.IsDoorGunnerOpen(this.viewingModel, variant))
			{
				this.ShowGunnerResearchPopup(this.viewingModel, variant);
				return;
			}
			this.viewingDoorGunnerVariant = variant;
			if (this.editMode && this.squadConstructor.IsTryingHelicopter())
			{
				this.squadConstructor.LetsTryDoorGunnerVariant(this.viewingDoorGunnerVariant, false);
				if (this.squadConstructor.IsCurrentHelicopterFromSquad())
				{
					this.WhenSquadHelicopterSelected(this.squadConstructor.GetCurrentHelicopter());
					return;
				}
				this.RebuildHelicoptersInSquad(this.squadConstructor.GetSquad());
				this.RefreshSquadronInfo();
				this.helicoptersInList.ForEach(delegate(ListHelicopterGUI h)
				{
					h.EnableCurrent(this.squadConstructor.GetCurrentHelicopter().GetHelicopterInfo(), this.squadConstructor.IsCurrentHelicopterPotentiallyAffordable());
				});
				this.UpdateHelicopterInformation(this.squadConstructor.GetCurrentHelicopter());
				this.UpdateHangarModel();
				return;
			}
			this.UpdateHelicopterInformation(this.viewingModel, this.viewingModification, this.viewingDoorGunnerVariant, this.viewingIRCM, this.viewingCamo);
			this.UpdateHangarModel();
		}

		public void WhenIRCMStateSelected(bool val)
		{
			// Only switching flares on is gated behind research; switching them off is always
			// allowed.
			if (val && !JEMSingletonBehaviour<PhotonLauncher>.Instance.IsOfflinePlay && !JEMSingletonBehaviour<ProgressManager>.Instance.IsFlareOpen(this.viewingModel))
			{
				this.ShowFlareResearchPopup(this.viewingModel);
				return;
			}
			this.viewingIRCM = val;
			if (this.editMode && this.squadConstructor.IsTryingHelicopter())
			{
				this.squadConstructor.LetsTryFlareState(this.viewingIRCM);
				if (this.squadConstructor.IsCurrentHelicopterFromSquad())
				{
					this.WhenSquadHelicopterSelected(this.squadConstructor.GetCurrentHelicopter());
					return;
				}
				this.RebuildHelicoptersInSquad(this.squadConstructor.GetSquad());
				this.RefreshSquadronInfo();
				this.helicoptersInList.ForEach(delegate(ListHelicopterGUI h)
				{
					h.EnableCurrent(this.squadConstructor.GetCurrentHelicopter().GetHelicopterInfo(), this.squadConstructor.IsCurrentHelicopterPotentiallyAffordable());
				});
				this.UpdateHelicopterInformation(this.squadConstructor.GetCurrentHelicopter());
				this.UpdateHangarModel();
				return;
			}
			this.UpdateHelicopterInformation(this.viewingModel, this.viewingModification, this.viewingDoorGunnerVariant, this.viewingIRCM, this.viewingCamo);
			this.UpdateHangarModel();
		}

		/// <summary>
		/// Camo has no research gate, and the chosen camo is stored as the model's preference in
		/// every path.
		/// </summary>
		public void WhenCamoSelected(int camo)
		{
			this.viewingCamo = camo;
			if (this.editMode && this.squadConstructor.IsTryingHelicopter())
			{
				this.squadConstructor.LetsTryCamoVariant(camo);
				if (this.squadConstructor.IsCurrentHelicopterFromSquad())
				{
					SquadData.HelicopterData currentHelicopter = this.squadConstructor.GetCurrentHelicopter();
					this.WhenSquadHelicopterSelected(currentHelicopter);
				}
				else
				{
					this.UpdateHelicopterInformation(this.squadConstructor.GetCurrentHelicopter());
					this.UpdateHangarModel();
				}
			}
			else
			{
				this.UpdateHelicopterInformation(this.viewingModel, this.viewingModification, this.viewingDoorGunnerVariant, this.viewingIRCM, this.viewingCamo);
				this.UpdateHangarModel();
			}
			GameSettings.SavePreferedCamo(this.viewingModel, this.viewingCamo);
		}

		/// <summary>
		/// Temporary paint preview that leaves viewingCamo and the saved preference unchanged.
		/// </summary>
		public void WhenCamoJustPaint(int camoNum)
		{
			this.UpdateHangarPaint(camoNum);
		}

		/// <summary>
		/// Soldier changes apply only to a helicopter being tried in edit mode, and the squad view
		/// is redrawn through WhenSquadHelicopterSelected.
		/// </summary>
		public void WhenSoldierAdd(int type, int amount)
		{
			if (this.editMode && this.squadConstructor.IsTryingHelicopter())
			{
				this.squadConstructor.LetsAddAnotherSoldier(type, amount);
				SquadData.HelicopterData currentHelicopter = this.squadConstructor.GetCurrentHelicopter();
				this.WhenSquadHelicopterSelected(currentHelicopter);
			}
		}

		public void WhenSoldierRemove(int type, int amount)
		{
			if (this.editMode && this.squadConstructor.IsTryingHelicopter())
			{
				this.squadConstructor.LetsRemoveSoldier(type, amount);
				SquadData.HelicopterData currentHelicopter = this.squadConstructor.GetCurrentHelicopter();
				this.WhenSquadHelicopterSelected(currentHelicopter);
			}
		}

		/// <summary>
		/// Shows the name, points used against MaxPoints, the respawn bonus, the placeholder's
		/// label and action, and the generation and nation icons.
		/// </summary>
		private void RefreshSquadronInfo()
		{
			this.squadronName.text = this.squadConstructor.GetSquadName().ToUpper();
			float priceWithSoldiers = this.squadConstructor.GetSquad().GetPriceWithSoldiers();
			float maxPoints = this.squadConstructor.MaxPoints;
			this.squadronCost.text = string.Format(HUD.Localization.Get("Lobby.Constructor.SquadPanel.SquadPointsFull", null), priceWithSoldiers, maxPoints);
			bool isWithinBudget = priceWithSoldiers <= maxPoints;
			this.squadronCost.color = (isWithinBudget ? this.ColorPriceGood : this.ColorPriceBad);
			// Saving is blocked while the squad is over budget, which matches the price check in
			// ReturnToSquadrons.
			this.returnButton.interactable = isWithinBudget;
			// The bar width scales with the share of points used. For example, a 300-pixel frame
			// with 60 of 100 points gives 180 pixels, and an over-budget squad gets a bar wider
			// than the frame.
			this.squadronCostPercent.GetComponent<LayoutElement>().preferredWidth = this.maximumSquadronCost.rect.width * priceWithSoldiers / maxPoints;
			float pointUtilization = this.squadConstructor.GetSquad().GetPointUtilization();
			// BIG_BONUS_REPAIR_LIMIT is tested first, so a utilization below both limits gets the
			// big bonus text.
			if (pointUtilization < SquadData.BIG_BONUS_REPAIR_LIMIT)
			{
				this.squadronBonus.text = HUD.Localization.Get("Lobby.Constructor.SquadPanel.RespawnBigBonus", null);
			}
			else if (pointUtilization < SquadData.BONUS_REPAIR_LIMIT)
			{
				this.squadronBonus.text = HUD.Localization.Get("Lobby.Constructor.SquadPanel.RespawnBonus", null);
			}
			else
			{
				this.squadronBonus.text = "";
			}
			if (this.addHelicopter != null)
			{
				this.addHelicopter.Find("Button").Find("Text").GetComponent<global::UnityEngine.UI.Text>().text = string.Format(HUD.Localization.Get("Lobby.Constructor.SquadHelicopter.Add", null), HUD.Localization.Get("Helicopter.Name." + this.squadConstructor.GetCurrentHelicopterModel(), null), this.squadConstructor.GetCurrentHelicopterPrice());
				// Listeners are cleared before one is added, because this runs on every refresh
				// and the placeholder can be reused.
				this.addHelicopter.Find("Button").GetComponent<Button>().onClick.RemoveAllListeners();
				this.addHelicopter.Find("Button").GetComponent<Button>().onClick.AddListener(delegate()
				{
					this.WhenCurrentHelicopterAdd();
				});
			}
			for (int i = 0; i < this.squadGeneration.Length; i++)
			{
				// Icon i stands for generation i + 1, so generation 0 shows no icon.
				if (this.squadConstructor.Generation == i + 1)
				{
					this.squadGeneration[i].SetActive(true);
				}
				else
				{
					this.squadGeneration[i].SetActive(false);
				}
			}
			for (int j = 0; j < this.squadNationIcon.Length; j++)
			{
				// A nation icon shows only when the squad is limited to exactly one nation and
				// that nation's index matches.
				this.squadNationIcon[j].SetActive(this.squadConstructor.NationRestriction.Count == 1 && this.squadConstructor.NationRestriction.Contains(j));
			}
		}

		/// <summary>
		/// In edit mode with an empty squad, the click sets the constructor's starting nation and
		/// clears the try and the displayed helicopter. RebuildHelicopterList then re-marks the
		/// panel's nations from NationRestriction. In view mode the click only toggles the filter
		/// and refreshes the list.
		/// </summary>
		private void NationClicked(int nation, bool wasActive)
		{
			if (this.IgnoreFilterPanelEvents)
			{
				return;
			}
			if (this.squadConstructor != null)
			{
				this.squadConstructor.SetInitialNation(nation);
				this.squadConstructor.LetsNotTryAnything();
				this.FilterPanel.SetNation(nation, !wasActive);
				this.RebuildHelicopterList();
				this.helicoptersInList.ForEach(delegate(ListHelicopterGUI h)
				{
					h.Disable();
				});
				this.RebuildHelicoptersInSquad(this.squadConstructor.GetSquad());
				this.RefreshSquadronInfo();
				this.ClearHelicopterInformation();
				HangarHUD.Ref.UnloadModel();
				return;
			}
			this.FilterPanel.SetNation(nation, !wasActive);
			this.RebuildHelicopterList();
		}

		/// <summary>
		/// Generation clicks follow the same two paths as NationClicked, through
		/// SetInitialGeneration.
		/// </summary>
		private void GenerationClicked(int generation, bool wasActive)
		{
			if (this.IgnoreFilterPanelEvents)
			{
				return;
			}
			if (this.squadConstructor != null)
			{
				this.squadConstructor.SetInitialGeneration(generation);
				this.squadConstructor.LetsNotTryAnything();
				this.FilterPanel.SetGeneration(generation, !wasActive);
				this.RebuildHelicopterList();
				this.helicoptersInList.ForEach(delegate(ListHelicopterGUI h)
				{
					h.Disable();
				});
				this.RebuildHelicoptersInSquad(this.squadConstructor.GetSquad());
				this.RefreshSquadronInfo();
				this.ClearHelicopterInformation();
				HangarHUD.Ref.UnloadModel();
				return;
			}
			this.FilterPanel.SetGeneration(generation, !wasActive);
			this.RebuildHelicopterList();
		}

		/// <summary>
		/// Stores the helicopter's progress id for the confirmation handler and fills in the price
		/// and a localized header. The shared popup's callback is replaced, so only this purchase
		/// is confirmed.
		/// </summary>
		private void ShowModelResearchPopup(string model)
		{
			this.LastBuyModelId = JEMSingletonBehaviour<ProgressManager>.Instance.GetHelicopterId(model);
			this.ResearchPopup.PriceLabel.text = JEMSingletonBehaviour<ProgressManager>.Instance.GetHelicopterPrice(this.LastBuyModelId).ToString();
			this.ResearchPopup.HeaderLabel.text = string.Format(HUD.Localization.Get("HelicoptersTree.Popup.Confirmation.Helicopter", null), HUD.Localization.Get(string.Format("Helicopter.Name.{0}", GameData.GetHelicopterName(model, 0)), null));
			this.ResearchPopup.Root.SetActive(true);
			this.ResearchPopup.Callback.RemoveAllListeners();
			this.ResearchPopup.Callback.AddListener(new UnityAction<bool>(this.OnModelConfirmation));
		}

		/// <summary>
		/// Buying goes through PhotonStarter.Ref.BuyProgressItem. The stored id is reset to 0 and
		/// the popup hidden whether or not the user confirmed.
		/// </summary>
		private void OnModelConfirmation(bool letsResearch)
		{
			if (letsResearch)
			{
				PhotonStarter.Ref.BuyProgressItem(this.LastBuyModelId);
			}
			this.LastBuyModelId = 0;
			this.ResearchPopup.Root.SetActive(false);
		}

		/// <summary>
		/// Same flow as the model popup, keyed by model and modification index. The header shows
		/// the index.
		/// </summary>
		private void ShowModificationResearchPopup(string model, int modificationIndex)
		{
			this.LastBuyModificationId = JEMSingletonBehaviour<ProgressManager>.Instance.GetModificationID(model, modificationIndex);
			this.ResearchPopup.PriceLabel.text = JEMSingletonBehaviour<ProgressManager>.Instance.GetModificationPrice(model, modificationIndex).ToString();
			this.ResearchPopup.HeaderLabel.text = string.Format(HUD.Localization.Get("HelicoptersTree.Popup.Confirmation.Modification", null), modificationIndex);
			this.ResearchPopup.Root.SetActive(true);
			this.ResearchPopup.Callback.RemoveAllListeners();
			this.ResearchPopup.Callback.AddListener(new UnityAction<bool>(this.OnModificationConfirmation));
		}

		private void OnModificationConfirmation(bool letsResearch)
		{
			if (letsResearch)
			{
				PhotonStarter.Ref.BuyProgressItem(this.LastBuyModificationId);
			}
			this.LastBuyModificationId = 0;
			this.ResearchPopup.Root.SetActive(false);
		}

		/// <summary>
		/// The flare price is looked up by the flare id instead of by model.
		/// </summary>
		private void ShowFlareResearchPopup(string model)
		{
			this.LastFlareId = JEMSingletonBehaviour<ProgressManager>.Instance.GetFlareID(model);
			this.ResearchPopup.PriceLabel.text = JEMSingletonBehaviour<ProgressManager>.Instance.GetFlarePrice(this.LastFlareId).ToString();
			this.ResearchPopup.HeaderLabel.text = string.Format(HUD.Localization.Get("HelicoptersTree.Popup.Confirmation.Flares", null));
			this.ResearchPopup.Root.SetActive(true);
			this.ResearchPopup.Callback.RemoveAllListeners();
			this.ResearchPopup.Callback.AddListener(new UnityAction<bool>(this.OnFlareConfirmation));
		}

		private void OnFlareConfirmation(bool letsResearch)
		{
			if (letsResearch)
			{
				PhotonStarter.Ref.BuyProgressItem(this.LastFlareId);
			}
			this.LastFlareId = 0;
			this.ResearchPopup.Root.SetActive(false);
		}

		/// <summary>
		/// Same flow as the modification popup, for a door gunner variant.
		/// </summary>
		private void ShowGunnerResearchPopup(string model, int gunnerIndex)
		{
			this.LastGunnerId = JEMSingletonBehaviour<ProgressManager>.Instance.GetDoorgunnerID(model, gunnerIndex);
			this.ResearchPopup.PriceLabel.text = JEMSingletonBehaviour<ProgressManager>.Instance.GetDoorgunnerPrice(model, gunnerIndex).ToString();
			this.ResearchPopup.HeaderLabel.text = string.Format(HUD.Localization.Get("HelicoptersTree.Popup.Confirmation.Doorgunner", null), gunnerIndex);
			this.ResearchPopup.Root.SetActive(true);
			this.ResearchPopup.Callback.RemoveAllListeners();
			this.ResearchPopup.Callback.AddListener(new UnityAction<bool>(this.OnGunnerConfirmation));
		}

		private void OnGunnerConfirmation(bool letsResearch)
		{
			if (letsResearch)
			{
				PhotonStarter.Ref.BuyProgressItem(this.LastGunnerId);
			}
			this.LastGunnerId = 0;
			this.ResearchPopup.Root.SetActive(false);
		}

		public MainMenuGUI mainMenu;

		public global::UnityEngine.UI.Text heliName;

		public HelicopterModificationGUI modificationMenu;

		public Transform helicopterList;

		public GameObject helicopterPrefab;

		public Button scrollLeft;

		public Button scrollRight;

		public global::UnityEngine.UI.ScrollRect helicopterListScroll;

		public GameObject squadronList;

		public GameObject prefabSquadronHelicopter;

		public GameObject prefabPossibleHelicopter;

		public GameObject createNewSquadronPanel;

		public Button createNewSquadronButton;

		public GameObject squadronNamePanel;

		public global::UnityEngine.UI.Text squadronName;

		public Button squadronChangeName;

		public GameObject[] squadGeneration;

		public GameObject[] squadNationIcon;

		public global::UnityEngine.UI.Text squadronCost;

		public RectTransform squadronCostPercent;

		public RectTransform maximumSquadronCost;

		public global::UnityEngine.UI.Text squadronBonus;

		public SquadSetupGUI squadSetupMenu;

		public GameObject returnPanel;

		public Button returnButton;

		public Button cancelButton;

		public Popup UnsavedPopup;

		public Popup ResearchPopup;

		public GameObject trainingFlightMenu;

		public Button trainingFlight;

		public Button shootingFlightButton;

		public RectTransform FilterPanelBase;

		public GameObject FilterPanelPrefab;

		/// <summary>
		/// Backing field for the lazily created FilterPanel property.
		/// </summary>
		private FilterPanelController _FilterPanel;

		/// <summary>
		/// Set in Start and read only by RefreshProgression.
		/// </summary>
		private static HangarMenuGUI Instance;

		/// <summary>
		/// True once the user has chosen to leave, so HasUnsavedEdits stays false until OnEnable
		/// resets it.
		/// </summary>
		private bool proceedUnsaved;

		/// <summary>
		/// Set by the Prepare methods and ContinueSavedWithNoCurtain, and cleared by OnDisable. It
		/// picks the layout and behaviour on the next OnEnable.
		/// </summary>
		private bool editMode;

		/// <summary>
		/// The stored squad being edited; null when building a new one.
		/// </summary>
		private SquadData savedSquad;

		private int savedGen;

		private EnhancedNationTeam savedNationTeam;

		/// <summary>
		/// Working copy that the constructor edits; it is saved only through ReturnToSquadrons.
		/// </summary>
		private SquadData editingSquad;

		/// <summary>
		/// Non-null exactly when an edit session has been prepared; many methods use it to tell
		/// edit mode from view mode.
		/// </summary>
		private SquadConstructor squadConstructor;

		/// <summary>
		/// Menu reopened after ReturnToSquadrons; when null the hangar resets itself in place.
		/// </summary>
		private ContentMenuBase menuToGetBack;

		private ContentMenuBase proceedAfterQuestionUnsaved;

		/// <summary>
		/// Passed to the aerodrome camera in OnEnable and reset to true in OnDisable.
		/// </summary>
		private bool showCurtain = true;

		private bool prepared;

		private List<ListHelicopterGUI> helicoptersInList;

		/// <summary>
		/// The viewing fields hold the loadout shown in the info panel and hangar model, and are
		/// what TrainingFlightRequested launches with.
		/// </summary>
		private string viewingModel = "";

		private int viewingModification = 1;

		private int viewingDoorGunnerVariant;

		private bool viewingIRCM;

		private int viewingCamo;

		private List<SquadronHelicopterGUI> helicoptersInSquad = new List<SquadronHelicopterGUI>();

		/// <summary>
		/// Cache filled by GetListOfHelicopters and never rebuilt afterwards.
		/// </summary>
		private List<EnhancedHelicopterInfo> preparedList;

		/// <summary>
		/// The squad panel's "add helicopter" placeholder, or null when none is shown.
		/// </summary>
		private Transform addHelicopter;

		[SerializeField]
		private Color ColorPriceGood = Color.white;

		[SerializeField]
		private Color ColorPriceBad = Color.red;

		/// <summary>
		/// Progress ids kept between opening a research popup and its confirmation. Each is reset
		/// to 0 after the answer.
		/// </summary>
		private int LastBuyModelId;

		private int LastBuyModificationId;

		private int LastFlareId;

		private int LastGunnerId;
	}
}
