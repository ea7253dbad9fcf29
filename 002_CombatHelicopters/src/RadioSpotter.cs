/*
 * Defines TargetArray, a set of spotted targets for one team that converts to and from a Photon
 * Hashtable keyed by small integers so it can be sent over the network. The list constructor turns
 * game objects into positions and ids. ToHashtable writes only the values that are set, and the
 * Hashtable constructor reads back whichever keys are present.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class RadioSpotter : MonoBehaviour
{
    /// <summary> Класс сформирован для передачи данных через photon все по-разному </summary>
    public class TargetArray
    {
        public int team;

        public Vector3[] soldierPositionIds;
        public int[] vehicleIds;
        public int[] warriorIds;
        public Vector3[] mortarsIds;

        public Vector3 centerPosition = Vector3.zero;

        public TargetArray()
        {
            
        }

        /// <summary>
        /// All four lists must be non-null, because ConvertAll is called on each of them.
        /// </summary>
        public TargetArray(int opTeam, Vector3 cenPos, List<SoldierPosition> sp, List<Vehicle> vehs, List<WarriorController> wars, List<DynamicTurret> morts)
        {
            team = opTeam;
            centerPosition = cenPos;
            
            // Soldiers are sent as positions and mortars as the Vector3 each ID() returns;
            // vehicles and warriors are sent as integer ids.
            soldierPositionIds = sp.ConvertAll(p => p.GetPosition()).ToArray();
            vehicleIds = vehs.ConvertAll(v => v.id).ToArray();
            warriorIds = wars.ConvertAll(w => w.id).ToArray();
            mortarsIds = morts.ConvertAll(m => m.ID()).ToArray();
        }

        public TargetArray(Hashtable source)
        {
            // Keys match ToHashtable: 0 is team, 1 soldier positions, 2 vehicle ids, 3 warrior
            // ids, 4 center, 5 mortars. A missing key leaves the field null, 0 or Vector3.zero.
            if(source.ContainsKey(0))   team = (int) source[0];
                
            if(source.ContainsKey(1))   soldierPositionIds = (Vector3[]) source[1];
            else                        soldierPositionIds = null;
                
            if(source.ContainsKey(2))   vehicleIds = (int[]) source[2];
            else                        vehicleIds = null;
                
            if(source.ContainsKey(3))   warriorIds = (int[]) source[3];
            else                        warriorIds = null;
            
            if(source.ContainsKey(4))   centerPosition = (Vector3) source[4];
            else                        centerPosition = Vector3.zero;

            if (source.ContainsKey(5)) mortarsIds = (Vector3[]) source[5];
            else mortarsIds = null;
        }

        public Hashtable ToHashtable()
        {
            var result = new Hashtable();
            {
                // Team 0 and a zero center are left out, so after a round trip they read back as 0
                // and Vector3.zero, the same as unset values.
                if (team != 0) result.Add(0, team);
                if (soldierPositionIds != null) result.Add(1, soldierPositionIds);
                if (vehicleIds != null) result.Add(2, vehicleIds);
                if (warriorIds != null) result.Add(3, warriorIds);
                if (centerPosition != Vector3.zero) result.Add(4, centerPosition);
                if (mortarsIds != null) result.Add(5, mortarsIds);
            }
            return result;
        }

        public bool IsEmpty
        {
            get
            {
                // Team 0 counts as empty whatever the arrays hold. Otherwise the set is empty only
                // when all four arrays are null or have no items.
                if (team != 0)
                {
                    if (soldierPositionIds == null || soldierPositionIds.Length == 0)
                    {
                        if (vehicleIds == null || vehicleIds.Length == 0)
                        {
                            if (warriorIds == null || warriorIds.Length == 0)
                            {
                                return mortarsIds == null || mortarsIds.Length == 0;
                            }
                        }
                    }
                    return false;
                }
                return true;
            }
        }
    }
}
