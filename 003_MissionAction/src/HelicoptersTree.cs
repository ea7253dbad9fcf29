/*
 * Shows the helicopter tech tree for one side at a time, picked with a row of toggles. The
 * selected side is kept in CurrentSide, saved to GameSettings and restored in OnEnable; it selects
 * the NationalTree from ProgressManager whose Nation equals the side plus one. Refresh(tree, side)
 * swaps the menu background, resizes the pooled generation header and background columns to that
 * tree's widths and hands its node list to TreeView. The view also redraws whenever
 * ProgressManager raises HelicoptersTreeUpdated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ServerCommon.DataClasses;

public class HelicoptersTree : MonoBehaviour
{
    [SerializeField]
    private Transform GenerationsHead;

    [SerializeField]
    private Transform GenerationsBack;

    [SerializeField]
    private RectTransform GenerationHeadPrefab;

    [SerializeField]
    private RectTransform GenerationBackPrefab;

    [SerializeField]
    private float[] BackAlpha;

    [SerializeField]
    private TreeView TreeView;

    [SerializeField]
    private Toggle[] SidesToggles;

    [SerializeField]
    private Sprite[] Backgrounds;

    private int CurrentSide;

    private List<RectTransform> GenerationsHeads = new List<RectTransform>();

    private List<RectTransform> GenerationsBacks = new List<RectTransform>();

    /// <summary>
    /// Read from ProgressManager on each access, so a refresh sees its current tech tree.
    /// </summary>
    private List<NationalTree> Data { get { return Singleton<ProgressManager>.Instance.TechTree.NationalTrees; } }

    private void Refresh()
    {
        List<NationalTree> data = Data;
        for(int i = 0, count = data.N(); i < count; ++i)
        {
            NationalTree tree = data[i];
            // Sides are zero-based while Nation is one-based: side 0 shows nation 1. If no tree
            // matches, nothing is redrawn.
            if(tree.Nation != CurrentSide + 1)
            {
                continue;
            }
            Refresh(tree, CurrentSide);
            break;
        }
    }

    private void Refresh(NationalTree data, int sideID)
    {
        MainMenuGUI.Instance.ChangeBack(Backgrounds[sideID]);
        int genCount = data.GenerationsWidth.N();
        // Column views are pooled by index: existing ones are reused, missing ones spawned, and
        // surplus ones recycled after the loop.
        int prevGenCount = GenerationsHeads.Count;
        for(int i = 0; i < genCount; ++i)
        {
            float width = data.GenerationsWidth[i];

            RectTransform genHead;
            if(i < prevGenCount)
            {
                genHead = GenerationsHeads[i];
            }
            else
            {
                genHead = GenerationHeadPrefab.Spawn(GenerationsHead);
                genHead.name = string.Format("Generation #{0}", i + 1);
                genHead.GetComponentInChildren<Text>().text = Localization.Get(string.Format("Generation.{0}", i + 1));
                GenerationsHeads.Add(genHead);
            }
            // The width is applied both to the LayoutElement minimum and to the rect's own width.
            genHead.GetComponent<LayoutElement>().minWidth = width;
            Vector2 sizeDelta = genHead.sizeDelta;
            sizeDelta.x = width;
            genHead.sizeDelta = sizeDelta;

            RectTransform genBack;
            if(i < prevGenCount)
            {
                genBack = GenerationsBacks[i];
            }
            else
            {
                genBack = GenerationBackPrefab.Spawn(GenerationsBack);
                genBack.name = string.Format("Generation #{0}", i + 1);
                GenerationsBacks.Add(genBack);
            }
            genBack.GetComponent<LayoutElement>().minWidth = width;
            Color color = genBack.GetComponentInChildren<Image>().color;
            // Alphas cycle through BackAlpha: with two values, generations 1, 2 and 3 get
            // BackAlpha[0], BackAlpha[1] and BackAlpha[0].
            color.a = BackAlpha[i % BackAlpha.Length];
            genBack.GetComponentInChildren<Image>().color = color;
            sizeDelta = genBack.sizeDelta;
            sizeDelta.x = width;
            genBack.sizeDelta = sizeDelta;
        }

        for(int i = genCount; i < prevGenCount; ++i)
        {
            // Surplus columns are removed from the end so the remaining list indices still match
            // generation numbers.
            GenerationsHeads.Last().Recycle();
            GenerationsHeads.RemoveLast();

            GenerationsBacks.Last().Recycle();
            GenerationsBacks.RemoveLast();
        }

        TreeView.SetData(data.TechTree);
    }

    private void Start()
    {
        Singleton<ProgressManager>.Instance.HelicoptersTreeUpdated.AddListener(Refresh);

        for(int i = 0, count = SidesToggles.N(); i < count; ++i)
        {
            // The for-loop variable is shared by all iterations, so each closure needs its own
            // copy of the index.
            int index = i;
            // Initial states are set before the listeners are attached, so setting them changes no
            // side.
            SidesToggles[i].isOn = CurrentSide == i;
            SidesToggles[i].onValueChanged.AddListener((value) =>
            {
                // Switching toggles also raises false for the one turned off; only the newly
                // selected side acts.
                if(!value)
                {
                    return;
                }

                CurrentSide = index;
                GameSettings.LastOpenedProgressSide(CurrentSide);
                List<NationalTree> data = Data;
                for(int j = 0, treesCount = data.N(); j < treesCount; ++j)
                {
                    NationalTree tree = data[j];
                    if(tree.Nation != CurrentSide + 1)
                    {
                        continue;
                    }
                    Refresh(tree, CurrentSide);
                    break;
                }
            });
        }
    }

    private void OnEnable()
    {
        // Restores the last saved side and redraws each time the panel is enabled.
        CurrentSide = GameSettings.LastProgressSide;
        Refresh();
    }

    private void OnDestroy()
    {
        Singleton<ProgressManager>.Instance.HelicoptersTreeUpdated.RemoveListener(Refresh);
    }
}
