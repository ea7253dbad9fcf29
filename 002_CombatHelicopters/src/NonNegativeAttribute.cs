using System;

/// <summary>
/// Marks an int parameter that callers must pass as zero or more (an id or an index). It only
/// documents the contract; nothing checks it.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter)]
public sealed class NonNegativeAttribute : Attribute
{
}
