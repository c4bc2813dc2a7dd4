namespace NORREMEX.ExtraBackup.Service.Tasks
{
    using System.Collections.Generic;
    using System.IO;
    using NORREMEX.ExtraBackup.Common;

    /// <summary>
    /// A task being run: its settings, the files it backs up and, for a restore, what to extract.
    /// </summary>
    public class TaskWork
    {
        public long TaskID { get; set; }
        public Common.Task Settings { get; set; }
        public List<FileData> Files { get; set; }
        /// <summary>
        /// The archive written by a backup, or read by a restore.
        /// </summary>
        public string BackUpFileName { get; set; }
        public TaskRestore SettingsRestore { get; set; }

        /// <summary>
        /// Lists the files that the task's filters keep, each existing one with its size and last
        /// write time.
        /// </summary>
        public static TaskWork CreateInstance(Common.Task task, long taskID)
        {
            TaskWork work = new TaskWork();
            work.TaskID = taskID;
            work.Settings = task;
            work.Files = new List<FileData>();
            foreach (string name in task.GetFiles())
            {
                FileInfo info = new FileInfo(name);
                if (info.Exists)
                {
                    work.Files.Add(new FileData() { Name = name, FileSize = info.Length, LastWriteTime = info.LastWriteTime });
                }
            }
            return work;
        }
    }
}
