/*
 * Mission action hooks: one call when it starts, one when it finishes with a result.
 */
namespace MissionAction
{
    public interface IMissionAction
    {
        void OnActionStarted();
        void OnActionFinished(MissionActionResult result);
    }
}
