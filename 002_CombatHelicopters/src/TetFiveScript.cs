/*
 * Campaign mission with no behaviour beyond what CampaignMission provides.
 */
using Beebyte.Obfuscator;
using UnityEngine;

public class TetFiveScript : CampaignMission
{
}
