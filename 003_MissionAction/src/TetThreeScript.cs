/*
 * Declares a campaign mission that relies entirely on inherited CampaignMission behavior.
 */
using UnityEngine;

[Beebyte.Obfuscator.SkipRenameAttribute]
public class TetThreeScript : CampaignMission
{

}
