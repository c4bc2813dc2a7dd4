using System;

namespace NORREMEX.ExtraBackup.Common
{
    /// <summary>
    /// A file of a task: one found in its sources, or one listed in the catalogue of backups.
    /// </summary>
    [Serializable]
    public class FileData
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public long FileSize { get; set; }
        public DateTime LastWriteTime { get; set; }
        /// <summary>
        /// Creation date of the backup that holds the file.
        /// </summary>
        public DateTime BackupDate { get; set; }
    }
}
