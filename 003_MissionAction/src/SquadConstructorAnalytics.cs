/*
 * Collects flags during one squad-construction session and sends them as a single SquadConstructor
 * event. StartConstruct opens the session. TroopersOpened, ModifiedHelicopter and
 * ChangedTroopersAmount set their flags only while a session is open; otherwise they log and do
 * nothing. FinishConstruct records whether the squad changed, sends the event and resets all
 * fields.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class SquadConstructorAnalytics : Singleton<SquadConstructorAnalytics>
{
    private bool IsStarted;

    private bool IsCreatedFromScratch;

    private bool IsModifiedSquad;
    private bool IsTroopersOpened;
    private bool IsModifiedHelicopter;
    private bool IsModifiedTroopers;


    /// <summary>
    /// Sets only these two fields, so flags from an earlier unfinished session carry over.
    /// </summary>
    public void StartConstruct(bool isFromScratch)
    {
        IsStarted = true;
        IsCreatedFromScratch = isFromScratch;
    }

    public void FinishConstruct(bool isSquadChanged)
    {
        if (IsStarted)
        {
            IsModifiedSquad = isSquadChanged;
            Send();
        }
        else
        {
            Debug.LogWarning("SquadConstructorAnalytics.FinishConstruct called, but not started");
        }
    }

    public void ChangedTroopersAmount()
    {
        if (IsStarted)
        {
            IsModifiedTroopers = true;
        }
        else
        {
            Debug.LogError("SquadConstructorAnalytics.ChangedTroopersAmount called, but not started");
        }
    }

    public void TroopersOpened()
    {
        if (IsStarted)
        {
            IsTroopersOpened = true;
        }
        else
        {
            Debug.LogError("SquadConstructorAnalytics.TroopersOpened called, but not started");
        }
    }

    public void ModifiedHelicopter()
    {
        if (IsStarted)
        {
            IsModifiedHelicopter = true;
        }
        else
        {
            Debug.LogError("SquadConstructorAnalytics.ModifiedHelicopter called, but not started");
        }
    }

    private void Send()
    {
        if (IsStarted)
        {
            // IsModifiedSquad is sent as the isChanged argument.
            HeliborneAnalitics.SendSquadConstructor(IsCreatedFromScratch, IsTroopersOpened, IsModifiedHelicopter, IsModifiedTroopers, IsModifiedSquad);
            Reset();
        }
    }

    private void Reset()
    {
        // Clearing every field lets the next session start from false values.
        IsStarted = false;
        IsCreatedFromScratch = false;
        IsModifiedSquad = false;
        IsTroopersOpened = false;
        IsModifiedHelicopter = false;
        IsModifiedTroopers = false;
    }
}
