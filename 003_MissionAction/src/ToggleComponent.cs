/*
 * Base for components that step through Length states: every change goes through SetToggle, which
 * normalizes the index with Utils.ToArrayIndex, records it, marks WasChanged and calls the
 * subclass's IndexChanged.
 */
using System;
using UnityEngine;

public abstract class ToggleComponent:ModernBehaviour
{
    public int StartingIndex;
    public int Step=1;

    protected bool WasChanged = false;

    public virtual int Length { get { Debug.LogWarning("Length not implemented in "+GetType().Name);return 0; } }

    public int CurrentIndex { get; protected set; }

    protected void Init()
    {
        // StartingIndex is applied only if no SetToggle call has happened yet, so an earlier
        // explicit choice survives Init.
        if(!WasChanged)
            SetToggle(StartingIndex);
    }

    public int Toggle()
    {
        SetToggle(CurrentIndex +Step);
        return CurrentIndex;
    }

    public void Toggle(bool active)
    {
        // Maps true to index 1 and false to index 0; GetToggleBool reads any index above zero back
        // as true.
        SetToggle(active ? 1 : 0);
    }

    public void SetToggle(int index)
    {
        index = Utils.ToArrayIndex(index, Length);
        this.CurrentIndex = index;
        WasChanged = true;
        IndexChanged();
    }

    public int GetToggle()
    {
        return CurrentIndex;
    }

    public bool GetToggleBool()
    {
        return CurrentIndex > 0;
    }



    protected virtual void IndexChanged()
    {
        Debug.LogWarning("Index changed not implemented in "+GetType().Name);
    }
}
