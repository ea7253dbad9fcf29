/*
 * Carries how a death happened and converts it to and from a Photon Hashtable keyed by
 * DeathReasonExtensions.ParametersKeys values. Only SupplierId, ShotFromMortar and
 * ShotByDoorgunner make the round trip; the other fields keep their defaults on an instance built
 * from a hashtable.
 */
using ExitGames.Client.Photon;


public class DeathData
{
    public int OffenderId = -1;
    public int AssistId = -1;
    public int SupplierId = -1;
    public bool ShotFromGround = false;
    public bool ShotFromMortar = false;
    public bool ShotByDoorgunner = false;

    public DeathData()
    {

    }

    /// <summary>
    /// Missing keys leave the defaults; values that are present must be a boxed int and boxed
    /// bools, or the casts throw.
    /// </summary>
    public DeathData(Hashtable source)
    {
        if (source.ContainsKey((int)DeathReasonExtensions.ParametersKeys.SupplierID))
            SupplierId = (int)source[(int)DeathReasonExtensions.ParametersKeys.SupplierID];

        if (source.ContainsKey((int)DeathReasonExtensions.ParametersKeys.ShotFromMortar))
            ShotFromMortar = (bool)source[(int)DeathReasonExtensions.ParametersKeys.ShotFromMortar];

        if (source.ContainsKey((int)DeathReasonExtensions.ParametersKeys.ShotByDoorgunner))
            ShotByDoorgunner = (bool)source[(int)DeathReasonExtensions.ParametersKeys.ShotByDoorgunner];
    }

    /// <summary>
    /// Writes only non-default values, so an empty table decodes back to all defaults.
    /// </summary>
    public Hashtable ToHashtable()
    {
        Hashtable deathPram = new Hashtable();

        if (SupplierId != -1)
            deathPram.Add((int)DeathReasonExtensions.ParametersKeys.SupplierID, SupplierId);

        if (ShotFromMortar == true)
            deathPram.Add((int)DeathReasonExtensions.ParametersKeys.ShotFromMortar, ShotFromMortar);

        if (ShotByDoorgunner == true)
            deathPram.Add((int)DeathReasonExtensions.ParametersKeys.ShotByDoorgunner, ShotByDoorgunner);

        return deathPram;
    }

}
