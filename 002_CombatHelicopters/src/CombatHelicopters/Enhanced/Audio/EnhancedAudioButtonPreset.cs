/*
 * Named button sound presets; Default is 0 and StartA is last.
 */
namespace CombatHelicopters.Enhanced.Audio
{
    public enum EnhancedAudioButtonPreset
    {
        Default,
        PresetB,
        PresetC,
        PresetD,
        PresetE,
        StartA
    }
}
