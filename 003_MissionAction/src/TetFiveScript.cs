/*
 * Declares a campaign mission that relies entirely on inherited CampaignMission behavior.
 */
using UnityEngine;

public class TetFiveScript : CampaignMission
{

}
