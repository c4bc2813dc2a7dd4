/*
 * Restore target choice: Original is zero and Custom is one, by implicit numbering.
 */
using NORREMEX.ExtraBackup.Common;

namespace NORREMEX.ExtraBackup.Common
{
    public enum RestoreDestination
    {
        Original,
        Custom
    }
}
