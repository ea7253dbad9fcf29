/*
 * Shows the tech tree for one side at a time and redraws it whenever ProgressManager raises
 * HelicoptersTreeUpdated. The side comes from the saved setting when the component is enabled, or
 * from the side toggles and the next/previous buttons. The NationalTree matching the side is
 * looked up, and Refresh(tree, side) sets the background, reuses, spawns or recycles generation
 * header and background columns at the tree's widths, and hands the tree to TreeView.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.Client;
using CombatHelicopters.GUI.Lobby;
using CombatHelicopters.HUD;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.WorldCommon.Managers;
using JEM.Unity.Common;
using ServerCommon.DataClasses;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Toggle = UnityEngine.UI.Toggle;

namespace CombatHelicopters
{
    public class HelicoptersTree : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        private Transform GenerationsHead;

        [SerializeField]
        private Transform GenerationsBack;

        [SerializeField]
        private RectTransform GenerationHeadPrefab;

        [SerializeField]
        private RectTransform GenerationBackPrefab;

        /// <summary>
        /// Alpha values cycled across the generation background columns.
        /// </summary>
        [SerializeField]
        private float[] BackAlpha;
        [SerializeField]
        private TreeView TreeView;
        [SerializeField]
        private Toggle[] SidesToggles;
        /// <summary>
        /// Indexed by side, so there must be one background for each side toggle.
        /// </summary>
        [SerializeField]
        private Sprite[] Backgrounds;

        public Image backgroundImage;

        public Button sideNext;
        public Button sidePrev;

        /// <summary>
        /// Heads and backs are kept at equal length: index i belongs to generation i + 1. Both are
        /// reused between refreshes.
        /// </summary>
        private List<RectTransform> GenerationsHeads = new List<RectTransform>();
        private List<RectTransform> GenerationsBacks = new List<RectTransform>();
        /// <summary>
        /// Zero-based side. The matching tree's Nation value is CurrentSide + 1.
        /// </summary>
        private int CurrentSide;

        private static List<NationalTree> Data
        {
            get { return ProgressManager.GetInstance().TechTree.NationalTrees; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Takes the first tree whose Nation value equals CurrentSide + 1, so side 0 finds nation
        /// 1. With no match, the view stays unchanged.
        /// </summary>
        private void Refresh()
        {
            List<NationalTree> data = Data;

            for (int i = 0, count = data.Count(); i < count; i++)
            {
                NationalTree tree = data[i];
                if ((int) tree.Nation == CurrentSide + 1)
                {
                    Refresh(tree, CurrentSide);
                    break;
                }
            }
        }

        private void Refresh(NationalTree data, int sideID)
        {
            if (MainMenuGUI.Instance != null)
            {
                MainMenuGUI.Instance.ChangeBack(Backgrounds[sideID]);
            }

            if (backgroundImage != null)
                backgroundImage.sprite = Backgrounds[sideID];

            // Existing columns are reused and only named and labelled when spawned. With 4 columns
            // shown and 6 needed, columns 0-3 are reused and 4 and 5 are spawned. With 3 needed,
            // column 3 is recycled.
            int NewCount = data.GenerationsWidth.N();
            int PrevCount = GenerationsHeads.Count;
            
            for (int i = 0; i < NewCount; i++)
            {
                float width = data.GenerationsWidth[i];

                RectTransform head;
                if (i < PrevCount)
                {
                    head = GenerationsHeads[i];
                }
                else
                {
                    head = GenerationHeadPrefab.Spawn<RectTransform>(GenerationsHead);

                    head.name = $"Generation #{i + 1}";
                    head.GetComponentInChildren<Text>().text = HUD.Localization.Get($"Generation.{i + 1}");
                    GenerationsHeads.Add(head);
                }

                head.GetComponent<LayoutElement>().minWidth = width;
                Vector2 size = head.sizeDelta;
                size.x = width;
                head.sizeDelta = size;

                RectTransform back;
                if (i < PrevCount)
                {
                    back = GenerationsBacks[i];
                }
                else
                {
                    back = GenerationBackPrefab.Spawn<RectTransform>(GenerationsBack);

                    back.name = $"Generation #{i + 1}";
                    GenerationsBacks.Add(back);
                }

                back.GetComponent<LayoutElement>().minWidth = width;
                Color color = back.GetComponentInChildren<Image>().color;
                // Alphas repeat by modulo. With two alphas, generations alternate, and i = 2 uses
                // BackAlpha[0] again.
                color.a = BackAlpha[i % BackAlpha.Length];
                back.GetComponentInChildren<Image>().color = color;

                size = back.sizeDelta;
                size.x = width;
                back.sizeDelta = size;
            }

            // Runs PrevCount - NewCount times, removing columns from the end of both lists.
            for (int i = NewCount; i < PrevCount; i++)
            {
                GenerationsHeads.Last().Recycle();
                GenerationsHeads.RemoveLast();
                GenerationsBacks.Last().Recycle();
                GenerationsBacks.RemoveLast();
            }

            TreeView.SetData(data.TechTree);
        }

        /// <summary>
        /// A toggle listener acts only when its value becomes true, so a toggle switched off by
        /// another does nothing. The chosen side is saved before the redraw.
        /// </summary>
        private void Start()
        {
            ProgressManager.HelicoptersTreeUpdated.AddListener(Refresh);

            for (int i = 0, count = SidesToggles.N(); i < count; i++)
            {
                int index = i;
                // Unity runs OnEnable before Start, so CurrentSide already holds the saved side
                // when the toggles are synced here.
                SidesToggles[i].isOn = (CurrentSide == i);
                SidesToggles[i].onValueChanged.AddListener((value) =>
                {
                    if (value)
                    {
                        CurrentSide = index;
                        GameSettings.LastOpenedProgressSide(CurrentSide);

                        List<NationalTree> data = Data;

                        for (int j = 0, treesCount = data.Count(); j < treesCount; j++)
                        {
                            NationalTree tree = data[j];
                            if ((int) tree.Nation == CurrentSide + 1)
                            {
                                Refresh(tree, CurrentSide);
                                break;
                            }
                        }
                    }
                });
            }

            // Next and previous do the same flip between the first two toggles, which assumes
            // exactly two sides.
            sideNext.onClick.AddListener(() =>
            {
                if (SidesToggles[0].isOn)
                    SidesToggles[1].isOn = true;
                else
                    SidesToggles[0].isOn = true;
            });

            sidePrev.onClick.AddListener(() =>
            {
                if (SidesToggles[0].isOn)
                    SidesToggles[1].isOn = true;
                else
                    SidesToggles[0].isOn = true;
            });
        }

        private void OnEnable()
        {
            if (ProgressManager.Instance == null)
            {
                // просто игнорим рефреш, мы вне игры
                return;
            }

            CurrentSide = GameSettings.LastProgressSide;
            Refresh();
        }

        /// <summary>
        /// The event is static and would outlive this component, so the listener must be removed.
        /// </summary>
        private void OnDestroy()
        {
            ProgressManager.HelicoptersTreeUpdated.RemoveListener(Refresh);
        }

        #endregion
    }

    /// <summary>
    /// Serializable bundle of per-generation widths, a background index and tree data, editable in
    /// the Inspector.
    /// </summary>
    [Serializable]
    public class HelicoptersTreeData
    {
        public float[] GenerationsWidth;

        public int BackgroundIndex;

        public TreeData TreeData;
    }
}
