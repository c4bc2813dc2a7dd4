using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace NORREMEX.ExtraBackup.Common
{
    /// <summary>
    /// Watches the source paths of tasks that have watching enabled. Each path runs on its own
    /// thread, and every change is passed on through FileSystemChange.
    /// </summary>
    public static class FileSystemWorker
    {
        /// <summary>
        /// this is an event that will be passed when a file system change event occurs to watch the path
        /// </summary>
        public static event EventHandler FileSystemChange; 
        /// <summary>
        /// is Ready 
        /// </summary>
        public static bool Ready { get; set; }
		/// <summary>
		/// start
		/// </summary>
        public static void Start()
        {
            // Ready makes Start run only once. It is a plain flag with no lock around it.
            if(Ready == false)
            {
                List<Task> lTasks = TaskService.GetFileSystemWatcherTasks();
                foreach (Task task in lTasks)
                {
                    AddFileSystemChange(task);
                }
                Ready = true;
            }
        }
        private static List<string> GetAllDrives( )
        {
            string[] sdrives = System.IO.Directory.GetLogicalDrives();
            List<String> ldrives = new List<string>();
            foreach (string drive in sdrives)
            {
                if((new DriveInfo(drive).IsReady == true) && (new DriveInfo(drive).DriveType != DriveType.CDRom))
                {
                    ldrives.Add(drive.ToLower());
                }
            }

            return ldrives;
        }
        /// <summary>
        /// structur with values associated task threads
        /// </summary>
        private struct Record
        {
            /// <summary>
            /// ID Task
            /// </summary>
			public long TaskID;
			
			/// <summary>
			/// TaskThreads
			/// </summary>
            public List<Thread> TaskThreads;
        }

        /// <summary>
        /// Edit FileSystemWather task when changed
        /// </summary>
        public static void ChangeTaskWather(long taskID)
        {
            Task task = new Task();
            bool bEdited = true;
            if (task.Load(taskID) == false)
                bEdited = false;
            if (task.ID != taskID)
                bEdited = false;
            foreach (Record record in Records)
            {
                if (record.TaskID == taskID)
                {
                    foreach (Thread th in record.TaskThreads)
                    {
                        if (th != null)
                        {
                            th.Abort();
                        }
                    }
                    // The list is modified inside foreach, and that is allowed here only because
                    // the method returns straight after.
                    Records.Remove(record);
                    if (bEdited == true)
                        AddFileSystemChange(task);
                    return;
                }
            }
            if (bEdited == true)
                AddFileSystemChange(task);
        }
        /// <summary>
        /// Add FileSystemWather to the task
        /// </summary>
        private static void AddFileSystemChange(Task task)
        {
            if (task.CheckFileSystemWatcher == false)
                return;
            //Prptotype task record with threads
            Record r = new Record();
            r.TaskID = task.ID;
            r.TaskThreads = new List<Thread>();
            List<string> lPath = task.GetPaths();

            
            foreach (string path in lPath)
            {
                //Launch a thread for each path
                Thread thread = new Thread(new ParameterizedThreadStart(GetFileSystemChange));
                thread.Priority = ThreadPriority.Lowest;
                // A watching thread does not keep the program running when it ends.
                thread.IsBackground = true;
                thread.Start(path);
                //Add the thread to the prototype record
                r.TaskThreads.Add(thread);
            }
            //Enter a prototype record in the list
            Records.Add(r);
        }
        /// <summary>
        /// The prototype record in a list
        /// </summary>
        private static List<Record> Records = new List<Record>();
        
        /// <summary>
        /// Change the directory to include the task
        /// </summary>
        private static void GetFileSystemChange(object obj)
        {
            
            string Dir = (string)obj;
            FileSystemWatcher Watcher = new FileSystemWatcher(Dir);
            Watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
            Watcher.Changed += new FileSystemEventHandler(watcher_Changed);
            Watcher.Created += new FileSystemEventHandler(watcher_Changed);
            Watcher.Deleted += new FileSystemEventHandler(watcher_Changed);
            Watcher.Renamed += new RenamedEventHandler(OnRenamed);
            Watcher.IncludeSubdirectories = true;
            Watcher.EnableRaisingEvents = true;
            // The thread is aborted when its task changes; the watcher then stops with it.
            try { while (true) Thread.Sleep(100); }
            finally { Watcher.Dispose(); }
        }
        private static void OnRenamed(object source, RenamedEventArgs e)
        {
            // The event is raised on the watcher's callback thread, so handlers must marshal
            // themselves onto any UI thread they touch.
            if (FileSystemChange != null) FileSystemChange(source, e);
        }
        private static void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (FileSystemChange != null) FileSystemChange(sender, e);
        }
    }
}
