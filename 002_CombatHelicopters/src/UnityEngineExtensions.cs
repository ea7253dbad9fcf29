/*
 * Adds coroutine tweens for a ScrollRect's position and for a SpriteRenderer's opacity and color,
 * plus StringBuilder clearing and path escaping. Each tween records its start value and, once per
 * frame, adds Time.deltaTime to the elapsed time and applies start plus range times ease(elapsed /
 * duration). It then sets the final value and invokes the optional callback. Nothing happens until
 * the returned IEnumerator is run, for example by StartCoroutine. Overloads that take an EaseType,
 * or no ease, build an Easer and defer to the Easer version.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using UnityEngine.UI;
using JEM.Unity.Extension;
using Object = UnityEngine.Object;

public static class ScrollRectMotionExtensions
{
	public static IEnumerator ScrollTo(this ScrollRect scrollRect, Vector2 target, float duration, Easer ease, System.Action finishDelegate = null)
	{
		float elapsed = 0f;
		Vector2 start = scrollRect.normalizedPosition;
		Vector2 range = target - start;

		// A duration of zero or less skips the loop and jumps straight to target.
		while(elapsed < duration)
		{
			// MoveTowards caps elapsed at duration, so the last frame feeds ease exactly 1; with
			// duration 0.5 and frames of 0.2 s, ease receives 0.4, 0.8 and then 1.
			elapsed = Mathf.MoveTowards(elapsed, duration, Time.deltaTime);
			scrollRect.normalizedPosition  = start + range * ease(elapsed / duration);
			yield return 0;
		}

		// Setting the target after the loop makes the end state exact whatever ease(1) returns.
		scrollRect.normalizedPosition = target;
		if (finishDelegate != null)
			finishDelegate();
	}

	public static IEnumerator ScrollTo(this ScrollRect scrollRect, Vector2 target, float duration, System.Action finishDelegate = null)
	{
		// This overload passes Ease.Linear as the Easer, and the EaseType overload converts the
		// enum with Ease.FromType.
		return scrollRect.ScrollTo(target, duration, Ease.Linear, finishDelegate);
	}

	public static IEnumerator ScrollTo(this ScrollRect scrollRect, Vector2 target, float duration, EaseType ease = EaseType.Linear, System.Action finishDelegate = null)
	{
		return scrollRect.ScrollTo(target, duration, Ease.FromType(ease), finishDelegate);
	}
}

public static class SpriteRendererMotionExtensions
{
	public static IEnumerator OpacityTo(this SpriteRenderer renderer, float value, float duration, Easer ease, System.Action finishDelegate = null)
	{
		float elapsed = 0f;
		float start = renderer.color.a;
		float range = value - start;
		while(elapsed < duration)
		{
			elapsed = Mathf.MoveTowards(elapsed, duration, Time.deltaTime);
			// Red, green and blue are read from the renderer each frame, so only alpha is
			// interpolated and color changes made meanwhile are kept.
			renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, start + range * ease(elapsed / duration));
			yield return 0;
		}
		renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, value);
		finishDelegate?.Invoke();
	}

	public static IEnumerator OpacityTo(this SpriteRenderer renderer, float value, float duration, EaseType ease = EaseType.Linear, System.Action finishDelegate = null)
	{
		return renderer.OpacityTo(value, duration, Ease.FromType(ease), finishDelegate);
	}

	public static IEnumerator ColorTo(this SpriteRenderer renderer, Color color, float duration, Easer ease, System.Action finishDelegate = null)
	{
		float elapsed = 0f;
		Color start = renderer.color;
		Color range = color - start;
		while(elapsed < duration)
		{
			elapsed = Mathf.MoveTowards(elapsed, duration, Time.deltaTime);
			// Color arithmetic works per channel, so all four channels, alpha included, move from
			// start toward color.
			renderer.color = start + range * ease(elapsed / duration);
			yield return 0;
		}
		renderer.color = color;
		finishDelegate?.Invoke();
	}

	public static IEnumerator ColorTo(this SpriteRenderer renderer, Color color, float duration, EaseType ease = EaseType.Linear, System.Action finishDelegate = null)
	{
		return renderer.ColorTo(color, duration, Ease.FromType(ease), finishDelegate);
	}

	public static IEnumerator ColorSaveAlphaTo(this SpriteRenderer renderer, Color color, float duration, Easer ease, System.Action finishDelegate = null)
	{
		float elapsed = 0f;
		Color start = renderer.color;
		Color range = color - start;
		while(elapsed < duration)
		{
			elapsed = Mathf.MoveTowards(elapsed, duration, Time.deltaTime);
			// Each frame's color, and the final one, passes through SetAlpha with the renderer's
			// current alpha.
			renderer.color = (start + range * ease(elapsed / duration)).SetAlpha(renderer.color.a);
			yield return 0;
		}
		renderer.color = color.SetAlpha(renderer.color.a);
		finishDelegate?.Invoke();
	}

	public static IEnumerator ColorSaveAlphaTo(this SpriteRenderer renderer, Color color, float duration, EaseType ease = EaseType.Linear, System.Action finishDelegate = null)
	{
		return renderer.ColorSaveAlphaTo(color, duration, Ease.FromType(ease), finishDelegate);
	}
}

public static class StringExtensions
{
	public static StringBuilder Clear(this StringBuilder instance)
	{
		// Setting Length to 0 empties the builder, which is then returned for chaining; where
		// StringBuilder has its own Clear instance method, C# picks that over this extension.
		instance.Length = 0;
		return instance;
	}

	/// <summary>
	/// EscapePath applies these pairs in order, so each later pair sees the output of the earlier
	/// ones.
	/// </summary>
	private static readonly System.Tuple<string, string>[] EscapeSubstrings =
	{
		new System.Tuple<string, string>("#", "%23")
	};

	public static string EscapePath(this string instance)
	{
		string result = instance;
		for (int i = 0, count = EscapeSubstrings.N(); i < count; ++i)
		{
			var pair = EscapeSubstrings[i];
			// For example, "a#b" becomes "a%23b"; a null instance throws here, on the Replace
			// call.
			result = result.Replace(pair.Item1, pair.Item2);
		}

		return result;
	}
}
