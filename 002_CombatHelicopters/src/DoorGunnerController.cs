/*
 * Drives a helicopter's door gun positions, each a DoorGunnerPosition that reads its yaw and pitch
 * limits from child transforms, spawns gun prefabs in its slots and turns its Shooter toward a
 * wanted local rotation every frame. Once the owner helicopter arrives through PostOwnerReceived,
 * the controller keeps only the gunners that initialized and registers their particle guns with
 * WeaponRegistry, retrying each failure once after a second. In Manual mode the local player's
 * camera aim points the gunners and Shoot fires them. In Auto mode the local copy searches the
 * battlefield every 0.3 seconds, gives the nearest reachable targets to free gunners and sends
 * each choice over Photon. Remote copies aim from the last received control angles and take auto
 * targets from those network messages, so both sides run the same FollowTarget and UpdateShooters
 * loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.Photon;
using ExitGames.Client.Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

// Token: 0x020000FA RID: 250
public class DoorGunnerController : ArmamentController
{
    // Token: 0x1700008E RID: 142
    // (get) Token: 0x06000B9E RID: 2974 RVA: 0x000504AF File Offset: 0x0004E6AF
    public override bool CanShootNow
    {
        get
        {
            // True only in Manual mode on a copy that holds a local helicopter with enough
            // soldiers aboard; remote copies have no localHelicopter, so this is false for them.
            return this.mode == DoorGunnerController.ControlState.Manual && this.IsLocalyOperational();
        }
    }

    // Token: 0x06000B9F RID: 2975 RVA: 0x000504C4 File Offset: 0x0004E6C4
    protected override void PostAwake()
    {        
    }

    // Token: 0x06000BA0 RID: 2976 RVA: 0x000504C8 File Offset: 0x0004E6C8
    protected override void PostOwnerReceived(GameObject own)
    {
        // Target and Update skip their work while modelBeh is null, so little happens before this
        // runs.
        this.modelBeh = own.GetComponent<ModelBehaviour>();
        if (!this.modelBeh.IsRemote())
        {
            // Only the local copy keeps the helicopter reference; IsLocalyOperational treats its
            // absence as not operational.
            this.localHelicopter = own.GetComponent<PhotonLocalHelicopter>();
        }
        // The armament number decides which gunners exist: Initialize disables any gunner whose
        // onlyInArmament list is non-empty and does not contain this number.
        int armamentNum = own.GetComponent<PhotonHelicopterBase>().GetArmamentNum();
        // Cleared first so a second owner assignment rebuilds the list instead of appending
        // duplicates.
        this.WorkingGunners.Clear();
        if (this.gunners != null)
        {
            foreach (DoorGunnerController.DoorGunnerPosition doorGunnerPosition in this.gunners)
            {
                doorGunnerPosition.Initialize(armamentNum);
                if (doorGunnerPosition.IsInitialized)
                {
                    this.WorkingGunners.Add(doorGunnerPosition);
                }
            }
        }
        // Gunners whose guns could not be registered are collected here and then retried, each in
        // its own coroutine.
        List<DoorGunnerController.DoorGunnerPosition> failedGunners = new List<DoorGunnerController.DoorGunnerPosition>();
        foreach (DoorGunnerController.DoorGunnerPosition gunner in this.WorkingGunners)
        {
            if (!gunner.ReceiveGunOwner(this.ownerGameObjectId, own))
            {
                failedGunners.Add(gunner);
            }
        }
        if (failedGunners.Count > 0)
        {
            foreach (DoorGunnerController.DoorGunnerPosition gunner in failedGunners)
            {
                // Each retry waits one second and tries once more; a second failure is only
                // logged.
                base.StartCoroutine(this.RetryOwnerForGunner(this.ownerGameObjectId, own, gunner));
            }
        }
    }

    // Token: 0x06000BA1 RID: 2977 RVA: 0x000505D0 File Offset: 0x0004E7D0
    public override Vector3 DirectionVector()
    {
        // In Manual mode the direction comes from the last camera aim that a gunner accepted in
        // Target; otherwise it is the helicopter's own forward axis.
        if (this.mode == DoorGunnerController.ControlState.Manual)
        {
            return this.desiredWorldDirection;
        }
        return base.transform.forward;
    }

    // Token: 0x06000BA2 RID: 2978 RVA: 0x000505ED File Offset: 0x0004E7ED
    public virtual Vector3 GetPosition()
    {
        // Pairs with DirectionVector: the root position of the last gunner that accepted the aim,
        // or the helicopter position outside Manual mode.
        if (this.mode == DoorGunnerController.ControlState.Manual)
        {
            return this.lastGunnerPosition;
        }
        return base.transform.position;
    }

    // Token: 0x06000BA3 RID: 2979 RVA: 0x0005060A File Offset: 0x0004E80A
    public override void ChangeMode()
    {
        // Manual goes to Auto, Auto goes to Manual, and Hold also leads to Auto. Only entering
        // Manual drops auto targets, so no gunner keeps a target from the search while the player
        // aims.
        switch (this.mode)
        {
            case DoorGunnerController.ControlState.Manual:
                this.mode = DoorGunnerController.ControlState.Auto;
                return;
            case DoorGunnerController.ControlState.Auto:
                this.mode = DoorGunnerController.ControlState.Manual;
                this.DropAutoTargets();
                return;
            case DoorGunnerController.ControlState.Hold:
                this.mode = DoorGunnerController.ControlState.Auto;
                return;
            default:
                Debug.LogErrorFormat("Unsupported mode change from {0}", new object[]
                {
                    this.mode
                });
                return;
        }
    }

    // Token: 0x06000BA4 RID: 2980 RVA: 0x0005064A File Offset: 0x0004E84A
    public void ChangeToManual()
    {
        // Already being Manual means there is nothing to drop, so the early return also avoids
        // sending a drop message on every call.
        if (this.mode == DoorGunnerController.ControlState.Manual)
        {
            return;
        }
        this.mode = DoorGunnerController.ControlState.Manual;
        this.DropAutoTargets();
    }

    // Token: 0x06000BA5 RID: 2981 RVA: 0x0005066F File Offset: 0x0004E86F
    public void ChangeToAuto()
    {
        // Both paths end in Auto. No targets are dropped, and the next search in Update fills any
        // free gunners.
        if (this.mode == DoorGunnerController.ControlState.Manual)
        {
            this.mode = DoorGunnerController.ControlState.Auto;
            return;
        }
        this.mode = DoorGunnerController.ControlState.Auto;
    }
    
    // Token: 0x06000BA6 RID: 2982 RVA: 0x00050683 File Offset: 0x0004E883
    public DoorGunnerController.ControlState GetMode()
    {
        return this.mode;
    }

    // Token: 0x06000BA7 RID: 2983 RVA: 0x0005068B File Offset: 0x0004E88B
    private IEnumerator RetryOwnerForGunner(int ownId, GameObject own, DoorGunnerController.DoorGunnerPosition gunner)
    {
        // Gives the owner and gun registration one second before the single retry.
        yield return new WaitForSeconds(1f);
        // own may have been destroyed during the wait; Unity's overloaded null check catches that
        // case as well.
        if (own != null && gunner != null && !gunner.ReceiveGunOwner(ownId, own))
        {
            Debug.LogError("RetryOwnerForGunner failed to put owner " + own.name + " on gunner " + gunner.gunnerRoot.name);
        }
        yield break;
    }

    // Token: 0x06000BA8 RID: 2984 RVA: 0x000506A4 File Offset: 0x0004E8A4
    public override void Target()
    {
        // There is nothing to aim without gunners, or before PostOwnerReceived has set modelBeh.
        if (this.WorkingGunners == null || this.WorkingGunners.Count == 0)
        {
            return;
        }
        if (this.modelBeh == null)
        {
            return;
        }
        if (this.modelBeh.IsRemote())
        {
            // Remote copies rebuild the aim from the owner's last control: specialX is used as
            // pitch and specialY as yaw, combined with this helicopter's current roll.
            HeliControl lastControl = this.modelBeh.GetLastControl();
            float specialX = lastControl.specialX;
            float specialY = lastControl.specialY;
            // Both angles at zero is treated as no aim data, so the gunners keep their last
            // pointing.
            if (specialX == 0f && specialY == 0f)
            {
                return;
            }
            // This is a unit direction, not a point, so it goes to the single-argument overload
            // that takes a world forward vector.
            Vector3 pointingAt = Quaternion.Euler(specialX, specialY, base.transform.eulerAngles.z) * Vector3.forward;
            foreach (DoorGunnerController.DoorGunnerPosition doorGunnerPosition in this.WorkingGunners)
            {
                doorGunnerPosition.CheckAnglesAndPoint(pointingAt);
            }
            return;
        }
        else
        {
            // Locally only Manual mode follows the camera; in Auto, FollowTarget points the
            // gunners.
            if (this.mode != DoorGunnerController.ControlState.Manual)
            {
                return;
            }
            bool anyGunnerAccepted = false;
            using (List<DoorGunnerController.DoorGunnerPosition>.Enumerator enumerator = this.WorkingGunners.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Quaternion aimRotation;
                    // The two-argument overload treats CameraAim.Aim as a world point and returns
                    // the world rotation from the gunner root toward it.
                    if (enumerator.Current.CheckAnglesAndPoint(CameraAim.Aim, out aimRotation))
                    {
                        anyGunnerAccepted = true;
                        // When several gunners accept the aim, the last one in list order sets all
                        // four values. Pitch is wrapped, so 350 becomes -10 and
                        // GetTargettingAngles gets a signed angle.
                        float pitch = DoorGunnerController.CircleAngle(aimRotation.eulerAngles.x);
                        float yaw = aimRotation.eulerAngles.y;
                        this.desiredAngles[0] = pitch;
                        this.desiredAngles[1] = yaw;
                        this.desiredWorldDirection = aimRotation * Vector3.forward;
                        this.lastGunnerPosition = enumerator.Current.gunnerRoot.position;
                    }
                }
            }
            if (anyGunnerAccepted)
            {
                return;
            }

            // No gunner could reach the aim, so the angles reset to zero and the direction and
            // position fall back to the helicopter's own.
            this.desiredAngles[0] = 0f;
            this.desiredAngles[1] = 0f;
            this.desiredWorldDirection = base.transform.forward;
            this.lastGunnerPosition = base.transform.position;
            return;
        }
    }

    // Token: 0x06000BA9 RID: 2985 RVA: 0x0005084C File Offset: 0x0004EA4C
    public override bool HasSpecialTargetting()
    {
        // Target fills the angles returned by GetTargettingAngles only in Manual mode, so special
        // targeting is reported only then.
        return this.mode == DoorGunnerController.ControlState.Manual;
    }

    // Token: 0x06000BAA RID: 2986 RVA: 0x00050857 File Offset: 0x0004EA57
    public override float[] GetTargettingAngles()
    {
        // Returns the field itself, not a copy: index 0 is pitch and index 1 is yaw, and each
        // accepted aim in Target overwrites both.
        return this.desiredAngles;
    }

    // Token: 0x06000BAB RID: 2987 RVA: 0x0005085F File Offset: 0x0004EA5F
    public void Update()
    {
        // If gunners exist then update their shooters and find new targets for AI
        if ((this.WorkingGunners != null) && (this.WorkingGunners.Count > 0) && (this.modelBeh != null))
        {
            // Every copy, local or remote, advances targets and turret rotation each frame.
            for (int i = 0; i < this.WorkingGunners.Count; i++)
            {
                this.WorkingGunners[i].FollowTarget(Time.deltaTime, 0);
                this.WorkingGunners[i].UpdateShooters();
            }
            // Only the local copy in Auto mode searches, at most once per timeSearchInterval (0.3
            // s) and only while enough soldiers are aboard; remote copies get their targets
            // through ReceiveTargetFromNetwork.
            if (!this.modelBeh.IsRemote() && 
                this.mode == DoorGunnerController.ControlState.Auto && 
                Time.time > this.timeToFindTargets &&
                this.IsLocalyOperational())
            {
                // The next search time is set before the search, so the interval holds even when
                // the search returns early.
                this.timeToFindTargets = Time.time + this.timeSearchInterval;
                this.LetsFindSomeTargets();
            }
        }        
    }

    // Token: 0x06000BAC RID: 2988 RVA: 0x000508A0 File Offset: 0x0004EAA0
    private void LetsFindSomeTargets()
    {
        // Gunners that hold a target resend it on every search, which keeps remote copies told of
        // the current assignment. The search itself runs only if at least one gunner is free.
        bool anyGunnerFree = false;
        for (int i = 0, n = this.WorkingGunners.Count; i < n; i++)
        {
            DoorGunnerController.DoorGunnerPosition doorGunnerPosition = this.WorkingGunners[i];
            if (!doorGunnerPosition.HasTarget())
            {
                anyGunnerFree = true;
            }
            else
            {
                this.SendTargetToNetwork(doorGunnerPosition.GetTarget(), i);
            }
        }
        if (!anyGunnerFree)
        {
            return;
        }
        // The enemy team is chosen from this helicopter's team: TeamA yields the value 2 cast to
        // EnhancedNationTeam, and any other team yields 1.
        int enemyTeam = (this.modelBeh.GetTeam() != EnhancedNationTeam.TeamA) ? 1 : 2;
        List<PossibleTarget> candidates = new List<PossibleTarget>();
        float soldierDetectDistance = 50f;
        List<WarriorController> soldiersSpottedOrInRange = Battlefield.GetSoldiersSpottedOrInRange((EnhancedNationTeam)enemyTeam, 
            base.transform.position, 
            DoorGunnerController.targetSearchRange, 
            DoorGunnerController.soldierSpottedRange);
        // Random thinning by distance: a soldier is kept with chance 0.2 + 0.5 * (d - 50) / 350,
        // with d raised to at least 50. That gives 0.2 at 50 m or closer, 0.45 at 225 m and 0.7 at
        // 400 m. A new roll is made on every search.
        soldiersSpottedOrInRange.RemoveAll((WarriorController c) => 
            {
                float t = Mathf.Max(soldierDetectDistance, Vector3.Distance(base.transform.position, c.GetCenterPosition()));
                return UnityEngine.Random.Range(0f, 1f) > 0.2f + 
                    0.5f * (t - soldierDetectDistance) / (DoorGunnerController.soldierSpottedRange - soldierDetectDistance);
            });
        float mortarDetectDistance = 100f;
        List<DynamicTurret> dynamicTurretsInRange = Battlefield.GetDynamicTurretsInRange((EnhancedNationTeam)enemyTeam, 
            base.transform.position, 
            DoorGunnerController.targetSearchRange);
        // A turret is kept with chance 1 - 0.8 * (d - 50) / 170, with d raised to at least 100.
        // That gives about 0.76 at 100 m and 0.2 at 220 m.
        dynamicTurretsInRange.RemoveAll((DynamicTurret c) => 
            {
                float t = Mathf.Max(mortarDetectDistance, Vector3.Distance(base.transform.position, c.GetCenterPosition()));
                return UnityEngine.Random.Range(0f, 1f) > 1f - 
                    0.8f * (t - soldierDetectDistance) / (DoorGunnerController.targetSearchRange - soldierDetectDistance);
            });
        // Soldier positions are not thinned; every one returned within 400 m becomes a candidate.
        List<SoldierPosition> positionsInRange = Battlefield.GetPositionsInRange((EnhancedNationTeam)enemyTeam, 
            base.transform.position, 
            DoorGunnerController.soldierSpottedRange);
        candidates.AddRange(soldiersSpottedOrInRange.ConvertAll<PossibleTarget>((Converter<WarriorController, PossibleTarget>)((WarriorController t) => t)));
        candidates.AddRange(dynamicTurretsInRange.ConvertAll<PossibleTarget>((Converter<DynamicTurret, PossibleTarget>)((DynamicTurret t) => t)));
        candidates.AddRange(positionsInRange.ConvertAll<PossibleTarget>((Converter<SoldierPosition, PossibleTarget>)((SoldierPosition t) => t)));
        // Sorted by ascending distance from the helicopter, so nearer candidates are offered to
        // free gunners first.
        candidates.Sort((PossibleTarget t1, PossibleTarget t2) => Vector3.Distance(base.transform.position, t1.GetCenterPosition()).CompareTo(Vector3.Distance(base.transform.position, t2.GetCenterPosition())));
        foreach (PossibleTarget possibleTarget in candidates)
        {
            // Each target goes to at most one free gunner (break). busyGunners counts the gunners that are
            // busy or just took this target.
            int busyGunners = 0;
            for (int j = 0, m = this.WorkingGunners.Count; j < m; j++)
            {
                DoorGunnerController.DoorGunnerPosition gunner = this.WorkingGunners[j];
                if (gunner.HasTarget())
                {
                    busyGunners++;
                }
                else if (gunner.CanShootTarget(possibleTarget))
                {
                    // CanShootTarget has already stored the target and started pointing; the
                    // message tells remote copies to do the same for gunner index j.
                    busyGunners++;
                    this.SendTargetToNetwork(possibleTarget, j);
                    break;
                }
            }
            // Every gunner is now busy, so the remaining candidates are skipped. Example with two
            // gunners, one already busy: the first reachable candidate brings busyGunners to 2 and
            // ends the search.
            if (busyGunners == this.WorkingGunners.Count)
            {
                return;
            }
        }
    }

    // Token: 0x06000BAD RID: 2989 RVA: 0x00050B50 File Offset: 0x0004ED50
    private bool IsLocalyOperational()
    {
        // localHelicopter is only assigned on the local copy, so remote copies are never
        // operational here; locally the soldier count must reach minimumSoldiersForOperation.
        return this.localHelicopter != null && this.localHelicopter.GetCurrentSoldierAmount() >= this.minimumSoldiersForOperation;
    }

    // Token: 0x06000BAE RID: 2990 RVA: 0x00050B6E File Offset: 0x0004ED6E
    private void DropAutoTargets()
    {
        // Clears every gunner's target and stops its fire.
        foreach (DoorGunnerController.DoorGunnerPosition doorGunnerPosition in this.WorkingGunners)
        {
            doorGunnerPosition.DropTarget();
        }
        // Only the local copy broadcasts; a remote copy gets here from
        // ReceiveDropTargetsFromNetwork, so a received drop is not sent back.
        if (!this.modelBeh.IsRemote())
        {
            this.SendDropTargetsToNetwork();
        }
    }

    // Token: 0x06000BAF RID: 2991 RVA: 0x00050BAC File Offset: 0x0004EDAC
    private void SendDropTargetsToNetwork()
    {
        Hashtable hashtable = new Hashtable();
        // The key "d" alone marks a drop message; its value is never read, and
        // ReceiveMessageFromNetwork checks for it before "g".
        hashtable.Add("d", 0);
        PhotonStarter.Ref.SendDoorGunnerMessage(hashtable);
    }

    // Token: 0x06000BB0 RID: 2992 RVA: 0x00050BD8 File Offset: 0x0004EDD8
    private void SendTargetToNetwork(PossibleTarget targ, int gunnerId)
    {
        Hashtable hashtable = new Hashtable();
        // The index refers to WorkingGunners, so sender and receiver must have filtered the same
        // gunners for it to name the same position.
        hashtable.Add("g", gunnerId);
        // One target key is added, chosen by type. A target of any other type yields a message
        // with only "g", which the receiver ignores because it resolves no target.
        if (targ is SoldierPosition)
        {
            hashtable.Add("sp", ((SoldierPosition)targ).GetPosition());
        }
        else if (targ is WarriorController)
        {
            hashtable.Add("w", ((WarriorController)targ).id);
        }
        else if (targ is DynamicTurret)
        {
            hashtable.Add("dt", ((DynamicTurret)targ).ID());
        }
        PhotonStarter.Ref.SendDoorGunnerMessage(hashtable);
    }

    // Token: 0x06000BB1 RID: 2993 RVA: 0x00050C75 File Offset: 0x0004EE75
    public void ReceiveMessageFromNetwork(Hashtable mes)
    {
        // A message that carries "d" is handled as a drop even if it also holds "g".
        if (mes.ContainsKey("d"))
        {
            this.ReceiveDropTargetsFromNetwork(mes);
            return;
        }
        if (mes.ContainsKey("g"))
        {
            this.ReceiveTargetFromNetwork(mes);
        }
    }

    // Token: 0x06000BB2 RID: 2994 RVA: 0x00050C9F File Offset: 0x0004EE9F
    public void ReceiveDropTargetsFromNetwork(Hashtable mes)
    {
        // The message contents are not needed; DropAutoTargets clears every gunner.
        this.DropAutoTargets();
    }

    // Token: 0x06000BB3 RID: 2995 RVA: 0x00050CA8 File Offset: 0x0004EEA8
    public void ReceiveTargetFromNetwork(Hashtable mes)
    {
        if (!mes.ContainsKey("g"))
        {
            return;
        }
        int gunnerId = (int)mes["g"];
        // Targets are looked up through Battlefield: soldier positions by their position, warriors
        // by id, and turrets by the value stored under "dt".
        PossibleTarget possibleTarget = null;
        if (mes.ContainsKey("sp"))
        {
            possibleTarget = Battlefield.GetSoldierPosition((Vector3)mes["sp"]);
        }
        else if (mes.ContainsKey("w"))
        {
            possibleTarget = Battlefield.GetWarrior((int)mes["w"]);
        }
        else if (mes.ContainsKey("dt"))
        {
            possibleTarget = Battlefield.GetDynamicTurret((Vector3)mes["dt"]);
        }
        // When Battlefield resolves nothing, the message is ignored.
        if (possibleTarget == null)
        {
            return;
        }
        // Indices at or beyond the list length are ignored.
        if (gunnerId < this.WorkingGunners.Count)
        {
            // CanShootTarget assigns the target only if it lies within this copy's angle limits
            // and no obstacle blocks it, so a remote copy can refuse a target the sender accepted.
            this.WorkingGunners[gunnerId].CanShootTarget(possibleTarget);
        }
    }

    // Token: 0x06000BB4 RID: 2996 RVA: 0x00050D64 File Offset: 0x0004EF64
    public override bool Shoot()
    {
        // Remote copies try to fire every gunner whenever Shoot is called, whatever their mode.
        // Locally only Manual mode fires through here, while Auto gunners fire from FollowTarget.
        // Each gunner fires only if it is on its aim and not parked at identity.
        if (this.WorkingGunners != null)
        {
            if (this.modelBeh.IsRemote())
            {
                foreach (DoorGunnerController.DoorGunnerPosition doorGunnerPosition in this.WorkingGunners)
                {
                    doorGunnerPosition.TryToShoot(0);
                }
            }
            else if (this.mode == DoorGunnerController.ControlState.Manual)
            {
                foreach (DoorGunnerController.DoorGunnerPosition gunner in this.WorkingGunners)
                {
                    gunner.TryToShoot(0);
                }
            }
        }
        // Always reports success, even when no gunner fired.
        return true;
    }

    // Token: 0x06000BB5 RID: 2997 RVA: 0x00050E30 File Offset: 0x0004F030
    public static float CircleAngle(float a)
    {
        // Maps Unity's 0 to 360 euler range to signed angles: 270 becomes -90, 181 becomes -179,
        // and 180 stays 180.
        if (a > 180f)
        {
            a -= 360f;
        }
        return a;
    }

    // Token: 0x06000BB7 RID: 2999 RVA: 0x00050E5A File Offset: 0x0004F05A
    protected override int GetShortnameIndex(string shortName)
    {
        // A linear search over GameData.GunShortNames; the first exact match wins, and -1 means no
        // match was found.
        for (int i = 0; i < GameData.GunShortNames.Length; i++)
        {
            if (GameData.GunShortNames[i] == shortName)
            {
                return i;
            }
        }
        return -1;
    }

    // Token: 0x04000A8E RID: 2702
    public int minimumSoldiersForOperation;

    public int doorGunnerVariant = 1;

    /// <summary>
    /// Positions are configured in the inspector. Only those that pass Initialize in
    /// PostOwnerReceived are copied into WorkingGunners, and network messages use the indices of
    /// that list.
    /// </summary>
    public DoorGunnerController.DoorGunnerPosition[] gunners;

    // Token: 0x04000A90 RID: 2704
    public const float targetSearchRange = 220f;

    // Token: 0x04000A91 RID: 2705
    public const float soldierSpottedRange = 400f;

    // Token: 0x04000A92 RID: 2706
    public const float positionSearchRange = 400f;

    // Token: 0x04000A93 RID: 2707
    public const float targetFollowRange = 500f;

    // Token: 0x04000A94 RID: 2708
    public const float intervalLinecastCheck = 1f;

    // Token: 0x04000A96 RID: 2710
    private DoorGunnerController.ControlState mode = DoorGunnerController.ControlState.Auto;

    // Token: 0x04000A97 RID: 2711
    private ModelBehaviour modelBeh;

    // Token: 0x04000A98 RID: 2712
    private List<DoorGunnerController.DoorGunnerPosition> WorkingGunners = new List<DoorGunnerController.DoorGunnerPosition>();

    // Token: 0x04000A99 RID: 2713
    private PhotonLocalHelicopter localHelicopter;

    // Token: 0x04000A9A RID: 2714
    private Vector3 lastGunnerPosition = Vector3.zero;

    // Token: 0x04000A9B RID: 2715
    private Vector3 desiredWorldDirection = Vector3.zero;

    // Token: 0x04000A9C RID: 2716
    private float timeToFindTargets;

    // Token: 0x04000A9D RID: 2717
    private float[] desiredAngles = new float[2];

    // Token: 0x04000A9E RID: 2718
    private float timeSearchInterval = 0.3f;

    // Token: 0x020000FB RID: 251
    public enum ControlState
    {
        // Token: 0x04000AA1 RID: 2721
        Manual,
        // Token: 0x04000AA2 RID: 2722
        Hold,
        // Token: 0x04000AA3 RID: 2723
        Auto
    }

    // Token: 0x020000FC RID: 252
    [Serializable]
    public class DoorGunnerPosition
    {
        // Token: 0x06000BB9 RID: 2999 RVA: 0x00050EC0 File Offset: 0x0004F0C0
        public void Initialize(int armamentNumber)
        {
            // A null or empty onlyInArmament allows every armament; otherwise the whole gunner
            // object is deactivated when the armament number is missing from the list.
            if (this.onlyInArmament != null && this.onlyInArmament.Count > 0 && !this.onlyInArmament.Contains(armamentNumber))
            {
                Debug.Log("Not initializing gunner on " + this.gunnerRoot.name + " because we were marked");
                this.gunnerRoot.gameObject.SetActive(false);
                this.IsInitialized = false;
                return;
            }
            // The arc limits are read from four child transforms found by exact name; their local
            // euler angles become the allowed range in gunnerRoot space.
            Transform leftLimit = this.gunnerRoot.Find("LeftLimit");
            Transform rightLimit = this.gunnerRoot.Find("RightLimit");
            Transform topLimit = this.gunnerRoot.Find("TopLimit");
            Transform bottomLimit = this.gunnerRoot.Find("BottomLimit");
            this.shooter = this.gunnerRoot.Find("Shooter");
            // With any limit missing, the method returns before SpawnGuns, so gunCarrier stays
            // null and IsInitialized keeps its current value.
            if (leftLimit == null || rightLimit == null || topLimit == null || bottomLimit == null)
            {

                Debug.LogError(string.Concat(new object[]
                {
                    "DoorGunnerController on ",
                    this.gunnerRoot,
                    " cant find one of the angle limits: left ",
                    (leftLimit == null),
                    " right ",
                    (rightLimit == null),
                    " top ",
                    (topLimit == null),
                    " bottom ",
                    (bottomLimit == null)
                }));
                return;
            }
            this.turret = this.gunnerRoot.Find("Turret");
            // The barrel is looked up under Turret, so RotateToPoint can yaw the turret and pitch
            // only the barrel.
            this.barrel = this.turret.Find("Gun");
            this.audio = this.gunnerRoot.gameObject.GetComponent<AudioSource>();
            // Yaw limits come from y and pitch limits from x, wrapped to signed degrees. In Unity
            // a negative x pitches up, so topAngle is the lower bound and bottomAngle the upper
            // one in CheckAngles; limits of -30 and 20 allow 30 degrees up and 20 degrees down.
            this.leftAngle = DoorGunnerController.CircleAngle(leftLimit.localEulerAngles.y);
            this.rightAngle = DoorGunnerController.CircleAngle(rightLimit.localEulerAngles.y);
            this.topAngle = DoorGunnerController.CircleAngle(topLimit.localEulerAngles.x);
            this.bottomAngle = DoorGunnerController.CircleAngle(bottomLimit.localEulerAngles.x);
            this.SpawnGuns();
            // The forced stop turns emission and audio off on the freshly spawned guns, even
            // though shooting is still false.
            this.DontShoot(true);
            this.IsInitialized = true;
        }

        // Token: 0x06000BBA RID: 3002 RVA: 0x0005132C File Offset: 0x0004F52C
        protected void SpawnGuns()
        {
            // Instantiates gunPrefab at each direct child of Shooter named Slot and parents each
            // copy to Shooter.
            List<ParticleSystem> particleSystems = new List<ParticleSystem>();
            foreach (object slotObj in this.shooter)
            {
                Transform slot = (Transform)slotObj;
                if (slot.name == "Slot")
                {
                    GameObject gun = UnityEngine.Object.Instantiate(this.gunPrefab, slot.position, slot.rotation);
                    gun.name = this.gunPrefab.name;
                    gun.transform.parent = this.shooter;
                    // Only particle systems on the gun's direct children go into gunCarrier; these
                    // are what Shoot and DontShoot switch and what ReceiveGunOwner registers.
                    foreach (object partObj in gun.transform)
                    {
                        Transform part = (Transform)partObj;
                        if (part.GetComponent<ParticleSystem>() != null)
                        {
                            particleSystems.Add(part.GetComponent<ParticleSystem>());
                        }
                    }
                    // Deeper children are reached only by this material pass.
                    PaintExplosionRecursively(gun.transform);
                }
            }
            // When no Slot exists the array is empty but not null, so ReceiveGunOwner accepts it
            // and registers nothing.
            this.gunCarrier = particleSystems.ToArray();
            this.shootZeroTime = UnityEngine.Random.Range(0f, 30f);
        }

        private void PaintExplosionRecursively(Transform tr)
        {
            // Walks the whole hierarchy depth first. A node with a ParticleSystem has its Renderer
            // passed on; otherwise a ParticleSystemRenderer on the node is used. Each child is
            // then visited the same way.
            ParticleSystem comp = tr.GetComponent<ParticleSystem>();
            if (comp != null)
            {
                this.PaintMaterials(comp.GetComponent<Renderer>());
            }
            else
            {
                ParticleSystemRenderer comp2 = tr.GetComponent<ParticleSystemRenderer>();
                if (comp2 != null)
                {
                    this.PaintMaterials(comp2);
                }
            }
            foreach (object childObj in tr)
            {
                Transform child = (Transform)childObj;
                this.PaintExplosionRecursively(child);
            }
        }

        private void PaintMaterials(Renderer render)
        {
            // Every renderer found in the gun hierarchy passes through here to
            // GunLoader.ChangeToNightMaterial.
            GunLoader.ChangeToNightMaterial(render);
        }

        // Token: 0x06000BBB RID: 3003 RVA: 0x000514F0 File Offset: 0x0004F6F0
        public bool ReceiveGunOwner(int ownerGameObjectId, GameObject own)
        {
            // A null gunCarrier means SpawnGuns has not run, as when Initialize stopped on a
            // missing limit; returning false makes PostOwnerReceived schedule one retry.
            if (this.gunCarrier == null)
            {
                Debug.Log("DoorGunnerPosition ReceiveGunOwner on " + this.gunnerRoot.name + " of " + own.name + ": gunCarrier array is null, trying again in a second");
                return false;
            }                                                      
            foreach (ParticleSystem particleSystem in this.gunCarrier)
            {
                // Each particle system's instance id is tied to the owner id and then marked as a
                // door gunner; the first refusal from WeaponRegistry returns false at once.
                if (!WeaponRegistry.AddGun(particleSystem.gameObject.GetInstanceID(), ownerGameObjectId))
                {
                    Debug.LogError(string.Concat(new object[]
                    {
                        "DoorGunnerPosition failed to add gun to WeaponRegistry on ",
                        this.gunnerRoot.name,
                        " of ",
                        own.name,
                        " ps = ",
                        particleSystem.gameObject.name,
                        " actorId for owner is ",
                        PhotonStarter.Ref.ResolveHelicopterIdentity(ownerGameObjectId),
                        " trying again in a second"
                    }));
                    return false;
                }
                WeaponRegistry.AddDoorGunner(particleSystem.gameObject.GetInstanceID());
            }
            return true;
        }

        // Token: 0x06000BBC RID: 3004 RVA: 0x000515D3 File Offset: 0x0004F7D3
        public bool HasTarget()
        {
            return this.currentTarget != null;
        }

        // Token: 0x06000BBD RID: 3005 RVA: 0x000515E1 File Offset: 0x0004F7E1
        public PossibleTarget GetTarget()
        {
            return this.currentTarget;
        }

        // Token: 0x06000BBE RID: 3006 RVA: 0x000515E9 File Offset: 0x0004F7E9
        public void DropTarget()
        {
            // Clears the target and its sight time and stops fire. The wanted rotation is left as
            // it is, so the gun stays aimed where it was.
            this.currentTarget = null;
            this.targetInSightFor = 0f;
            this.DontShoot(false);
        }

        // Token: 0x06000BBF RID: 3007 RVA: 0x000515FC File Offset: 0x0004F7FC
        public bool CanShootTarget(PossibleTarget target)
        {
            // Offering the current target again succeeds without any new checks.
            if (this.currentTarget != null && this.currentTarget == target)
            {
                return true;
            }
            Quaternion rotation;
            // Rejects targets outside the left, right, top and bottom limits.
            if (!this.CheckAngles(target, out rotation))
            {
                return false;
            }
            // DirectLineToTarget returns true when the linecast hits an obstacle, so true here
            // rejects the target.
            if (this.DirectLineToTarget(target))
            {
                return false;
            }
            // Accepting resets the sight time, so wobble starts at its maximum, and stores the
            // wanted rotation; RotateToPoint then turns the gun over the next frames.
            this.targetInSightFor = 0f;
            this.currentTarget = target;
            this.Point(rotation);
            return true;
        }

        // Token: 0x06000BC0 RID: 3008 RVA: 0x00051658 File Offset: 0x0004F858
        public void FollowTarget(float timepart, int currentSoldierAmount = 0)
        {
            // Runs every frame from Update; without a target there is nothing to do.
            if (this.currentTarget == null)
            {
                return;
            }
            if (this.currentTarget.IsDead())
            {
                this.DropTarget();
                return;
            }
            // Targets beyond targetFollowRange (500) are dropped. This is wider than the 220 and
            // 400 used when searching, so a target can move some way out before it is lost.
            if (Vector3.Distance(this.gunnerRoot.position, this.currentTarget.GetCenterPosition()) > DoorGunnerController.targetFollowRange)
            {
                this.DropTarget();
                return;
            }
            // The obstacle linecast runs at most once per intervalLinecastCheck (1 s) for each
            // gunner.
            if (Time.time > this.timeToLinecastCheck)
            {
                this.timeToLinecastCheck = Time.time + DoorGunnerController.intervalLinecastCheck;
                if (this.DirectLineToTarget(this.currentTarget))
                {
                    this.DropTarget();
                    return;
                }
            }
            // Sight time grows by the frame time, which narrows the aim wobble.
            this.targetInSightFor += timepart;
            Vector3 toTarget = this.currentTarget.GetCenterPosition() - this.gunnerRoot.position;
            Quaternion rotation;
            if (this.CheckAngles(toTarget, out rotation))
            {
                // Wobble falls linearly from maximumWobbling to minimumWobbling over
                // targetInSightMaxForAccuracy seconds: 5 degrees at 0 s, 3.6 at 4 s and 1.5 from
                // 10 s on.
                float wobbling = this.maximumWobbling - (this.maximumWobbling - this.minimumWobbling) * Mathf.Min(this.targetInSightFor, this.targetInSightMaxForAccuracy) / this.targetInSightMaxForAccuracy;
                // Perlin noise sampled along time on separate axes gives smooth, different offsets
                // for yaw and pitch, each roughly up to half the wobble either way.
                float yawWobble = wobbling * (Mathf.PerlinNoise(Time.time, 0f) - 0.5f);
                float pitchWobble = wobbling * (Mathf.PerlinNoise(0f, Time.time) - 0.5f);
                rotation = Quaternion.Euler(rotation.eulerAngles.x + pitchWobble, rotation.eulerAngles.y + yawWobble, rotation.eulerAngles.z);
                this.Point(rotation);
                // Fires only once RotateToPoint has brought the gun within 10 degrees of its
                // wanted rotation.
                if (this.onTarget)
                {
                    this.Shoot();
                    return;
                }
                
            }
            else
            {
                // The target has left the arc, so it is dropped, which also stops fire.
                this.DropTarget();
                this.currentTarget = null;
            }
        }

        // Token: 0x06000BC1 RID: 3009 RVA: 0x0005180C File Offset: 0x0004FA0C
        protected bool DirectLineToTarget(PossibleTarget targ)
        {
            // The line starts 2 units out from the gun and ends 2 units short of the target
            // center, leaving out colliders right at either end.
            Vector3 position = this.gunnerRoot.position;
            Vector3 direction = (targ.GetCenterPosition() - this.gunnerRoot.position).normalized;
            RaycastHit raycastHit;
            if (Physics.Linecast(position + direction * 2f, targ.GetCenterPosition() - direction * 2f, out raycastHit, Helper.ObstaclesLayers))
            {
                return true;
            }
            return false;
        }
        
        // Token: 0x06000BC2 RID: 3010 RVA: 0x00051870 File Offset: 0x0004FA70
        protected bool CheckAngles(PossibleTarget targ, out Quaternion localRotation)
        {
            // Takes the direction from the gunner root to the target center and hands it to the
            // vector overload.
            Vector3 desiredWorldForward = targ.GetCenterPosition() - this.gunnerRoot.position;
            return this.CheckAngles(desiredWorldForward, out localRotation);
        }

        // Token: 0x06000BC3 RID: 3011 RVA: 0x000518A4 File Offset: 0x0004FAA4
        protected bool CheckAngles(Vector3 desiredWorldForward, out Quaternion localRotation)
        {
            // Converting to gunnerRoot space makes the limits follow the helicopter's attitude.
            // The resulting local yaw and pitch are wrapped to signed degrees before comparison: a
            // local yaw of 350 becomes -10 and passes if leftAngle is -45 and rightAngle is above
            // -10.
            Vector3 forward = this.gunnerRoot.InverseTransformDirection(desiredWorldForward);
            localRotation = Quaternion.LookRotation(forward, this.gunnerRoot.up);
            if (DoorGunnerController.CircleAngle(localRotation.eulerAngles.y) < this.leftAngle || 
                DoorGunnerController.CircleAngle(localRotation.eulerAngles.y) > this.rightAngle || 
                DoorGunnerController.CircleAngle(localRotation.eulerAngles.x) < this.topAngle || 
                DoorGunnerController.CircleAngle(localRotation.eulerAngles.x) > this.bottomAngle)
            {
                return false;
            }
            return true;
        }

        // Token: 0x06000BC4 RID: 3012 RVA: 0x00051964 File Offset: 0x0004FB64
        public bool CheckAnglesAndPoint(Vector3 pointingAt, out Quaternion worldRotation)
        {
            // The forward of this look rotation is the same unit vector from gunner root to point,
            // so the check uses that direction; worldRotation is handed back for Target's angle
            // values.
            Vector3 direction = (pointingAt - this.gunnerRoot.position).normalized;
            worldRotation = Quaternion.LookRotation(direction);
            return this.CheckAnglesAndPoint(worldRotation * Vector3.forward);
        }

        // Token: 0x06000BC5 RID: 3013 RVA: 0x000519AC File Offset: 0x0004FBAC
        public bool CheckAnglesAndPoint(Vector3 desiredWorldForward)
        {
            Quaternion localRotation;
            // Within the arc the gun is aimed at the local rotation; outside it the gun is parked
            // at identity and stops firing.
            bool inArc = this.CheckAngles(desiredWorldForward, out localRotation);
            Color color = Color.red;
            if (inArc)
            {
                color = Color.green;
                this.Point(localRotation);
            }
            else
            {
                color = Color.red;
                this.Point();
            }            
            // Editor debug ray of 800 units along the shooter, green when in the arc and red
            // otherwise, shown for half a second.
            Debug.DrawRay(this.shooter.position, this.shooter.forward * 800f, color, 0.5f);
            return inArc;
        }

        // Token: 0x06000BC6 RID: 3014 RVA: 0x00051A20 File Offset: 0x0004FC20
        public void Point()
        {
            // Skipped for gunners that never initialized.
            if (!this.IsInitialized)
            {
                return;
            }
            // Identity is the parked pose; TryToShoot refuses to fire while the wanted rotation
            // equals it.
            this.Point(Quaternion.identity);
            this.onTarget = false;
            if (this.shooting)
            {
                this.DontShoot(true);
            }
        }

        // Token: 0x06000BC7 RID: 3015 RVA: 0x00051A46 File Offset: 0x0004FC46
        public void Point(Quaternion localRotation)
        {
            // Only stores the goal; RotateToPoint moves the shooter toward it each frame.
            this.desiredLocalRotation = localRotation;
        }

        // Token: 0x06000BC8 RID: 3016 RVA: 0x00051A50 File Offset: 0x0004FC50
        private void RotateToPoint()
        {
            // Turns at most 270 degrees per second, for example 4.5 degrees per frame at 60 fps.
            this.shooter.localRotation = Quaternion.RotateTowards(this.shooter.localRotation, this.desiredLocalRotation, 270f * Time.deltaTime);

            // Being within 10 degrees of the goal counts as on target, and that gates firing.
            if (Quaternion.Angle(this.shooter.localRotation, this.desiredLocalRotation) < 10f)
            {
                this.onTarget = true;
            }
            else
            {
                this.onTarget = false;
            }

            // Rebuilds the shooter's world direction without roll and expresses it in gunnerRoot
            // space, so the visible turret gets only yaw and the barrel only pitch.
            Vector3 worldDir = Quaternion.Euler(this.shooter.eulerAngles.x, this.shooter.eulerAngles.y, 0f) * Vector3.forward;
            Quaternion rotation = Quaternion.LookRotation(this.gunnerRoot.InverseTransformDirection(worldDir), this.gunnerRoot.up);

            if (this.turret != null)
            {
                this.turret.localRotation = Quaternion.Euler(0f, rotation.eulerAngles.y, 0f);
            }
            if (this.barrel != null)
            {
                this.barrel.localRotation = Quaternion.Euler(rotation.eulerAngles.x, 0f , 0f);
            }
        }

        // Token: 0x06000BC9 RID: 3017 RVA: 0x00051B0D File Offset: 0x0004FD0D
        public void TryToShoot(int currentSoldierAmount = 0)
        {
            if (this.onTarget && this.desiredLocalRotation != Quaternion.identity)
            {
                this.Shoot();
            }
        }

        // Token: 0x06000BCA RID: 3018 RVA: 0x00051B30 File Offset: 0x0004FD30
        public void UpdateShooters()
        {
            // Called every frame from Update, right after FollowTarget.
            this.RotateToPoint();
            if (this.shooting)
            {
                // Shoot pushes shootStopTime 0.1 s ahead on each call, so firing stops once those
                // calls have ceased for that long.
                if (Time.time > this.shootStopTime)
                {
                    this.DontShoot(false);
                }
                // Continuous fire longer than shootTime forces a cooldown of cooldownTime, during
                // which Shoot returns early. With shootTime 3 and cooldownTime 2, the gun stays
                // silent for 2 s after 3 s of fire.
                this.continuingShooting += Time.deltaTime;
                if (this.continuingShooting > this.shootTime)
                {
                    this.cooldownTill = Time.time + this.cooldownTime;
                    this.continuingShooting = 0f;
                    this.DontShoot(false);
                    return;
                }
            }
            else
            {
                // While idle, the counter drains at real-time rate and never goes below zero, so a
                // short pause does not fully reset it.
                this.continuingShooting = Mathf.Max(0f, this.continuingShooting - Time.deltaTime);
            }
        }

        // Token: 0x06000BCB RID: 3019 RVA: 0x00051BF0 File Offset: 0x0004FDF0
        private void Shoot()
        {
            // Firing is blocked during a cooldown even when the gun is on target.
            if (Time.time < this.cooldownTill)
            {
                return;
            }
            this.shootStopTime = Time.time + 0.1f;
            // Emission and looping audio start only on the change into shooting; later calls just
            // extend shootStopTime.
            if (!this.shooting)
            {
                this.shooting = true;
                if (this.gunCarrier != null)
                {
                    foreach (ParticleSystem particleSystem in this.gunCarrier)
                    {
                        particleSystem.enableEmission = true;
                    }
                    if (this.audio != null && !this.audio.isPlaying)
                    {
                        this.audio.Play();
                        this.audio.loop = true;
                    }
                }
            }
        }

        // Token: 0x06000BCC RID: 3020 RVA: 0x00051C84 File Offset: 0x0004FE84
        public void DontShoot(bool forceStop = false)
        {
            // Without force, a call while not shooting does nothing.
            if (!this.shooting && !forceStop)
            {
                return;
            }
            this.shooting = false;
            if (this.gunCarrier != null)
            {
                foreach (ParticleSystem particleSystem in this.gunCarrier)
                {
                    particleSystem.enableEmission = false;
                }
            }
            // Audio is stopped and looping cleared even when gunCarrier is null.
            if (this.audio != null)
            {
                this.audio.Stop();
                this.audio.loop = false;
            }
        }

        // Token: 0x04000AA5 RID: 2725
        public List<int> onlyInArmament;
        // Token: 0x04000AA6 RID: 2726
        public string shortName = "";
        // Token: 0x04000AA7 RID: 2727
        public Transform gunnerRoot;
        // Token: 0x04000AA8 RID: 2728
        public GameObject gunPrefab;
        // Token: 0x04000AA9 RID: 2729
        public float caliber;
        // Token: 0x04000AAA RID: 2730
        public float shootTime;
        // Token: 0x04000AAB RID: 2731
        public float cooldownTime;
        // Token: 0x04000AAC RID: 2732
        private Transform turret;
        // Token: 0x04000AAD RID: 2733
        private Transform barrel;
        // Token: 0x04000AAE RID: 2734
        private float leftAngle;
        // Token: 0x04000AAF RID: 2735
        private float rightAngle;
        // Token: 0x04000AB0 RID: 2736
        private float topAngle;
        // Token: 0x04000AB1 RID: 2737
        private float bottomAngle;
        // Token: 0x04000AB2 RID: 2738
        private Transform shooter;
        // Token: 0x04000AB3 RID: 2739
        private ParticleSystem[] gunCarrier;
        // Token: 0x04000AB4 RID: 2740
        private AudioSource audio;
        // Token: 0x04000AB5 RID: 2741
        public bool IsInitialized;
        // Token: 0x04000AB6 RID: 2742
        private PossibleTarget currentTarget;
        // Token: 0x04000AB7 RID: 2743
        private float targetInSightFor;
        // Token: 0x04000AB8 RID: 2744
        private float timeToLinecastCheck;
        // Token: 0x04000AB9 RID: 2745
        private bool onTarget;
        // Token: 0x04000ABA RID: 2746
        private Quaternion desiredLocalRotation;
        // Token: 0x04000ABB RID: 2747
        private float continuingShooting;
        // Token: 0x04000ABC RID: 2748
        private float cooldownTill;
        // Token: 0x04000ABD RID: 2749
        private bool shooting;
        // Token: 0x04000ABE RID: 2750
        private float maximumWobbling = 5f;
        // Token: 0x04000ABF RID: 2751
        private float minimumWobbling = 1.5f;
        // Token: 0x04000AC0 RID: 2752
        private float targetInSightMaxForAccuracy = 10f;
        // Token: 0x04000AC1 RID: 2753
        private float shootStopTime;
        // Token: 0x04000AC2 RID: 2754
        private float shootZeroTime;
        // Token: 0x04000AC3 RID: 2755
        private float suppression;
    }
}
