/// <summary>
/// Condition that takes no arguments and returns a bool; it is not generic.
/// </summary>
public delegate bool Predicate();
