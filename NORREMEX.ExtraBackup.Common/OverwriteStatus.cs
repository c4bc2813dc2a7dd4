/*
 * Choices for an overwrite request, numbered one to six: skip once or for all, overwrite once or
 * for all, rename, or cancel.
 */
using NORREMEX.ExtraBackup.Common;

namespace NORREMEX.ExtraBackup.Common
{
    public enum OverwriteStatus
    {
        Skip        = 1,
        SkipAll     = 2,
        OverWrite   = 3,
        OverWriteAll = 4,
        Rename      = 5,
        Cancel      = 6
        
    }
}
