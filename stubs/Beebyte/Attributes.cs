// Stand-in for the Beebyte obfuscator's attributes: markers only, nothing reads them.
using System;

namespace Beebyte.Obfuscator
{
    /// <summary>Leaves the marked code as written.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public sealed class SkipAttribute : Attribute { }

    /// <summary>Keeps the marked name.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public sealed class SkipRenameAttribute : Attribute { }
}
