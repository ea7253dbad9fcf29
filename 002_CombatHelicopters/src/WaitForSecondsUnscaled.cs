using UnityEngine;

/// <summary>
/// A coroutine wait measured in unscaled time, so it also ends while the game is paused at
/// timeScale 0. The wait starts when the coroutine first yields it.
/// </summary>
public class WaitForSecondsUnscaled : CustomYieldInstruction
{
	private readonly float _seconds;
	private float _end = -1f;

	public WaitForSecondsUnscaled(float seconds)
	{
		_seconds = seconds;
	}

	public override bool keepWaiting
	{
		get
		{
			if (_end < 0f)
			{
				_end = Time.unscaledTime + _seconds;
			}
			return Time.unscaledTime < _end;
		}
	}
}
