/*
 * Shows an airdrop's visual stages one after another, on a timer that starts when this component
 * starts. Start stamps each stage's activation time and schedules the first switch. Each later
 * switch hides every active stage and shows any stage due within 0.4 s, and this repeats until no
 * stage is pending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Beebyte.Obfuscator.Skip]
public class AirdropObject : MonoBehaviour
{
  public List<AirdropStage> DropStages = new List<AirdropStage>();

  [Serializable]
  public class AirdropStage
  {
    public GameObject StageRoot;
    private float activationTime;

    public float activateAt = 1f;

    public float ActivateAtTime {
      get { return activationTime; }
    }

    public void Prepare() {
      activationTime = Time.time + activateAt;
    }
  }

  private float droppedAt;
  private float nextActivationTime;

  void Start()
  {
    droppedAt = Time.time;
    DropStages.ForEach(ds => { ds.Prepare(); });
    DropStages.ForEach(ds => { ds.StageRoot.SetActiveWithTest(Time.time >= ds.ActivateAtTime); });
    // With stages at 1 s and 3 s, the first switch comes at exactly 1 s. At 2.6 s stage one hides
    // and stage two shows, then scheduling stops with stage two left visible.
    AirdropStage stage = DropStages.Find(ds => !ds.StageRoot.activeSelf && Time.time < ds.ActivateAtTime);
    if (stage != null) {
      nextActivationTime = DropStages.Find(ds => !ds.StageRoot.activeSelf).ActivateAtTime;
    } else {
      nextActivationTime = -1f;
    }
  }

  void Update()
  {
    if (nextActivationTime != -1f && Time.time > nextActivationTime) {
      // Toggles visibility: active stages hide, inactive ones due within 0.4 s show.
      DropStages.ForEach(ds => {
        if (ds.StageRoot.activeSelf) {
          ds.StageRoot.SetActiveWithTest(false);
        } else {
          if (Time.time >= ds.ActivateAtTime - 0.4f) {
            ds.StageRoot.SetActiveWithTest(true);
          }
        }
      });
      AirdropStage stage = DropStages.Find(ds => !ds.StageRoot.activeSelf && Time.time < ds.ActivateAtTime);
      if (stage != null) {
        // Next switch is scheduled 0.4 s before the first pending stage's time; -1 stops all
        // further updates.
        nextActivationTime = stage.ActivateAtTime - 0.4f;
      } else {
        nextActivationTime = -1f;
      }
    }
  }
}
