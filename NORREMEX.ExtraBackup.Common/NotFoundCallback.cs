/*
 * Delegate signature for NotFound event handlers taking a NotFoundRequest.
 */
using NORREMEX.ExtraBackup.Common;

namespace NORREMEX.ExtraBackup.Common
{
    public delegate void NotFoundCallback(NotFoundRequest request);
}
