/*
 * Lets the local player follow remote helicopters of their own team with the camera.
 * StartSpectating sets the spectating flag and picks a helicopter. ChooseNextHeli and
 * ChoosePreviousHeli walk the current list of remote helicopters as a ring from the current one
 * and attach the camera to the first teammate found. While enabled, it listens on the shared
 * CameraController for the followed model's death and moves on to the next helicopter.
 */
using CombatHelicopters;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.Photon;
using UnityEngine;


public class SpectatorManager : ModernBehaviour
{
    private PhotonRemoteHelicopter Current;
    /// <summary>
    /// The starting point for ChooseNextHeli when there is no current helicopter; only
    /// ChooseNextHeli updates it.
    /// </summary>
    private int CurrentIndex;

    public bool IsSpectating { get; private set; }

    public CameraController CameraController => PhotonHelicopterBase.CameraController;

    /// <summary>
    /// The subscription lasts only while this component is enabled, so death handling runs only
    /// then.
    /// </summary>
    private void OnEnable()
    {
        CameraController.OnFollowingModelDead += ModelDead;
    }

    private void OnDisable()
    {
        CameraController.OnFollowingModelDead -= ModelDead;
    }

    [ContextMenu("StartSpectating")]
    public void StartSpectating()
    {
        IsSpectating = true;
        Current = null;
        
        ChooseNextHeli();
    }

    [ContextMenu("StopSpectating")]
    public void StopSpectating()
    {
        Current = null;
        IsSpectating = false;
    }

    [ContextMenu("ChooseNextHeli")]
    public void ChooseNextHeli()
    {
        if (!IsSpectating)
        {
            Debug.LogError("Can't choose next heli - not spectating");
            return;
        }

        // The list is rebuilt from the dictionary on every call, so an index means something only
        // within this call.
        var heliList = new System.Collections.Generic.List<PhotonRemoteHelicopter>(PhotonStarter.Ref.GetRemoteHelicopters().Values);
        var heliCount = heliList.Count;
        
        if (heliCount > 0)
        {
            // With no current helicopter, the search starts from the remembered index clamped to
            // the list. Otherwise it starts from the current helicopter's index, or 0 if that
            // helicopter has left the list, because FindIndex returns -1.
            int start = Current == null
                ? Mathf.Min(heliCount - 1, CurrentIndex)
                : Mathf.Max(0, heliList.FindIndex((a) => a == Current));

            // The start helicopter is kept as a fallback when it is a teammate, so with only one
            // teammate the selection stays on it.
            if(heliList[start].GetTeam() == PlayerData.CurrentTeam)
            {
                Current = heliList[start];
            }
            
            // Example: teams [own, other, own] with the current one at 0 check index 1 (skipped),
            // then 2 (chosen), and the loop ends before wrapping back to 0.
            var next = (start + 1) % heliCount;
            
            while (next != start)
            {
                var remoteHeli = heliList[next];
                if (remoteHeli.GetTeam() == PlayerData.CurrentTeam)
                {
                    CurrentIndex = next;
                    Current = remoteHeli;
                    break;
                }

                next = (next + 1) % heliCount;
            }
        }

        // A dead or missing selection leaves the camera where it is and only logs.
        if (Current != null && !Current.IsDead())
        {
            Current.AttachCameraToHelicopter();
        }
        else
        {
            Debug.Log("Can't find any helicopter for spectating");
        }
    }

    [ContextMenu("ChoosePreviousHeli")]
    public void ChoosePreviousHeli()
    {
        if (!IsSpectating)
        {
            Debug.LogError("Can't choose prev heli - not spectating");
            return;
        }
        
        var heliList = new System.Collections.Generic.List<PhotonRemoteHelicopter>(PhotonStarter.Ref.GetRemoteHelicopters().Values);
        var heliCount = heliList.Count;
        
        if (heliCount > 0)
        {
            // With no current helicopter the search starts at 0, not at CurrentIndex, and this
            // method leaves CurrentIndex unchanged.
            int start = Current == null
                ? 0
                : Mathf.Max(0, heliList.FindIndex((a) => a == Current));

            if(heliList[start].GetTeam() == PlayerData.CurrentTeam)
            {
                Current = heliList[start];
            }

            // Walks backwards with wrap-around; adding heliCount keeps the modulo non-negative, so
            // start 0 of 3 gives 2.
            var next = (start - 1 + heliCount) % heliCount;
            
            while (next != start)
            {
                var remoteHeli = heliList[next];
                if (remoteHeli.GetTeam() == PlayerData.CurrentTeam)
                {
                    Current = remoteHeli;
                    break;
                }

                next = (next - 1 + heliCount) % heliCount;
            }
        }

        if (Current != null)
        {
            Current.AttachCameraToHelicopter();
        }
        else
        {
            Debug.Log("Can't find any helicopter for spectating");
        }
    }

    /// <summary>
    /// Called by the camera when the followed model dies; it does nothing when not spectating.
    /// </summary>
    private void ModelDead()
    {
        if (IsSpectating)
        {
            ChooseNextHeli();
        }
    }
}
