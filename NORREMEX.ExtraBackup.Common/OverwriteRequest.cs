using System;

namespace NORREMEX.ExtraBackup.Common
{
    /// <summary>
    /// Sent with the Overwrite event when a file to restore already exists.
    /// </summary>
    [Serializable]
    public class OverwriteRequest
    {
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
