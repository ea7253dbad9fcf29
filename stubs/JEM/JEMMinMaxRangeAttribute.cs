// Stand-in for JEM's JEMMinMaxRange attribute (JEM.Unity.Attribute): an editor hint, only an attribute.
using System;

namespace JEM.Unity.Attribute
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class JEMMinMaxRangeAttribute : System.Attribute
    {
        public JEMMinMaxRangeAttribute(float min, float max) { }
    }
}
