/// <summary>
/// Input for tags that are not defined gets ignored
/// </summary>
public abstract class BaseKeybind
{
    public string Tag;

    protected bool IsDownValue;
    protected bool IsPressedValue;
    protected bool IsUpValue;

    protected bool IsDirty;

    protected abstract void UpdateState();

    protected BaseKeybind()
    {
        
    }

    /// <summary>
    /// Returns true when key is down, false otherwise, Input updates are cached on first access and are cleared during Update
    /// </summary>
    public bool IsDown
    {
        get
        {
            if (IsDirty)
            {
                // Reads Input once per dirty cycle, so IsDown, IsPressed and IsUp come from the
                // same snapshot. That also keeps axis edge state from advancing twice in a frame.
                Update();
            }
            return IsDownValue;
        }
    }

    /// <summary>
    /// Returns true when key is pressed down, false otherwise
    /// </summary>
    public bool IsPressed
    {
        get
        {
            if (IsDirty)
            {
                Update();
            }
            return IsPressedValue;
        }
    }

    /// <summary>
    /// Returns true when key is up, false otherwise
    /// </summary>
    public bool IsUp
    {
        get
        {
            if (IsDirty)
            {
                Update();
            }
            return IsUpValue;
        }
    }

    public void SetDirty()
    {
        IsDirty = true;
    }

    protected void Update()
    {
        UpdateState();

        IsDirty = false;
    }
}
