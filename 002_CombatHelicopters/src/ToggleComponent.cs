using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;

public abstract class ToggleComponent : ModernBehaviour {

	/// <summary>
	/// How much to step (delta index) each time when call Toggle().
	/// </summary>
	public int Step = 1;

	/// <summary>
	/// Index to set when no values was set with SetToggle().
	/// </summary>
	public int StartingIndex = 0;

	/// <summary>
	/// The total length of things like array, that will be used to control index bounds.
	/// </summary>
	public virtual int Length {
		// Subclasses are expected to override this. The default logs a warning and reports 0.
		get {
			Debug.LogWarning("Length not implemented in " + GetType().Name);
			return 0;
		}
	}

	/// <summary>
	/// Current index that was set via SetToggle() method.
	/// </summary>
	public int CurrentIndex { get; protected set; }

	/// <summary>
	/// Lets Init keep a value set through SetToggle before Init ran, instead of resetting it to
	/// StartingIndex.
	/// </summary>
	protected bool WasChanged = false;

	protected void Init() {
		if (WasChanged == false) {
			SetToggle(StartingIndex);
		}
	}

	/// <summary>
	/// Sets index by delta of CurrentIndex += Step, overflows.
	/// </summary>
	/// <returns>The index that was set.</returns>
	public int Toggle() {
		// Step may be negative to walk backwards. Bounds are applied by SetToggle, not here.
		SetToggle(CurrentIndex + Step);
		return CurrentIndex;
	}

	/// <summary>
	/// Sets index to one or zero based on value.
	/// </summary>
	/// <param name="active">If true, Index is set to 1, otherwise - to 0.</param>
	public void Toggle(bool active) {
		SetToggle(active ? 1 : 0);
	}

	/// <summary>
	/// Explicitly sets index of the toggle, it will be overflown in [0, Length-1] range.
	/// Use <see cref="GetToggle()"/> to get
	/// the current value.
	/// </summary>
	/// <param name="index">Index to set.</param>
	public void SetToggle(int index) {
		index = index.ToArrayIndex(Length);

		CurrentIndex = index;
		WasChanged = true;

		// Runs after CurrentIndex and WasChanged are updated, so overrides read the new index. It
		// fires even when the index did not change.
		IndexChanged();
	}

	/// <summary>
	/// Gets index of the toggle. Can be used after any of SetToggle or Toggle methods.
	/// </summary>
	/// <returns>The index that was set.</returns>
	public int GetToggle() {
		return CurrentIndex;
	}

	/// <summary>
	/// Returns true if toggle is positive.
	/// </summary>
	/// <returns>True if toggle is positive.</returns>
	public bool GetToggleBool() {
		// True for any index above 0, not just 1.
		return CurrentIndex > 0;
	}

	protected virtual void IndexChanged() { Debug.LogWarning("Index changed not implemented in " + GetType().Name); }
}
