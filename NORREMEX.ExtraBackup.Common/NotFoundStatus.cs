/*
 * Choices for a not-found case, numbered one to three: skip, new name, cancel.
 */
using NORREMEX.ExtraBackup.Common;

namespace NORREMEX.ExtraBackup.Common
{
    public enum NotFoundStatus
    {
        Skip        = 1,
        NewName     = 2,
        Cancel      = 3
    }
}
