using UnityEngine;

public static class AnimationExtensions
{
    /// <summary>
    /// Safely set the speed for an animation.
    /// </summary>
    /// <param name="anim">The componant being accessed</param>
    /// <param name="newSpeed">The new speed of the animation.</param>
    public static void SetSpeed(this Animation anim, float newSpeed)
    {
        // Requires a default clip, or anim.clip.name throws. Only that clip's state gets the new
        // speed.
        AnimationState animState = anim[anim.clip.name];
        animState.speed = newSpeed;
    }

}
