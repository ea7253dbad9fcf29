/*
 * Caches the attached PhotonLauncher in Start, and Update polls it for being in a game as room
 * boss.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonLauncher))]
public class GameMode : MonoBehaviour
{
	PhotonLauncher pl;
	
	void Start()
	{
		pl = GetComponent<PhotonLauncher>();
	}
	
	public void StartSkirmish()
	{	
	}
	
	public void StartBestOfThree()
	{	
	}
	
	void Update()
	{
		if(pl.IsInGame() && pl.IsRoomBoss())
		{
		}
	}

}
