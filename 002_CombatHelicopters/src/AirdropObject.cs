/*
 * Shows a list of stage objects one after another after the drop. Start stamps each stage's
 * absolute activation time as spawn time plus its offset, activates any stage already due, and
 * records when the next switch is pending. When that time passes, Update hides every active stage
 * and shows each one within 0.4 s of its time, then schedules the next switch. A value of -1 means
 * no switch is pending.
 */
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class AirdropObject : MonoBehaviour
{
    public List<AirdropStage> DropStages = new List<AirdropStage>();
    private float droppedAt;
    private float nextActivationTime;

    void Start()
    {
        droppedAt = Time.time;
        DropStages.ForEach(ds => ds.Prepare());
        // A stage with activateAt of 0 or less is already due and starts visible.
        DropStages.ForEach(ds => ds.StageRoot.SetActive(Time.time >= ds.ActivateAtTime));
        if (DropStages.Find(ds => ds.StageRoot.activeSelf == false && Time.time < ds.ActivateAtTime) != null)
        {
            // This takes the first inactive stage in list order, so the order of DropStages
            // decides which time is used first.
            nextActivationTime = DropStages.Find(ds => ds.StageRoot.activeSelf == false).ActivateAtTime;
        }
        else
        {
            nextActivationTime = -1f;
        }
    }

    void Update()
    {
        // -1 is the sentinel for "nothing left to switch", so Update does nothing once all stages
        // are shown.
        if (nextActivationTime != -1f && Time.time > nextActivationTime)
        {
            DropStages.ForEach(ds =>
            {
                // Each switch hides the stages that were showing, so earlier stages disappear when
                // a later one appears.
                if (ds.StageRoot.activeSelf)
                {
                    ds.StageRoot.SetActive(false);
                }
                else
                {
                    if (Time.time >= ds.ActivateAtTime - 0.4f)
                    {
                        ds.StageRoot.SetActive(true);
                    }
                }
            });

            if (DropStages.Find(ds => ds.StageRoot.activeSelf == false && Time.time < ds.ActivateAtTime) != null)
            {
                // Later switches fire 0.4 s before the pending stage's time and show it, e.g.
                // activateAt 3 dropped at t=10 switches after t=12.6.
                nextActivationTime = DropStages.Find(ds => ds.StageRoot.activeSelf == false && Time.time < ds.ActivateAtTime).ActivateAtTime - 0.4f;
            }
            else
            {
                nextActivationTime = -1f;
            }
        }
    }

    [System.Serializable]
    public class AirdropStage
    {
        public GameObject StageRoot;
        public float activateAt = 1f;
        private float activationTime;

        public float ActivateAtTime { get { return activationTime; } }

        public void Prepare()
        {
            // The time is absolute and fixed once, when Start calls Prepare.
            activationTime = Time.time + activateAt;
        }
    }
}
