/*
 * Stateless helpers for helicopter motion scripts that inherit this abstract MonoBehaviour. Each
 * takes the current value and the frame's time slice and returns the next value, so the caller
 * must store the result itself.
 */
using UnityEngine;

public abstract class HelicopterMath  : MonoBehaviour {

    /// <summary>
    /// Outside ±bound, each call pulls the value back toward the range by accel*timePart. Inside
    /// the range, the value is replaced outright by floating. Example: 12 with bound 10, accel 5
    /// and timePart 0.1 gives 11.5.
    /// </summary>
    protected float LimitSpeed(float oldValue, float bound, float accel, float floating, float timePart) {
        float newValue = oldValue;
        if (newValue > bound)
            newValue -= accel * timePart;
        else if (newValue < -bound)
            newValue += accel * timePart;
        else
            newValue = floating;
        return newValue;
    }

    /// <summary>
    /// Returns a triangle wave with period 2*cycle seconds. The magnitude rises from 0 to baseValue
    /// and falls back, and the sign flips every cycle seconds. Example with cycle 4: t=1 gives
    /// 0.5*baseValue and t=5 gives -0.5*baseValue. Integer division makes half the floor of
    /// cycle/2.
    /// </summary>
    protected float Floating(int cycle, float baseValue ) {
        int half = cycle/2;
        int totalCycle = cycle*2;
        float sign = Time.time % totalCycle > cycle ? -1 : 1;
        float wayToGo = Time.time % cycle > half ? (half - Time.time % half) / half : (Time.time % half) / half;                   
        float tmp = baseValue * sign * wayToGo;
        return tmp;        
    }

    protected float IncreaseOrLimit(float oldValue, float accel, float deccel, float limit, float timePart)
    {
        float realAccel = accel;
        // A negative value is moving against the push, so deccel is added to bring it back through
        // zero faster. Example: -2 with accel 3, deccel 4 and timePart 0.5 becomes 1.5, then is
        // capped at limit.
        if (oldValue < 0)
            realAccel += deccel; // его нужно разгонять быстее
        float tmp = oldValue + realAccel * timePart;

        if (tmp > limit)
            tmp = limit;
        return tmp;
    }

    protected float DecreaseOrLimit(float oldValue, float deccel, float accel, float limit, float timePart)
    {
        float realDeccel = deccel;
        if (oldValue > 0)
            realDeccel += accel;
        float tmp = oldValue - realDeccel * timePart;
        if (tmp < limit)
            tmp = limit;
        return tmp;
    }

    /// <summary>
    /// Returns the signed shortest turn in degrees from direction1 to direction2, within ±180.
    /// Example: 350 to 10 gives a raw -340, which folds to 20.
    /// </summary>
    protected static float AngleDifference(float direction1, float direction2)
    {
        float difference = direction2 - direction1;
        if (Mathf.Abs(difference ) > 180.0f )
            difference = Mathf.Sign(difference ) * (Mathf.Abs(difference ) - 360.0f);
        return difference;
    }
}
