using CombatHelicopters.Common;

/// <summary>
/// Armament with nothing to fire: Shoot always fails, and no short name is ever matched.
/// </summary>
public class EmptyWeaponController : ArmamentController
{    
    // Token: 0x06000D45 RID: 3397 RVA: 0x00003CBA File Offset: 0x00001EBA
    protected override void PostAwake()
    {
    }

    public override bool Shoot()
    {
        return false;
    }

    // Token: 0x06000D57 RID: 3415 RVA: 0x0005BB3A File Offset: 0x00059D3A
    protected override int GetShortnameIndex(string shortName)
    {
        return -1;
    }
}
