/*
 * Sends session-time milestones: the first TimeSteps entry is sent at Start, and each later entry
 * is scheduled for its value in minutes after startup. For example, {0, 5, 15} sends step_0 at
 * once, step_5 about 300 seconds after startup and step_15 about 900 seconds after startup; an
 * empty array sends nothing.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class SessionTimeAnalytics : Singleton<SessionTimeAnalytics>
{
    [SerializeField]
    private int[] TimeSteps;

    private int CurrentStepIndex;

    private void Start()
    {
        DoNextStep();
    }

    private void DoNextStep()
    {
        if(CurrentStepIndex < TimeSteps.Length)
        {
            var timestep = TimeSteps[CurrentStepIndex];
            HeliborneAnalitics.SendSessionTime(timestep);
            ++CurrentStepIndex;

            if(CurrentStepIndex < TimeSteps.Length)
            {
                // The delay subtracts the time already elapsed, so entries are read as absolute
                // minutes since startup.
                var invokeTime = TimeSteps[CurrentStepIndex] * 60f - Time.realtimeSinceStartup;
                Invoke("DoNextStep", invokeTime);
            }
        }
    }
}
