/*
 * How a generation label is shown: no prefix, full, or short.
 */
namespace CombatHelicopters.Enhanced.GUI
{
    public enum GenerationDisplayType
    {
        NoPrefix,
        FullPrefix,
        ShortPrefix
    }
}
