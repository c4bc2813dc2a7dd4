/*
 * Delegate type for the parameterless About event handlers.
 */
using NORREMEX.ExtraBackup.Common;

namespace NORREMEX.ExtraBackup.Common
{
    public delegate void AboutCallback();
}
