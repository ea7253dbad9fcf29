/*
 * Rolls a random chance each time DoTest is called and raises OnSuccess or OnFail. The repeat
 * flags decide whether later calls roll again.
 */
using UnityEngine;

public class ProbableMissionAction : MonoBehaviour
{
    [Range(0f, 1f)]
    [SerializeField]
    private float Probability = 0.5f;

    [SerializeField]
    private bool RepeatAfterSuccess = false;

    [SerializeField]
    private bool RepeatAfterFail = true;

    /// <summary>
    /// Holds the last roll for the inspector and the log; it stays NaN until the first roll.
    /// </summary>
    [SerializeField]
    private float Result = float.NaN;

    public UnityEngine.Events.UnityEvent OnSuccess = new UnityEngine.Events.UnityEvent();
    public UnityEngine.Events.UnityEvent OnFail = new UnityEngine.Events.UnityEvent();

    /// <summary>
    /// IsEnabled is updated after each test, and DoTest does nothing while it is false.
    /// </summary>
    private bool IsEnabled = true;

    public void DoTest()
    {
        if (!this.IsEnabled)
        {
            return;
        }
        bool isSuccess = this.IsSuccess();
        UnityEngine.Debug.LogFormat("ProbableMissionAction.OnActionStarted result={0} probability={1} success={2}", this.Result, this.Probability, isSuccess);
        if (isSuccess)
        {
            this.OnSuccess.Invoke();
            // With the default flags, a success stops further tests, while a failure allows
            // another try.
            this.IsEnabled = this.RepeatAfterSuccess;
        }
        else
        {
            this.OnFail.Invoke();
            this.IsEnabled = this.RepeatAfterFail;
        }
    }

    private bool IsSuccess()
    {
        // A probability of 0 always fails without rolling. Otherwise a roll at or below
        // Probability succeeds: with 0.3, a roll of 0.25 passes and 0.31 fails.
        if (0 < this.Probability)
        {
            float result = UnityEngine.Random.value;
            this.Result = result;
            return result <= this.Probability;
        }
        return false;
    }
}
