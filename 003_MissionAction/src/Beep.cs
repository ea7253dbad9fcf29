using System;
using System.Collections.Generic;

/// <summary>
/// Basic embedded b* (beep) object.  Primarily for evaluating a value (int, GameObj, whatever) and then beeping if it has changed.
/// </summary>
/// <typeparam name="T"></typeparam>
public class Beep<T>
{
    private T value;
    /// <summary>
    /// Starts as a no-op, so the setter needs no null check. Assigning null makes a changing set
    /// throw.
    /// </summary>
    public Action<T> OnChanged = (a) => { };

    public Beep(T value)
    {
        this.value = value;
    }

    /// <summary>
    /// The embedded value.
    /// </summary>
    public T Value
    {
        get { return value; }

        set
        {
            // Uses the default comparer, so setting an equal value fires nothing. The constructor
            // also sets without firing.
            bool eval = !EqualityComparer<T>.Default.Equals(this.value, value);
            if (eval)
            {
                this.value = value;
                this.OnChanged(value);
            }
        }
    }
}
