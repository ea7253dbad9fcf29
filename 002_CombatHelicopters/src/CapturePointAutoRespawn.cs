/*
 * Brings a neutral capture point back for respawnTeam after it has stayed dead for respawnCooldown
 * seconds.
 */
using UnityEngine;
using Beebyte.Obfuscator;

[SkipRename]
public class CapturePointAutoRespawn : MonoBehaviour {

	[SkipRename]
	public int respawnTeam = 1;

	[SkipRename]
	public float respawnCooldown = 148;
	/// <summary>
	/// Seconds between checks; Update returns early in between.
	/// </summary>
	private float checkCooldown = 1.0f;

	private CapturePoint point;
	private float nextCheck;
	/// <summary>
	/// -1 means the dead timer is not running.
	/// </summary>
	private float lastDeadTime = -1.0f;
	
	// Use this for initialization
	void Start () {
		this.point = this.GetComponent<CapturePoint>();
		this.nextCheck = Time.time + this.checkCooldown;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (this.point == null) {
			return;
		}

		if (Time.time < this.nextCheck) {
			return;
		}
		this.nextCheck = Time.time + this.checkCooldown;

		if (this.point.GetTeam() != 0) {
			this.lastDeadTime = -1.0f;
			return;
		}	

		if (this.point.IsDeadAndNoRunning()) {
			if (this.lastDeadTime == -1.0f) {
				this.lastDeadTime = Time.time;
			}
			else if (Time.time > (this.lastDeadTime + this.respawnCooldown) && Battlefield.IsLeading()) {
				this.point.RestorePosition((CombatHelicopters.Common.EnhancedNationTeam)this.respawnTeam);
			}
		}
		else {
			this.lastDeadTime = -1.0f;
		}
	}
}
