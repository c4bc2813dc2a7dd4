/*
 * Delegate signature for Notify event handlers taking a NotifyInfo.
 */
using NORREMEX.ExtraBackup.Common;

namespace NORREMEX.ExtraBackup.Common
{
	public delegate void NotifyCallback(NotifyInfo NI);
    
}
