/*
 * Coroutine waits and time-driven oscillators. Wait and WaitUntil yield once per frame, while Loop
 * and Wave compute a value from Time.time alone, so they keep no state and can be called every
 * frame.
 */
using UnityEngine;
using System;
using System.Collections;

public static class MotionExtensions
{
    public static float FrameTime = 1.0f / 60f;
    public static IEnumerator Wait(float duration)
    {
        while (duration > 0)
        {
            // Counts down by frame time, so the wait can overrun by up to one frame; a zero or
            // negative duration ends at once.
            duration -= Time.deltaTime;
            yield return 0;
        }
    }

    public static IEnumerator WaitUntil(Predicate predicate)
    {
        while (!predicate()) yield return 0;
    }

    /// <summary>
    /// Sawtooth that moves from 'from' toward 'to' at |to-from|/duration per second and wraps;
    /// offsetPercent shifts the phase by that fraction of duration. Example: duration 2, from 0, to
    /// 10, time 3 gives abs 15, then 0 + 15 - 10*1 = 5.
    /// </summary>
    public static float Loop(float duration, float from, float to, float offsetPercent)
    {
        var range = to - from;
        var abs = (Time.time + duration * offsetPercent) * (Mathf.Abs(range) / duration);
        if (range > 0)
        {
            return from + abs - range * Mathf.FloorToInt(abs / range);
        }
        else
        {
            // For a descending range, the same wrapped distance is subtracted from 'from'.
            return from - ((abs - Mathf.Abs(range) * Mathf.FloorToInt(abs / Mathf.Abs(range))));
        }
    }

    public static float Loop(float duration, float from, float to)
    {
        return Loop(duration, from, to, 0);
    }

    /// <summary>
    /// The vector and quaternion overloads use the 0..1 sawtooth as an interpolation factor.
    /// </summary>
    public static Vector3 Loop(float duration, Vector3 from, Vector3 to, float offsetPercent)
    {
        return Vector3.Lerp(from, to, Loop(duration, 0, 1, offsetPercent));
    }

    public static Vector3 Loop(float duration, Vector3 from, Vector3 to)
    {
        return Vector3.Lerp(from, to, Loop(duration, 0, 1));
    }

    public static Quaternion Loop(float duration, Quaternion from, Quaternion to, float offsetPercent)
    {
        return Quaternion.Lerp(from, to, Loop(duration, 0, 1, offsetPercent));
    }

    public static Quaternion Loop(float duration, Quaternion from, Quaternion to)
    {
        return Quaternion.Lerp(from, to, Loop(duration, 0, 1));
    }

    /// <summary>
    /// Sine wave centred midway between from and to, with half the range as amplitude and one cycle
    /// per duration; for example from 0 to 10 gives 5 + 5*sin, so it returns 5 at time 0 with no
    /// offset.
    /// </summary>
    public static float Wave(float duration, float from, float to, float offsetPercent)
    {
        var range = (to - from) / 2f;
        var value = (Time.time + duration * offsetPercent) / duration * (2f * Mathf.PI);
        return from + range + Mathf.Sin(value) * range;
    }

    public static float Wave(float duration, float from, float to)
    {
        return Wave(duration, from, to, 0);
    }

    /// <summary>
    /// Wave(…, 0, 1) stays within 0..1, so these overloads swing between the two endpoints.
    /// </summary>
    public static Vector3 Wave(float duration, Vector3 from, Vector3 to, float offsetPercent)
    {
        return Vector3.Lerp(from, to, Wave(duration, 0, 1, offsetPercent));
    }

    public static Vector3 Wave(float duration, Vector3 from, Vector3 to)
    {
        return Vector3.Lerp(from, to, Wave(duration, 0, 1));
    }

    public static Quaternion Wave(float duration, Quaternion from, Quaternion to, float offsetPercent)
    {
        return Quaternion.Lerp(from, to, Wave(duration, 0, 1, offsetPercent));
    }

    public static Quaternion Wave(float duration, Quaternion from, Quaternion to)
    {
        return Quaternion.Lerp(from, to, Wave(duration, 0, 1));
    }
}
