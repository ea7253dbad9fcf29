/*
 * Tracks award data for the local player and for other actors: award presentation lookup, the
 * local player's held award counts, and each actor's public ("favourite") award list. Profiles
 * arrive through PlayersProfilesManager.PlayerProfileReceived and rebuild these caches, and the
 * local player's own entries are always stored under actor ID -1. SetPublicityForAward edits the
 * local list and sets a dirty flag, and Save later sends the chosen award IDs through
 * PhotonStarter. PlayersAwardsUpdated fires with the affected actor ID after every profile load
 * and every change. A lobby reset drops every actor's list except the local one.
 */
using Beebyte.Obfuscator;
using ServerCommon.DataClasses;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[SkipRename]
public class AwardsManager : Singleton<AwardsManager>
{
    /// <summary>
    /// Not searched by GetAwardPresentation; only the three collections below are consulted.
    /// </summary>
    public Awards Ranks;
    public Awards Strips;               // stripes
    public Awards Medals;               // medals
    public Awards LifetimeAchievements;
    
    /// <summary>
    /// Dirty flag set by SetPublicityForAward and cleared by Save, so Save sends nothing when no
    /// publicity changed.
    /// </summary>
    private bool NeedToSave = false;
    
    /// <summary>
    /// Upper bound on the local public list; adding past it evicts the oldest entries first.
    /// </summary>
    public int PublicAwardsMaxCount = 5;
    public UnityEventExtensions.Int PlayersAwardsUpdated = new UnityEventExtensions.Int();
    
    /// <summary>
    /// Maps actor ID to (award ID in First, count in Second) pairs; the local player's list is
    /// keyed by -1.
    /// </summary>
    private Dictionary<int, List<Tuple<int, int>>> PublicAwardsByActorID = new Dictionary<int, List<Tuple<int, int>>>();
    
    /// <summary>
    /// Filled only from the local player's full profile, keyed by award ID with the held count.
    /// </summary>
    public Dictionary<int, int> CurrentPlayerAllAwards = new Dictionary<int, int>();

    // --------------------------------------------------------------------------------------------

    public AwardData GetAwardPresentation(int awardId)
    {
        // Checks stripes, then medals, then lifetime achievements, so an ID present in several
        // collections resolves to the first one; an unknown ID gives null.
        if (Strips != null && Strips.Data.ContainsKey(awardId))
        {
            return Strips.Data[awardId];
        }

        if (Medals != null && Medals.Data.ContainsKey(awardId))
        {
            return Medals.Data[awardId];
        }

        if (LifetimeAchievements != null && LifetimeAchievements.Data.ContainsKey(awardId))
        {
            return LifetimeAchievements.Data[awardId];
        }

        return null;
    }

    public int GetOwnAwardAmount(int awardId)
    {
        int amount = 0;
        // TryGetValue leaves amount at 0 for an award that is not held.
        CurrentPlayerAllAwards.TryGetValue(awardId, out amount);
        return amount;
    }

    // --------------------------------------------------------------------------------------------

    public List<Tuple<int, int>> GetPublicAwards(int actorID)
    {
        // The caller may pass the real local actor ID, but local data is stored under -1, so it is
        // remapped; for example, with a local ID of 3, GetPublicAwards(3) reads key -1.
        int actual_actorID = ( actorID == PlayersProfilesManager.CurrentActorIDReal ) ? -1 : actorID;
        List<Tuple<int, int>> result = null;
        if (PublicAwardsByActorID.TryGetValue(actual_actorID, out result))
            return (result);
        else
        {
            Debug.LogFormat("AwardsManager.GetPublicAwards({0}) awards not found", actual_actorID);
            return (null);
        }
    }

    public void SetPublicityForAward(int awardID, bool isPublic)
    {
        Debug.LogFormat("AwardsManager.SetPublicityForAward({0}, {1})", awardID, isPublic);
        int actual_actorID = -1;
        bool changed = false;
        // An award with a zero count cannot be made public or private; the method logs an error
        // and leaves the lists and flag untouched.
        int amount = CurrentPlayerAllAwards.Get(awardID, 0);
        if (amount == 0)
        {
            Debug.LogErrorFormat("AwardsManager.SetPublicityForAward({0}, {1}) ERROR: award did not find", awardID, isPublic);
            return;
        }
        List<Tuple<int, int>> result = null;
        if (PublicAwardsByActorID.TryGetValue(actual_actorID, out result))
        {
            if (isPublic)
            {
                // Re-adding an award already public changes nothing and fires no event.
                if (!result.Exists(p => p.First == awardID))
                {
                    result.Add(new Tuple<int, int>(awardID, amount));
                    // For example, with a max of 5 and five entries, adding a sixth makes Count 6,
                    // so index 0 (the earliest added) is removed, leaving 5.
                    while (PublicAwardsMaxCount < result.Count)
                        result.RemoveAt(0);
                    changed = true;
                }
            }
            else
            {
                result.RemoveAll(p => p.First == awardID);
                // Marked changed even when no entry matched, so unpublishing still schedules a
                // save and fires the event.
                changed = true;
            }
        }
        else if (isPublic)
        {
            result = new List<Tuple<int, int>>() { new Tuple<int, int>(awardID, amount) };
            PublicAwardsByActorID.Add(actual_actorID, result);
            changed = true;
        }
        if (changed)
        {
            NeedToSave = true;
            // Listeners receive -1, the local alias, not the real actor ID.
            PlayersAwardsUpdated.Invoke(actual_actorID);
        }
    }

    public bool IsPublicAward(int awardID)
    {
        int actual_actorID = -1;
        List<Tuple<int, int>> result = null;
        if (PublicAwardsByActorID.TryGetValue(actual_actorID, out result))
        {
            bool res = result.Exists(p => p.First == awardID);
            return (res);
        }
        return (false);
    }

    public void Save()
    {
        if (!NeedToSave)
            return;
        int[] sel_awards;
        int actual_actorID = -1;
        List<Tuple<int, int>> result = null;
        if (PublicAwardsByActorID.TryGetValue(actual_actorID, out result))
        {
            // Only award IDs are sent, in list order; counts are dropped.
            int n = result.Count;
            sel_awards = new int[n];
            for (int i = 0; i < n; ++i)
                sel_awards[i] = result[i].First;
        }
        else
        {
            // With no local list, an empty selection is saved.
            sel_awards = new int[]{};
        }
        PhotonStarter.Ref.SaveFavouriteAwards(sel_awards);
        NeedToSave = false;
    }

    // --------------------------------------------------------------------------------------------

    private void OnPlayerProfileReceived( GameUserProfile profile, int actorID )
    {
        // Any earlier list for this actor, including unsaved local edits, is replaced by the
        // profile's favourites.
        if (PublicAwardsByActorID.ContainsKey(actorID))
        {
            PublicAwardsByActorID.Remove(actorID);
        }
        List<Tuple<int, int>> pub_awards = new List<Tuple<int, int>>();
        for (int i = 0, n = profile.FavouriteAwards.N(); i < n; ++i)
        {
            GameUserAward ga = profile.FavouriteAwards[i];
            pub_awards.Add(new Tuple<int, int>(ga.Id, ga.Num));
        }
        PublicAwardsByActorID.Add(actorID, pub_awards);
        // The full award table is rebuilt only for the local player's full profile; partial
        // profiles update just the public list.
        if (actorID == PlayersProfilesManager.CurrentActorIDAlias && profile.IsFullProfile)
        {
            CurrentPlayerAllAwards.Clear();
            for (int i = 0, n = profile.Awards.N(); i < n; ++i)
            {
                var award = profile.Awards[i];
                // On a duplicate award ID, the first count is kept and later ones are logged and
                // skipped.
                if (CurrentPlayerAllAwards.ContainsKey(award.Id))
                {
                    Debug.LogErrorFormat("AwardsManager.OnPlayerProfileReceived - find a dublicate with index={0} id={1} count={2}", i, award.Id, award.Num);
                    continue;
                }
                CurrentPlayerAllAwards.Add(award.Id, award.Num);
            }
        }
        PlayersAwardsUpdated.Invoke(actorID);
    }

    private void OnResetIsComing()
    {
        // Keys are copied to an array first because the dictionary cannot be modified while its
        // keys are enumerated.
        int[] keys = PublicAwardsByActorID.Keys.Where(p => p != PlayersProfilesManager.CurrentActorIDAlias).ToArray();
        foreach (int actorID in keys)
        {
            PublicAwardsByActorID.Remove(actorID);
        }
    }

    // --------------------------------------------------------------------------------------------

    void Start()
    {
        PlayersProfilesManager.Instance.PlayerProfileReceived.AddListener(OnPlayerProfileReceived);
        PlayersProfilesManager.Instance.ResetIsComing.AddListener(OnResetIsComing);
    }

    void OnDestroy()
    {
        // Unsubscribes only while the profiles manager still exists.
        if (PlayersProfilesManager.Exists(false))
        {
            PlayersProfilesManager.Instance.PlayerProfileReceived.RemoveListener(OnPlayerProfileReceived);
            PlayersProfilesManager.Instance.ResetIsComing.RemoveListener(OnResetIsComing);
        }
        base.OnDestroy();
    }
}
