using System;

namespace NORREMEX.ExtraBackup.Common
{
    /// <summary>
    /// The answer to an OverwriteRequest; NewZipFileName is the new name for Rename.
    /// </summary>
    [Serializable]
    public class OverwriteResponse
    {
        public OverwriteStatus Status { get; set; }
        public string NewZipFileName { get; set; }
    }
}
