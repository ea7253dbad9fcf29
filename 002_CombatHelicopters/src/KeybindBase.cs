/// <summary>
/// Base for bindings whose IsDown, IsPressed and IsUp flags are computed lazily: SetDirty marks
/// them stale, and the next read runs UpdateState once; without SetDirty, the old values are
/// returned.
/// </summary>
public abstract class KeybindBase
{
	public string Tag;
	protected bool IsDownValue;
	public bool IsDown
	{
		get
		{
			if (IsDirty)
			{
				Update();
			}
			return IsDownValue;
		}
	}

	protected bool IsPressedValue;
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

	protected bool IsUpValue;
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

	protected bool IsDirty;

	public void SetDirty()
	{
		IsDirty = true;
	}

	protected void Update()
	{
		UpdateState();
		IsDirty = false;
	}

	protected abstract void UpdateState();
}
