/*
 * Shows collider-only copies of this helicopter on the GhostHelicopter layer. Each copy is posed
 * from the sibling HelicopterStateRecorder at a frame further behind the current server frame.
 * GenerateGhost builds the copies, SetGhostActive switches them as a group, and FixedUpdate
 * repositions them every physics step while active. A copy whose snapshot cannot be found is
 * hidden after a short grace period and shown again once a snapshot returns.
 */
using System.Collections.Generic;
using CombatHelicopters.Behaviours;
using CombatHelicopters.Photon;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Experimental
{
    public class LocalHelicopterGhost : MonoBehaviour
    {
        public class Ghost
        {
            public GameObject Instance;
            /// <summary>
            /// Seconds of consecutive fixed steps without a snapshot; reset to zero when one is
            /// found.
            /// </summary>
            public float Timeout = 0f;
        }

        public List<Ghost> Ghosts { get; } = new List<Ghost>();

        public HelicopterStateRecorder StateRecorder { get; private set; }
        public EnhancedDeadController DeadController { get; private set; }

        public PhotonLocalHelicopter Local = null;

        public bool IsActive { get; private set; }

        private void Awake()
        {
            StateRecorder = GetComponent<HelicopterStateRecorder>();
            DeadController = GetComponentInChildren<EnhancedDeadController>();
            Local = GetComponentInChildren<PhotonLocalHelicopter>();
        }

        public void GenerateGhost()
        {
            int layerGhost = LayerMask.NameToLayer("GhostHelicopter");

            GameObject ghost = null;
            // One copy per recorder slot: the first is extracted from this helicopter's colliders,
            // and the rest are clones of it.
            for (int i = 0; i < HelicopterStateRecorder.SnapshotsCount; i++)
            {
                GameObject instance;
                if (ghost == null)
                    instance = ghost = HelicopterStateHelper.ExtractColliders(gameObject,
                        layerGhost);
                else
                    instance = Instantiate(ghost);

                if (instance == null)
                    throw new System.NullReferenceException(nameof(ghost));

                instance.transform.SetParent(transform);
                // On the first call IsActive is still false, so copies start inactive. IsActive
                // then turns true, and FixedUpdate shows each copy once a snapshot for its frame
                // is found.
                instance.SetActive(IsActive);
                Ghosts.Add(new Ghost {Instance = instance});
            }

            IsActive = true;
        }

        public void SetGhostActive(bool activeState)
        {
            // An unchanged state returns early, so timeouts are only reset on a real switch.
            if (IsActive == activeState) return;
            IsActive = activeState;

            for (int i = 0; i < Ghosts.Count; i++)
            {
                Ghost ghost = Ghosts[i];
                ghost.Instance.SetActive(IsActive);
                ghost.Timeout = 0f;
            }
        }

        private void FixedUpdate()
        {
            if (!IsActive)
                return;

            for (int i = 0; i < Ghosts.Count; i++)
            {
                Ghost ghost = Ghosts[i];
                GameObject instance = ghost.Instance;

                // (i/2)+(i/2) equals i, so copy i is posed i frames behind: with ServerFrame 100,
                // copy 0 uses frame 100 and copy 5 uses frame 95.
                uint snapshotFrame = (uint) (PhotonStarter.ServerFrame -
                                             Mathf.Max(0f,
                                                 (i / 2f) + (i / 2f)));

                if (StateRecorder.TryGetSnapshotInterpolated(snapshotFrame,
                    out HelicopterStateSnapshot snapshot))
                {
                    instance.transform.position = snapshot.Position;
                    // Pitch comes from the dead controller's current rotation; only yaw and roll
                    // come from the snapshot.
                    instance.transform.rotation = Quaternion.Euler(DeadController.transform.eulerAngles.x,
                        snapshot.Orientation.eulerAngles.y,
                        snapshot.Orientation.eulerAngles.z);

                    ghost.Timeout = 0f;

                    if (!instance.activeSelf && IsActive)
                        instance.SetActive(true);
                }
                else if (instance.activeSelf)
                {
                    // Each missing snapshot adds one fixed step to the timeout until it reaches
                    // 0.2 s, and the next miss hides the copy. At a 0.02 s step, that is about ten
                    // missed steps before the hiding one.
                    if (ghost.Timeout < 0.2)
                        ghost.Timeout += Time.fixedDeltaTime;
                    else
                        instance.SetActive(false);
                }
            }
        }
    }
}
