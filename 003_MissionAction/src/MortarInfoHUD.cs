/*
 * Shows a mortar's owner name and its localized state with an ammo count. SetMortar binds the
 * mortar, subscribes to its visible-state changes and redraws. State changes that arrive while the
 * object is inactive only set a dirty flag, which OnEnable applies. While the mortar shoots or
 * reloads, the text polls itself every UpdateCooldownIfShooting seconds. OnDisable unsubscribes
 * and drops the mortar.
 */
using System.Collections;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;
using Time = UnityEngine.Time;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using System;
using CombatHelicopters.HUD;

public class MortarInfoHUD : ModernBehaviour {
    
    [SerializeField] GUILocalizeText NameText;
    [SerializeField] GUILocalizeText StateText;

    /// <summary>
    /// Longer names keep their first length minus 3 characters plus "...". For example, a
    /// 20-character name becomes 12 characters plus "...", 15 in total.
    /// </summary>
    [SerializeField] int MaximumNicknameLength = 15;
    [SerializeField] float UpdateCooldownIfShooting = 0.2f;

    MortarState Mortar;
    bool StateDirty;

    void OnEnable() {
        if(StateDirty) {
            UpdateState();
        }
    }	
	
	void OnDisable() {
		if(Mortar != null) {
			Mortar.OnVisibleStateChanged -= StateChanged;
            Mortar = null;
		}
	}

    public void SetMortar(MortarState mortarState) {
        // Rebinding the same mortar skips resubscription, but the state is still redrawn.
        if(Mortar != mortarState)
		{
			if(Mortar != null) {
				Mortar.OnVisibleStateChanged -= StateChanged;
			}

            Mortar = mortarState;

            Mortar.OnVisibleStateChanged += StateChanged;
            UpdateName();
        }
        
        UpdateState();
    }

    void UpdateName() {
        string nickname = Mortar.Mortar.OwnerName;
        if(nickname.Length > MaximumNicknameLength) {
            nickname = nickname.Substring(0, MaximumNicknameLength-3) + "...";
        }
		NameText.UpdateParams(nickname);
    }

    void UpdateState() {
		// The localization key is this prefix plus a suffix per state. Shooting maps to "Shoot"
		// and Reloading to "Reload", and any other value logs and uses "Unknown".
		string localize = "Combat.Mortars.State.";
        switch(Mortar.VisibleState) {
        case MortarState.State.Unknown:
			localize += "Unknown";
		break;
		case MortarState.State.Taken:
			localize += "Taken";
		break;
		case MortarState.State.Ready:
			localize += "Ready";
		break;
		case MortarState.State.DeadZone:
			localize += "DeadZone";
		break;
		case MortarState.State.TooFar:
			localize += "TooFar";
		break;
		case MortarState.State.Obstacle:
			localize += "Obstacle";
		break;
		case MortarState.State.Shooting:
			localize += "Shoot";
		break;
		case MortarState.State.Reloading:
			localize += "Reload";
		break;
        case MortarState.State.OutOfReach:
            localize += "OutOfReach";
        break;
        case MortarState.State.Inactive:
            localize += "Inactive";
        break;
		default:
			Debug.LogError("Unsupported mortar state " + Mortar.VisibleState + " in localization");
			localize += "Unknown";
		break;
        }

        int ammo = Mortar.Mortar.Ammo;
        // While the real state is Shooting, one is added to the shown ammo; for example, Ammo 4
        // displays as 5.
        if(Mortar.RealState == MortarState.State.Shooting) {
            ++ammo;
        }

		StateText.UpdateParams(ammo,
            Localization.Get(localize)
        );

        StateDirty = false;
        // The coroutine calls UpdateState again after the cooldown, so polling continues until
        // neither flag is set.
        if(Mortar.Mortar.IsShooting || Mortar.Mortar.IsReloading) {
            StartCoroutine(InvokeUpdateState());
        }
    }
    
    IEnumerator InvokeUpdateState() {
        yield return new WaitForSeconds(UpdateCooldownIfShooting);
        UpdateState();
    }

    void StateChanged(MortarState.State state) {
        // activeSelf reads only this object's own flag, not its parents'.
        if(gameObject.activeSelf) {
			UpdateState();
		} else {
            StateDirty = true;
        }
    }
}
