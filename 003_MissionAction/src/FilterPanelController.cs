/*
 * Nation and generation filter buttons, each with an "Active" child that shows its state. Nations
 * are numbered by button index from 0, and generations by index + 1. Clicking does not change any
 * state; it reports the number and current flag through OnNationClicked or OnGenerationClicked,
 * and other code applies changes through SetNation or SetGeneration. Setup runs once, in Awake or
 * in the first setter or getter, whichever comes first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FilterPanelController : MonoBehaviour
{
	public List<Button> NationButtons;

	public List<Button> GenerationButtons;

	/// <summary>
	/// Prevents listeners from being added twice when a setter runs before Awake.
	/// </summary>
	private bool IsInitialized;

	public Action<int, bool> OnNationClicked = delegate
	{
	};

	public Action<int, bool> OnGenerationClicked = delegate
	{
	};

	private List<GameObject> NationActive = new List<GameObject>();

	private List<GameObject> GenerationActive = new List<GameObject>();

	/// <summary>
	/// Nation numbers, 0-based and matching NationActive indices.
	/// </summary>
	private List<int> ActiveNations = new List<int>();

	/// <summary>
	/// Generation numbers, 1-based, so generation g uses GenerationActive[g - 1].
	/// </summary>
	private List<int> ActiveGenerations = new List<int>();

	private void Awake()
	{
		InitializeIfNeeded();
	}

	private void InitializeIfNeeded()
	{
		if (IsInitialized)
		{
			return;
		}
		NationActive.Clear();
		for (int i = 0; i < NationButtons.Count; i++)
		{
			Button button = NationButtons[i];
			GameObject gameObject = button.transform.Find("Active").gameObject;
			NationActive.Add(gameObject);
			// The initial filter state comes from whichever "Active" children are already on.
			if (gameObject.activeSelf)
			{
				ActiveNations.Add(i);
			}
			// Copied to a local so that each closure captures its own number rather than the loop
			// variable.
			int index = i;
			button.onClick.AddListener(delegate
			{
				NationClicked(index);
			});
		}
		GenerationActive.Clear();
		for (int j = 0; j < GenerationButtons.Count; j++)
		{
			Button button2 = GenerationButtons[j];
			GameObject gameObject2 = button2.transform.Find("Active").gameObject;
			GenerationActive.Add(gameObject2);
			if (gameObject2.activeSelf)
			{
				ActiveGenerations.Add(j + 1);
			}
			int index = j + 1;
			button2.onClick.AddListener(delegate
			{
				GenerationClicked(index);
			});
		}
		IsInitialized = true;
	}

	public void SetInteractable(bool isInteractable)
	{
		NationButtons.ForEach(delegate(Button b)
		{
			b.interactable = isInteractable;
		});
		GenerationButtons.ForEach(delegate(Button b)
		{
			b.interactable = isInteractable;
		});
	}

	public void SetNation(int nation, bool active)
	{
		InitializeIfNeeded();
		// nation is used directly as an index, so a value outside the list throws.
		NationActive[nation].SetActiveWithTest(active);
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
			NationActive[i].SetActiveWithTest(active);
			if (active)
			{
				ActiveNations.Add(i);
			}
		}
	}

	public void SetGeneration(int generation, bool active)
	{
		InitializeIfNeeded();
		// For example, generation 3 drives the third button.
		GenerationActive[generation - 1].SetActiveWithTest(active);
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
			GenerationActive[i].SetActiveWithTest(active);
			if (active)
			{
				ActiveGenerations.Add(i + 1);
			}
		}
	}

	public List<int> GetActiveNations()
	{
		InitializeIfNeeded();
		// Returns the internal list itself, so callers see later changes and can alter it.
		return ActiveNations;
	}

	public List<int> GetActiveGenerations()
	{
		InitializeIfNeeded();
		return ActiveGenerations;
	}

	private void NationClicked(int nation)
	{
		// The flag is the state before the click, because this class does not toggle anything
		// itself.
		bool flag = NationActive[nation].activeSelf;
		OnNationClicked(nation, flag);
	}

	private void GenerationClicked(int generation)
	{
		bool flag = GenerationActive[generation - 1].activeSelf;
		OnGenerationClicked(generation, flag);
	}
}
