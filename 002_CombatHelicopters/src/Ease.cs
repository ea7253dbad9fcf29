/// <summary>
/// The easing function for each EaseType, taken from Easing; Jump goes straight to the end value.
/// </summary>
public static class Ease
{
	/// <summary>
	/// FromType also returns this for any type it does not list.
	/// </summary>
	public static readonly Easer Linear = Easing.Linear;

	public static Easer FromType(EaseType type)
	{
		switch (type)
		{
			case EaseType.QuadIn: return Easing.Quadratic.In;
			case EaseType.QuadOut: return Easing.Quadratic.Out;
			case EaseType.QuadInOut: return Easing.Quadratic.InOut;
			case EaseType.CubeIn: return Easing.Cubic.In;
			case EaseType.CubeOut: return Easing.Cubic.Out;
			case EaseType.CubeInOut: return Easing.Cubic.InOut;
			case EaseType.BackIn: return Easing.Back.In;
			case EaseType.BackOut: return Easing.Back.Out;
			case EaseType.BackInOut: return Easing.Back.InOut;
			case EaseType.ExpoIn: return Easing.Exponential.In;
			case EaseType.ExpoOut: return Easing.Exponential.Out;
			case EaseType.ExpoInOut: return Easing.Exponential.InOut;
			case EaseType.SineIn: return Easing.Sinusoidal.In;
			case EaseType.SineOut: return Easing.Sinusoidal.Out;
			case EaseType.SineInOut: return Easing.Sinusoidal.InOut;
			case EaseType.ElasticIn: return Easing.Elastic.In;
			case EaseType.ElasticOut: return Easing.Elastic.Out;
			case EaseType.ElasticInOut: return Easing.Elastic.InOut;
			// The result is 1 for every progress value, including 0, so the value sits at its end
			// from the first frame.
			case EaseType.Jump: return k => 1f;
			default: return Linear;
		}
	}
}
