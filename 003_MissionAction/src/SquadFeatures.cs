/// <summary>
/// Tracks the strike abilities a squad has earned, keeping one entry per type with a count.
/// AddStrike raises an existing entry or appends a new one with count 1, and PopOneStrike takes
/// from the front entry, removing it when its count runs out. Both notify MatchLogic's
/// MortarsController through OnMassiveStrikeUpdated, and non-silent pops also call the callback
/// given to SetCallback. ShowNextStrike peeks without changing anything, and None signals an empty
/// list.
/// </summary>
[System.Serializable]
public class SquadFeatures
{
    public System.Collections.Generic.List<PossibleStrike> AvailableStrikes = new System.Collections.Generic.List<PossibleStrike>();

    public SquadFeatures()
    {

    }

    public enum StrikeAbility
    {
        None                = 0,

        ArtyStrike          = 1,
        GradStrike          = 2,
        NapalmStrike        = 3,
        NapalmPhosphorusStrike = 4,
        BombStrike          = 5,
    }

    public delegate void CallbackStrikePoped (StrikeAbility type);
    CallbackStrikePoped OnStrikePoped;

    /// <summary>
    /// Replaces any earlier callback, so only one listener is held.
    /// </summary>
    public void SetCallback (CallbackStrikePoped cb)
    {
        OnStrikePoped = cb;
    }

    public void AddStrike(StrikeAbility strike)
    {
        // Order follows each type's first arrival, not each strike: adding Napalm, Arty, Napalm
        // gives [Napalm×2, Arty], so both napalms pop before the arty.
        if(AvailableStrikes.Exists(s => s.Type == strike))
        {
            AvailableStrikes.Find(s => s.Type == strike).Amount ++;
            Singleton<MatchLogic>.Instance.MortarsController.OnMassiveStrikeUpdated.Invoke();

        }
        else
        {
            AvailableStrikes.Add(new PossibleStrike(){ Type = strike, Amount = 1});
            Singleton<MatchLogic>.Instance.MortarsController.OnMassiveStrikeUpdated.Invoke();
        }
    }

    public bool HasStrikeWaiting ()
    {
        return AvailableStrikes.Count > 0;
    }

    public StrikeAbility ShowNextStrike()
    {
        if(AvailableStrikes.Count > 0)
        {
            PossibleStrike possible = AvailableStrikes[0];

            return possible.Type;
        }
        else
            return StrikeAbility.None;
    }

    public StrikeAbility PopOneStrike(bool silently = false)
    {
        if(AvailableStrikes.Count > 0)
        {
            PossibleStrike possible = AvailableStrikes[0];
            StrikeAbility ability = possible.Type;

            if(possible.Amount > 1)
            {
                possible.Amount --;
            }
            else
            {
                AvailableStrikes.Remove(possible);
            }

            if(!silently)
            {
                if(OnStrikePoped != null)
                    OnStrikePoped(ability);

                Singleton<MatchLogic>.Instance.MortarsController.OnMassiveStrikeUpdated.Invoke();
            }

            return ability;
        }
        else
            return StrikeAbility.None;
    }

    public class PossibleStrike
    {
        public StrikeAbility Type;
        public int Amount;
    }
}
