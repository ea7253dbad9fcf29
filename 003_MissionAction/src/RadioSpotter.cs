/*
 * Carries one spotted target report and converts it to and from a Photon Hashtable keyed by
 * RadioProps values. A report holds the opposing team, a centre point, soldier positions, vehicle
 * and warrior ids, and mortar identifiers. ToHashtable writes only set fields. The Hashtable
 * constructor fills any missing key with null or zero, so a round trip keeps the same content.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RadioSpotter : MonoBehaviour {
    public class TargetArray
    {
        public int team;

        public Vector3 centerPosition = Vector3.zero;
        public Vector3[] soldierPositionIds;
        public int[] vehicleIds;
        public int[] warriorIds;
        public Vector3[] mortarsIds;

        public TargetArray()
        {

        }

        /// <summary>
        /// Every list must be non-null, since ConvertAll is called on each. Soldiers are stored as
        /// their positions; mortars as the Vector3 their ID() returns.
        /// </summary>
        public TargetArray(int opTeam, Vector3 cenPos, List<SoldierPosition> sp, List<Vehicle> vehs, List<WarriorController> wars, List<DynamicTurret> morts)
        {
            team = opTeam;
            centerPosition = cenPos;

            soldierPositionIds = sp.ConvertAll<Vector3>(delegate (SoldierPosition p) { return p.GetPosition(); }).ToArray();

            vehicleIds = vehs.ConvertAll<int>(delegate(Vehicle v) { return v.id; }).ToArray();
            warriorIds = wars.ConvertAll<int>(delegate (WarriorController w) { return w.id; }).ToArray();
            mortarsIds = morts.ConvertAll<Vector3>(delegate (DynamicTurret m) { return m.ID(); }).ToArray();
        }

        /// <summary>
        /// Each value is cast directly, so a key holding a different type throws
        /// InvalidCastException. A missing team key leaves team at 0.
        /// </summary>
        public TargetArray(ExitGames.Client.Photon.Hashtable source)
        {
            if (source.ContainsKey((int)RadioProps.Team))
            {
                team = (int)source[(int)RadioProps.Team];
            }

            if (source.ContainsKey((int)RadioProps.Infantry))
            {
                soldierPositionIds = (Vector3[])source[(int)RadioProps.Infantry];
            }
            else
            {
                soldierPositionIds = null;
            }

            if (source.ContainsKey((int)RadioProps.Vehicles))
            {
                vehicleIds = (int[])source[(int)RadioProps.Vehicles];
            }
            else
            {
                vehicleIds = null;
            }

            if (source.ContainsKey((int)RadioProps.Warriors))
            {
                warriorIds = (int[])source[(int)RadioProps.Warriors];
            }
            else
            {
                warriorIds = null;
            }

            if (source.ContainsKey((int)RadioProps.CenterPosition))
            {
                centerPosition = (Vector3)source[(int)RadioProps.CenterPosition];
            }
            else
            {
                centerPosition = Vector3.zero;
            }

            if (source.ContainsKey((int)RadioProps.Mortars))
            {
                mortarsIds = (Vector3[])source[(int)RadioProps.Mortars];
            }
            else
            {
                mortarsIds = null;
            }
        }

        /// <summary>
        /// Omits team 0, null arrays and a zero centre, which the Hashtable constructor reads back
        /// as the same defaults.
        /// </summary>
        public ExitGames.Client.Photon.Hashtable ToHashtable()
        {
            ExitGames.Client.Photon.Hashtable res = new ExitGames.Client.Photon.Hashtable();

            if (team != 0)
                res.Add((int)RadioProps.Team, team);

            if (soldierPositionIds != null)
                res.Add((int)RadioProps.Infantry, soldierPositionIds);

            if (vehicleIds != null)
                res.Add((int)RadioProps.Vehicles, vehicleIds);

            if (warriorIds != null)
                res.Add((int)RadioProps.Warriors, warriorIds);

            if (centerPosition != Vector3.zero)
                res.Add((int)RadioProps.CenterPosition, centerPosition);

            if (mortarsIds != null)
                res.Add((int)RadioProps.Mortars, mortarsIds);

            return res;
        }

        /// <summary>
        /// A report with team 0 counts as empty whatever it holds. Otherwise it is empty only when
        /// all four arrays are null or zero length.
        /// </summary>
        public bool IsEmpty
        {
            get {
                return
                    team == 0 ||
                    ((soldierPositionIds == null || soldierPositionIds.Length == 0) &&
                    (vehicleIds == null || vehicleIds.Length == 0) &&
                    (warriorIds == null || warriorIds.Length == 0) &&
                    (mortarsIds == null || mortarsIds.Length == 0));
            }
        }

    }

}
