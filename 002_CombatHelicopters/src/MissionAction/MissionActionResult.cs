/*
 * Mission action outcome; None is 0, and Negative is an alias for Failed.
 */
namespace MissionAction
{
    public enum MissionActionResult
    {
        None,
        Success,
        Cancel,
        Failed,
        Negative = Failed
    }
}
