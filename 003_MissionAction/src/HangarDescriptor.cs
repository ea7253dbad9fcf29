/*
 * Holds scene references for the hangar (cameras, display positions, faction-specific objects,
 * target roots) and switches the hangar into training flight mode. The static Instance is only set
 * in Start, so callers that reach it earlier see null. PrepareTrainingFlight turns off the squad
 * and single cameras, turns on the play camera, then refreshes every target-practice element.
 */
using JEM.Unity.Common;
using UnityEngine;

public class HangarDescriptor : JEMSingletonBehaviour<HangarDescriptor> {
    public static HangarDescriptor Instance;

    public GameObject SquadCamera, SingleCamera, PlayCamera, DefaultCamera;
    public Transform SinglePosition;
    public Transform[] SquadPosition;
    public Transform ShootingPosition;

    public GameObject[] EnableWhenSoviet;
    public GameObject[] EnableWhenUS;

    public Transform SquadSample;
    public Transform SingleSample1;
    public Transform SingleSample2;

    public Transform[] targetRoots;

    void Start()
    {
        Instance = this;
    }

    public void PrepareTrainingFlight()
    {
        SquadCamera.SetActiveWithTest(false);
        SingleCamera.SetActiveWithTest(false);
        PlayCamera.SetActiveWithTest(true);

        RefreshTargets();
    }

    public void RefreshTargets()
    {
        if (targetRoots != null && targetRoots.Length > 0)
        {
            // Only direct children of each root are refreshed, and children without a
            // TargetPracticeElement are skipped.
            foreach (Transform targetRoot in targetRoots)
            {
                foreach (Transform child in targetRoot)
                {
                    TargetPracticeElement element = child.GetComponent<TargetPracticeElement>();
                    if (element != null)
                    {
                        element.Refresh();
                    }
                }
            }
        }
    }
}
