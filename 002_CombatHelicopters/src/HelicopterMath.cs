using UnityEngine;

/// <summary>
/// Общие методы для расчетов поведения вертолета
/// </summary>
public abstract class HelicopterMath : MonoBehaviour
{
    /// <summary>
    /// Ограничение скорости вращения при помощи трения
    /// </summary>
    protected float LimitSpeed(float oldValue, float bound, float accel, float floating, float timePart)
    {
        float ret = oldValue;

        // Outside plus or minus bound the value is pulled toward the band by accel*timePart;
        // inside it is replaced by floating outright.
        if (ret > bound)
        {
            ret -= accel * timePart;
        }
        else
        if (ret < -bound)
        {
            ret += accel * timePart;
        }
        else
        {
            ret = floating;
        }

        return ret;
    }

    /// <summary>
    /// Переключательный режим для различных операций
    /// </summary>
    /// <param name="cycle">Длина активного и пассивного периода</param>
    protected float Floating(int cycle, float baseValue)
    {
        int timeOn = cycle / 2;
        int cycle2 = cycle * 2;

        // Sign flips every cycle seconds over a period of 2*cycle; integer division means an odd
        // cycle gives timeOn = cycle/2 rounded down, and cycle below 2 makes timeOn zero and
        // divides by zero.
        float mirror = (Time.time % cycle2) > cycle ? -1.0f : 1.0f;
        // Triangular ramp: rises 0 to 1 over timeOn, then falls; e.g. cycle 4, t 1 gives 0.5.
        float volume =
            (Time.time % (cycle)) > (timeOn) ?
            ((timeOn) - Time.time % (timeOn)) / (timeOn) :
            Time.time % (timeOn) / (timeOn);

        return baseValue * mirror * volume;
    }

    /// <summary>
    /// Увеличение значения с учетом ускорения и замедления
    /// </summary>
    /// <param name="oldValue">Исходное значение</param>
    /// <param name="accel">Значение увеличения</param>
    /// <param name="deccel">Дополнительное ускорение, если изменение было отрицательным</param>
    /// <param name="limit">Ограничение скорости</param>
    /// <param name="timePart">Часть времени для данного расчета (Time.deltaTime)</param>
    protected float IncreaseOrLimit(float oldValue, float accel, float deccel, float limit, float timePart)
    {
        // Разгон в направлении изменения
        float actualAccel = accel;
        // Extra deccel applies while the value is still negative, so reversing direction is faster
        // than plain acceleration.
        if (oldValue < 0.0f)
        {
            actualAccel += deccel;
        }

        // Примененяем ускорение в пределах лимита
        float newValue = oldValue + actualAccel * timePart;
        // Only the upper limit is clamped; the result may stay below any lower value.
        if (newValue > limit)
        {
            newValue = limit;
        }

        return newValue;
    }

    /// <summary>
    /// Снижение значения с учетом ускорения и замедления
    /// </summary>
    /// <param name="oldValue">Исходное значение</param>
    /// <param name="deccel">Значение снижения</param>
    /// <param name="accel">Дополнительное снижение уменьшения, если изменение было положительным</param>
    /// <param name="limit">Ограничение скорости</param>
    /// <param name="timePart">Часть времени для данного расчета (Time.deltaTime)</param>
    protected float DecreaseOrLimit(float oldValue, float deccel, float accel, float limit, float timePart)
    {
        // Разгон в направлении изменения
        float actualAccel = deccel;
        if (oldValue > 0.0f)
        {
            actualAccel += accel;
        }

        // Примененяем ускорение в пределах лимита
        float newValue = oldValue - actualAccel * timePart;
        // Mirror of IncreaseOrLimit: limit here is a floor, and extra accel applies while still
        // positive.
        if (newValue < limit)
        {
            newValue = limit;
        }

        return newValue;
    }

    /// <summary>
    /// Разностный угол для кратчайшего вращения
    /// </summary>
    protected static float AngleDifference(float direction1, float direction2)
    {
        // Расчет разности между курсами вертолета и прицела
        float difference = direction2 - direction1;

        // Конвертация в общепринятую систему угла
        if (Mathf.Abs(difference) > 180.0f)
        {
            // Wraps into -180..180 for the shortest turn; e.g. 350 minus 10 = 340 becomes -20.
            // Assumes inputs within one turn of each other.
            difference = Mathf.Sign(difference) * (Mathf.Abs(difference) - 360.0f);
        }

        return difference;
    }
}
