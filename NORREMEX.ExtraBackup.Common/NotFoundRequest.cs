using System;

namespace NORREMEX.ExtraBackup.Common
{
    /// <summary>
    /// Sent with the NotFound event when a backup archive to restore from is missing.
    /// </summary>
    [Serializable]
    public class NotFoundRequest
    {
        public string FileName { get; set; }
        public long TaskID { get; set; }
    }
}
