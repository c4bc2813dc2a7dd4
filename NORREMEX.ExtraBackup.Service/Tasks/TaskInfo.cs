/*
 * Records a running task's ID, name, worker thread and restore flag, stamping the local start time
 * when it is created.
 */
using System;
using System.Threading;

namespace NORREMEX.ExtraBackup.Service.Tasks
{
    class TaskInfo
    {
        public TaskInfo()
        {
            DateStart = DateTime.Now;
        }

        public long TaskID { get; set; }
        public string TaskName { get; set; }
        public Thread ThreadWork { get; set; }
        public DateTime DateStart { get; set; }
        public bool IsRestore { get; set; }
    }
}
