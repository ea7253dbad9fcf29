/*
 * Caches the required PhotonLauncher in Start, then each frame, while a game is running, branches
 * between room-boss and client handling.
 */
using UnityEngine;

using CombatHelicopters.Photon;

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
        if (pl.IsInGame())
        {
            // Local control
            if (pl.IsRoomBoss())
            {
                // Boss -- main mode
            }
            else
            {
                // Client
            }
        }
    }
}
