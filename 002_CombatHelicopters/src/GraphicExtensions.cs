using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public static class GraphicExtensions
{
    /// <param name="graphic">Графика обьекта</param>
    /// <param name="value">Значение прозрачности</param>
    /// <param name="duration">Длительность</param>
    /// <param name="ease">Изменение</param>
    /// <param name="finishDelegate">Делегат при окончании</param>
    public static IEnumerator OpacityTo(this Graphic graphic, float value, float duration, Easer ease, System.Action finishDelegate = null)
    {
        // The iterator body runs lazily, so the starting alpha is read at the first MoveNext, not
        // at call time.
        var elapsed = 0f;
        var start = graphic.color.a;
        var range = value - start;
        // A zero or negative duration skips the loop and snaps straight to the target.
        while (elapsed < duration)
        {
            // MoveTowards clamps elapsed to duration, so ease never gets more than 1. With
            // duration 0.5 and deltaTime 0.2, elapsed goes 0.2, 0.4, 0.5.
            elapsed = Mathf.MoveTowards(elapsed, duration, Time.deltaTime);
            // Only alpha is eased; RGB is reread each frame so colour changes made meanwhile are
            // kept.
            graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, start + range * ease(elapsed / duration));
            yield return 0;
        }
        // Assigned exactly, so the target holds whatever the easer returns at 1.
        graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, value);
        if (finishDelegate != null) finishDelegate();
    }
    /// <param name="graphic">Графика обьекта</param>
    /// <param name="value">Значение прозрачности</param>
    /// <param name="duration">Длительность</param>
    /// <param name="ease">Тип изменения</param>
    /// <param name="finishDelegate">Делегат при окончании</param>
    public static IEnumerator OpacityTo(this Graphic graphic, float value, float duration, EaseType ease = EaseType.Linear, System.Action finishDelegate = null)
    {
        // Resolves the easing type to an Easer and defers to the overload above.
        return graphic.OpacityTo(value, duration, Ease.FromType(ease), finishDelegate);
    }
    /// <param name="graphic">Графика обьекта</param>
    /// <param name="color">Значения цвета</param>
    /// <param name="duration">Длительность</param>
    /// <param name="ease">Изменение</param>
    /// <param name="finishDelegate">Делегат при окончании</param>
    public static IEnumerator ColorTo(this Graphic graphic, Color color, float duration, Easer ease, System.Action finishDelegate = null)
    {
        var elapsed = 0f;
        var start = graphic.color;
        // Color arithmetic is per channel, alpha included.
        var range = color - start;
        while (elapsed < duration)
        {
            elapsed = Mathf.MoveTowards(elapsed, duration, Time.deltaTime);
            graphic.color = start + range * ease(elapsed / duration);
            yield return 0;
        }
        graphic.color = color;
        if (finishDelegate != null) finishDelegate();
    }
    /// <param name="graphic">Графика обьекта</param>
    /// <param name="color">Значения цвета</param>
    /// <param name="duration">Длительность</param>
    /// <param name="ease">Тип изменения</param>
    /// <param name="finishDelegate">Делегат при окончании</param>
    public static IEnumerator ColorTo(this Graphic graphic, Color color, float duration, EaseType ease = EaseType.Linear, System.Action finishDelegate = null)
    {
        return graphic.ColorTo(color, duration, Ease.FromType(ease), finishDelegate);
    }
}
