namespace NORREMEX.ExtraBackup.Service.Tasks
{
    using System.Collections.Generic;
    using NORREMEX.ExtraBackup.Service.DataBase;

    /// <summary>
    /// What one restore extracts from one archive: each catalogue file and the folder it goes to.
    /// </summary>
    public class TaskRestore
    {
        public TaskRestore()
        {
            FilesToUnzip = new Dictionary<DB_Files.FileInfo, string>();
        }

        public string ZipFileName { get; set; }
        public bool OverWrite { get; set; }
        public Dictionary<DB_Files.FileInfo, string> FilesToUnzip { get; set; }
    }
}
