using UnityEngine;

public static class AnimationExtensions
{
    /// <summary>
    /// Static extension method to set the playback speed of an animation state.
    /// </summary>
    /// <param name="anim">The animation which contains the desired animation state</param>
    /// <param name="newSpeed">The playback speed to apply to the animation</param>
    public static void SetSpeed(this Animation anim, float newSpeed)
    {
        // Changes only the state of the default clip; throws when anim.clip is null.
        anim[anim.clip.name].speed = newSpeed;
    }
}
