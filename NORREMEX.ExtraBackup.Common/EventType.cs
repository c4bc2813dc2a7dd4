using NORREMEX.ExtraBackup.Common;

namespace NORREMEX.ExtraBackup.Common
{
    /// <summary>
    /// Enums that describe the various NotifyInfo event types for the handling
    /// of the Spy Information
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Order sets the implicit values 0 to 3; inserting a member renumbers those that follow.
        /// </summary>
        Information,
        Warnings,
        Error,
        Operations,
        Message,
        Begin,
        Positive,
        Exception,
        Failure
    }
}
