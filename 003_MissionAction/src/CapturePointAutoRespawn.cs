/*
 * Checks the sibling CapturePoint once a second. While it has no team and is dead, a timer runs,
 * and after respawnCooldown seconds the leading client restores it for respawnTeam. Ownership or a
 * live state resets the timer.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[SkipRename]
public class CapturePointAutoRespawn : MonoBehaviour
{
	private CapturePoint point;

	private float checkCooldown = 1f;

	private float nextCheck;

	/// <summary>
	/// -1 means the timer has not started.
	/// </summary>
	private float lastDeadTime = -1f;

	[SkipRename]
	public int respawnTeam = 1;

	[SkipRename]
	public float respawnCooldown = 148f;

	private void Start()
	{
		this.point = base.GetComponent<CapturePoint>();
		this.nextCheck = Time.time + this.checkCooldown;
	}

	private void Update()
	{
		if (this.point == null)
		{
			return;
		}
		if (Time.time < this.nextCheck)
		{
			return;
		}
		this.nextCheck = Time.time + this.checkCooldown;
		if (this.point.GetTeam() != 0)
		{
			this.lastDeadTime = -1f;
			return;
		}
		if (this.point.IsDeadAndNoRunning())
		{
			if (this.lastDeadTime == -1f)
			{
				this.lastDeadTime = Time.time;
			}
			else if (Time.time > this.lastDeadTime + this.respawnCooldown && Battlefield.IsLeading())
			{
				this.point.RestorePosition(this.respawnTeam);
			}
		}
		else
		{
			this.lastDeadTime = -1f;
		}
	}
}
