/*
 * Defines the graphics setting keys and the level scales those settings take. Every scale starts
 * at 0, so a level's number depends on the scale it belongs to: Low is 0 in GraphicsOption4 but 1
 * in GraphicsOption5 and GraphicsOptionOff.
 */
using Beebyte.Obfuscator;

namespace CombatHelicopters.Client
{
    public enum GraphicsSettingsGroup
    {
        /// <summary>
        /// unknown is 0, the value an unset group gets.
        /// </summary>
        unknown,
        shader_quality,
        trees_drawing_type,
        trees_distance,
        trees_fade_distance,
        details_density,
        details_distance,
        shadows_quality,
        shadows_distance,
        textures_resolution,
        antialiasing,
        render_distance,
        terrain_quality,
        water_transparency_resolution,
        water_transparency_distance,
        water_reflection_quality,
        water_reflection_resolution,
        water_reflection_mode,
        water_tessellation,
        post_ao,
        post_vignette,
        post_bloom,
        post_motionblur,
        post_screenspacereflections,
        post_color,
        vsync
    }

    /// <summary>
    /// Low = 0 up to Ultra = 3.
    /// </summary>
    public enum GraphicsOption4
    {
        Low,
        Normal,
        High,
        Ultra
    }

    /// <summary>
    /// Minimal takes 0, which moves Low to 1 and Ultra to 4.
    /// </summary>
    public enum GraphicsOption5
    {
        Minimal,
        Low,
        Normal,
        High,
        Ultra
    }

    public enum GraphicsOptionOff
    {
        Off,
        Low,
        Normal,
        High
    }

    /// <summary>
    /// Off = 0, Normal = 1, High = 2; there is no Low level.
    /// </summary>
    public enum GraphicsOptionOff3
    {
        Off,
        Normal,
        High
    }

    public enum GraphicsOptionOff4
    {
        Off,
        Normal,
        High,
        Ultra
    }

    public enum GraphicsOptionOff5
    {
        Off,
        Low,
        Normal,
        High,
        Ultra
    }

    /// <summary>
    /// Off is 0 and On is 1, the same as false and true.
    /// </summary>
    public enum GraphicsOptionOffOn
	{
		Off,
		On
	}
}
