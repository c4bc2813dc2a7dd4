/*
 * Delegate signature for Overwrite event handlers taking an OverwriteRequest.
 */
using NORREMEX.ExtraBackup.Common;

namespace NORREMEX.ExtraBackup.Common
{
    public delegate void OverwriteCallback(OverwriteRequest request);
    
}
