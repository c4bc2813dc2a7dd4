/*
 * Delegate for FTPPassword handlers, which receive an FTP address string.
 */
using NORREMEX.ExtraBackup.Common;

namespace NORREMEX.ExtraBackup.Common
{
    public delegate void FTPPasswordCallback(string ftpAddress);
}
