/*
 * Keeps the on/off state of the nation and generation filter buttons, using each button's "Active"
 * child as its visual flag. Nations are counted from 0, while generations are counted from 1
 * (button i is generation i + 1). Clicks change no state here: they pass the index and current
 * flag to OnNationClicked or OnGenerationClicked, and state changes only through the Set methods.
 * Initialization reads the starting flags from the scene once. Set and Get methods run it on
 * demand, so they also work if called before Awake.
 */
using JEM.Unity.UI;
using System;
using System.Collections.Generic;
using CombatHelicopters.Common;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Squad
{
    public class FilterPanelController : MonoBehaviour
    {
        /// <summary>
        /// Receives the index and the flag as it was before the click, so a handler that wants a
        /// toggle passes the negated value to SetNation.
        /// </summary>
        public Action<int, bool> OnNationClicked = (a, b) => { };
        public Action<int, bool> OnGenerationClicked = (a, b) => { };

        public List<Button> NationButtons;
        public List<Button> GenerationButtons;

        private List<GameObject> NationActive = new List<GameObject>();
        private List<GameObject> GenerationActive = new List<GameObject>();

        /// <summary>
        /// Lists follow the order of the calls, not index order, and the Set methods keep them free
        /// of duplicates.
        /// </summary>
        private List<int> ActiveNations = new List<int>();
        private List<int> ActiveGenerations = new List<int>();

        /// <summary>
        /// Makes the setup run once, so button listeners are never added twice.
        /// </summary>
        private bool IsInitialized = false;

        private void Awake()
        {
            InitializeIfNeeded();
        }

        private void InitializeIfNeeded()
        {
            if (IsInitialized)
                return;

            NationActive.Clear();
            for (int i = 0, n = NationButtons.Count; i < n; i++)
            {
                Button button = NationButtons[i];
                GameObject go = button.transform.Find("Active").gameObject;
                NationActive.Add(go);
                if (go.activeSelf)
                {
                    ActiveNations.Add(i);
                }
                // Copying the loop variable gives each lambda its own index instead of the value
                // the loop ends with.
                int index = i;
                button.onClick.AddListener(() => NationClicked(index));
            }

            GenerationActive.Clear();
            for (int i = 0, n = GenerationButtons.Count; i < n; i++)
            {
                Button button = GenerationButtons[i];
                GameObject go = button.transform.Find("Active").gameObject;
                GenerationActive.Add(go);
                if (go.activeSelf)
                {
                    ActiveGenerations.Add(i + 1);
                }
                // Generation buttons report their 1-based number: the third button passes 3.
                int index = i + 1;
                button.onClick.AddListener(() => GenerationClicked(index));
            }

            IsInitialized = true;
        }

        public void SetInteractable(bool isInteractable)
        {
            NationButtons.ForEach(button => button.interactable = isInteractable);
            GenerationButtons.ForEach(button => button.interactable = isInteractable);
        }

        /// <summary>
        /// Expects a 0-based nation index; values outside the button count throw on the list
        /// access.
        /// </summary>
        public void SetNation(int nation, bool active)
        {
            InitializeIfNeeded();
            NationActive[nation].SetActive(active);
            if (active)
            {
                if (!ActiveNations.Contains(nation))
                {
                    ActiveNations.Add(nation);
                }
            }
            else
            {
                ActiveNations.Remove(nation);
            }
        }

        public void SetAllNations(bool active)
        {
            InitializeIfNeeded();
            ActiveNations.Clear();
            for (int i = 0; i < NationActive.Count; i++)
            {
                NationActive[i].SetActive(active);
                if (active)
                {
                    ActiveNations.Add(i);
                }
            }
        }

        /// <summary>
        /// Subtracts one to reach the button, so generation 1 maps to the first button and 0
        /// throws.
        /// </summary>
        public void SetGeneration(int generation, bool active)
        {
            InitializeIfNeeded();
            GenerationActive[generation - 1].SetActive(active);
            if (active)
            {
                if (!ActiveGenerations.Contains(generation))
                {
                    ActiveGenerations.Add(generation);
                }
            }
            else
            {
                ActiveGenerations.Remove(generation);
            }
        }

        public void SetAllGenerations(bool active)
        {
            InitializeIfNeeded();
            ActiveGenerations.Clear();
            for (int i = 0; i < GenerationActive.Count; i++)
            {
                GenerationActive[i].SetActive(active);
                if (active)
                {
                    ActiveGenerations.Add(i + 1);
                }
            }
        }

        /// <summary>
        /// Returns the live internal list, so callers see later changes and any edits they make to
        /// it are kept here.
        /// </summary>
        public List<int> GetActiveNations()
        {
            InitializeIfNeeded();
            return ActiveNations;
        }

        public List<int> GetActiveGenerations()
        {
            InitializeIfNeeded();
            return ActiveGenerations;
        }

        private void NationClicked(int nation)
        {
            bool active = NationActive[nation].activeSelf;
            OnNationClicked(nation, active);
        }

        private void GenerationClicked(int generation)
        {
            bool active = GenerationActive[generation - 1].activeSelf;
            OnGenerationClicked(generation, active);
        }
    }
}
