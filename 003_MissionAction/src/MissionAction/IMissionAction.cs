/*
 * Callbacks for an action's start and finish; the finish callback receives one of four results.
 */
namespace MissionAction
{
    public enum MissionActionResult
    {
        None,
        Success,
        Cancel,
        Failed
    }

    public interface IMissionAction
    {
        void OnActionStarted();
        void OnActionFinished(MissionActionResult result);
    }
}
