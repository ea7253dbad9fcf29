/*
 * Lets the local player move the camera between remote helicopters of PlayerData.CurrentTeam while
 * spectating. StartSpectating clears the selection and picks a helicopter. ChooseNextHeli and
 * ChoosePreviousHeli walk a fresh copy of the remote helicopter list as a ring, skip other teams
 * and attach the camera to the result. While the component is enabled, the death of the followed
 * model triggers ChooseNextHeli.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpectatorManager : ModernBehaviour
{
    public bool IsSpectating { get; private set; }

    /// <summary>
    /// Only ChooseNextHeli updates CurrentIndex; once StartSpectating clears Current, it serves as
    /// the starting point for the next search.
    /// </summary>
    private PhotonRemoteHelicopter Current;
    private int CurrentIndex;

    public CameraController CameraController => PhotonHelicopterBase.CameraController;

    private void OnEnable()
    {
        // CameraController is read from PhotonHelicopterBase on each access, so it must be set
        // before this component is enabled.
        CameraController.OnFollowingModelDead += ModelDead;
    }

    private void OnDisable()
    {
        CameraController.OnFollowingModelDead -= ModelDead;
    }

    [ContextMenu( "StartSpectating" )]
    public void StartSpectating()
    {
        IsSpectating = true;
        Current = null;

        ChooseNextHeli();
    }

    [ContextMenu( "StopSpectating" )]
    public void StopSpectating()
    {
        Current = null;
        IsSpectating = false;
    }

    [ContextMenu( "ChooseNextHeli" )]
    public void ChooseNextHeli()
    {
        if ( IsSpectating )
        {
            var heliList = new List<PhotonRemoteHelicopter>( PhotonStarter.Ref.GetRemoteHelicopters().Values );
            var heliListCount = heliList.Count;

            if ( heliListCount > 0 )
            {
                // With no pick, the search starts from the remembered index, clamped to the list
                // end; otherwise it starts from Current's position, or 0 if Current has left the
                // list. Example: in a list of 3 with only index 0 on the team, a start at 1 checks
                // 2, then wraps to 0 and picks it.
                var currentIndex = Current == null ? Mathf.Min( heliListCount - 1, CurrentIndex ) : Mathf.Max( 0, heliList.FindIndex( ( a ) => a == Current ) );
                if ( heliList[ currentIndex ].GetTeam() == PlayerData.CurrentTeam )
                {
                    Current = heliList[ currentIndex ];
                }

                var nextIndex = ( currentIndex + 1 ) % heliListCount;

                while ( nextIndex != currentIndex )
                {
                    var nextHeli = heliList[ nextIndex ];
                    if ( nextHeli.GetTeam() == PlayerData.CurrentTeam )
                    {
                        CurrentIndex = nextIndex;
                        Current = nextHeli;
                        break;
                    }

                    nextIndex = ( nextIndex + 1 ) % heliListCount;
                }
            }

            // The camera is attached only to a pick that is not dead.
            if ( Current != null && !Current.IsDead() )
            {
                Current.AttachCameraToHelicopter();
            }
            else
            {
                Debug.Log( "Can't find any helicopter for spectating" );
            }
        }
        else
        {
            Debug.LogError( "Can't choose next heli - not spectating" );
        }
    }

    [ContextMenu( "ChoosePreviousHeli" )]
    public void ChoosePreviousHeli()
    {
        if ( IsSpectating )
        {
            var heliList = new List<PhotonRemoteHelicopter>( PhotonStarter.Ref.GetRemoteHelicopters().Values );
            var heliListCount = heliList.Count;

            if ( heliListCount > 0 )
            {
                // Without a pick, the search starts at 0 and ignores CurrentIndex; this method
                // does not update CurrentIndex.
                var currentIndex = Current == null ? 0 : Mathf.Max( 0, heliList.FindIndex( ( a ) => a == Current ) );
                if ( heliList[ currentIndex ].GetTeam() == PlayerData.CurrentTeam )
                {
                    Current = heliList[ currentIndex ];
                }

                // Adding heliListCount keeps the index non-negative before the modulo, so 0 steps
                // back to the last element.
                var prevIndex = ( currentIndex - 1 + heliListCount ) % heliListCount;

                while ( prevIndex != currentIndex )
                {
                    var prevHeli = heliList[ prevIndex ];
                    if ( prevHeli.GetTeam() == PlayerData.CurrentTeam )
                    {
                        Current = prevHeli;
                        break;
                    }

                    prevIndex = ( prevIndex - 1 + heliListCount ) % heliListCount;
                }
            }

            if ( Current != null )
            {
                Current.AttachCameraToHelicopter();
            }
            else
            {
                Debug.Log( "Can't find any helicopter for spectating" );
            }
        }
        else
        {
            Debug.LogError( "Can't choose prev heli - not spectating" );
        }
    }

    private void ModelDead()
    {
        // Moves on to the next helicopter only while spectating; otherwise the death is ignored.
        if ( IsSpectating )
        {
            ChooseNextHeli();
        }
    }
}
