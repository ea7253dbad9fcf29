/// <summary>
/// Two modes; Sandbox is value 0 and so the default.
/// </summary>
public enum PlayMode { Sandbox, Production }
