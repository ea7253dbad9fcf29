/*
 * Coroutine extensions that animate an Image's fillAmount toward a target over a duration, shaped
 * by an easing function. The first overload turns an EaseType into an Easer. The returned
 * enumerator must be run as a coroutine.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.HeliborneCommon.Utils.Extensions.Motion
{
    public static class ImageMotionExtensions
    {
        public static IEnumerator FillTo(this Image image, float value, float duration,
            EaseType ease = EaseType.Linear, Action finishDelegate = null, bool waitOneFrame = true)
        {
            return FillTo(image, value, duration, Ease.FromType(ease), finishDelegate, waitOneFrame);
        }

        /// <summary>
        /// The start value is read after the optional one-frame wait. Elapsed time rises by
        /// deltaTime but never past duration. For example, going from 0.2 to 1 over 0.5 seconds
        /// with linear easing, the fill at 0.25 seconds is 0.6. A duration of 0 or less skips the
        /// loop.
        /// </summary>
        public static IEnumerator FillTo(this Image image, float value, float duration,
            Easer ease, Action finishDelegate = null, bool waitOneFrame = true)
        {
            if (waitOneFrame)
                yield return null;

            float elapsed = 0;
            float start = image.fillAmount;
            float range = value - start;

            while (elapsed < duration)
            {
                elapsed = Mathf.MoveTowards(elapsed, duration, Time.deltaTime);
                image.fillAmount = start + range * ease(elapsed / duration);
                
                yield return null;
            }

            // Snaps exactly to the target whatever the easer returns at 1, then calls the
            // callback.
            image.fillAmount = value;
            finishDelegate?.Invoke();
        }
    }
}
