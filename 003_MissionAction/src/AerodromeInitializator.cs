/*
 * Loads the Aerodrome scene additively on Start and reports progress through CurrentState. It
 * becomes Started as loading begins; after loading and one frame, switcher.Initialize runs, and
 * one frame later the state becomes Loaded.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AerodromeInitializator : Singleton<AerodromeInitializator>
{
	public enum State
	{
		NotStarted,
		Started,
		Loaded
	}

	public AerodromeCameraSwitcher switcher;

	private State CurrentStateValue;

	private Action<AerodromeInitializator, State> OnAerodromeStateChanged = delegate
	{
	};

	private string SceneName = "Aerodrome";

	public State CurrentState
	{
		get
		{
			return CurrentStateValue;
		}
		private set
		{
			if (CurrentStateValue != value)
			{
				CurrentStateValue = value;
				OnAerodromeStateChanged(this, value);
			}
		}
	}

	public void SubscribeOnAerodromeStateChanged(Action<AerodromeInitializator, State> callback)
	{
		// Each new subscriber is called at once with the current state, so late subscribers still
		// learn it; the setter notifies only on real changes.
		OnAerodromeStateChanged = (Action<AerodromeInitializator, State>)Delegate.Combine(OnAerodromeStateChanged, callback);
		callback(this, CurrentState);
	}

	private IEnumerator Start()
	{
		AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(SceneName, LoadSceneMode.Additive);

		CurrentState = State.Started;

		yield return asyncOperation;

		yield return null;

		switcher.Initialize(this);

		yield return null;

		CurrentState = State.Loaded;
	}
}
