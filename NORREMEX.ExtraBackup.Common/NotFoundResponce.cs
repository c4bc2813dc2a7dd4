using System;

namespace NORREMEX.ExtraBackup.Common
{
    /// <summary>
    /// The answer to a NotFoundRequest; NewFileName is the archive's new place for NewName.
    /// </summary>
    [Serializable]
    public class NotFoundResponce
    {
        public NotFoundStatus Status { get; set; }
        public string NewFileName { get; set; }
    }
}
