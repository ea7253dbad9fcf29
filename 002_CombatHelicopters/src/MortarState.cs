/*
 * Tracks a mortar's state in two layers. RealState changes at once, while VisibleState follows
 * after a random delay through the mortar's single pending state change. OnVisibleStateChanged
 * fires only when the visible value actually changes. Shooting requires both layers to be Ready.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class MortarState
{
	public enum State
	{
		Unknown,
		Taken,
		Ready,
		DeadZone,
		TooFar,
		Obstacle,
		Shooting,
		Reloading,
		OutOfReach,
		Inactive,
		TooClose
	}

	private State _VisibleState;

	public Action<State> OnVisibleStateChanged = delegate
	{
	};

	public float Distance;

	public bool Taken;

	public MortarController Mortar { get; private set; }

	public State RealState { get; private set; }

	public State VisibleState
	{
		get
		{
			return _VisibleState;
		}
		private set
		{
			if (_VisibleState != value)
			{
				_VisibleState = value;
				OnVisibleStateChanged(value);
			}
		}
	}

	public bool IsVisiblyOurs => IsOursState(VisibleState);

	public bool IsReallyOurs => IsOursState(RealState);

	/// <summary>
	/// Unknown, Taken, Inactive and OutOfReach count as not ours; every other state does.
	/// </summary>
	private static bool IsOursState(State state)
	{
		if (state != State.Unknown && state != State.Taken && state != State.Inactive)
		{
			return state != State.OutOfReach;
		}
		return false;
	}

	public MortarState(MortarController mortar)
	{
		Mortar = mortar;
		Mortar.StopStateChange();
	}

	/// <summary>
	/// A delayed call that repeats the current real state keeps the pending change instead of
	/// restarting its delay. The default delay is 0.5 to 1.5 seconds.
	/// </summary>
	public void SetState(State state, bool immediately = false, float minUpdateTime = 0.5f, float maxUpdateTime = 1.5f)
	{
		if (immediately)
		{
			Mortar.StopStateChange();
			RealState = (VisibleState = state);
		}
		else if (RealState != state)
		{
			RealState = state;
			Mortar.CallStateChange(delegate
			{
				VisibleState = state;
			}, Random.Range(minUpdateTime, maxUpdateTime));
		}
	}

	public void ResetState()
	{
		SetState(State.Unknown, immediately: true);
	}

	public void Clear()
	{
		Taken = false;
	}

	public bool CanShoot()
	{
		if (VisibleState == State.Ready)
		{
			return RealState == State.Ready;
		}
		return false;
	}
}
