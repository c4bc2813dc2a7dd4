/*
 * Builds lists of tasks by reading each subkey name under the "Tasks" key of Settings.masterKey as
 * a numeric id, loading a Task for it, and keeping those whose flag is true. The two methods
 * differ only in the flag tested: DR_EnableSmartDetect or CheckFileSystemWatcher.
 */
namespace NORREMEX.ExtraBackup.Common
{
    using System;
    using System.Collections.Generic;

    public class TaskService
    {
        public static List<Task> GetRemovableTasks()
        {
            List<Task> tasks = new List<Task>();
            Microsoft.Win32.RegistryKey key = Settings.masterKey.OpenSubKey("Tasks");
            // A missing Tasks key gives an empty list, not null.
            if (key == null)
                return tasks;
            string[] ids = key.GetSubKeyNames();
            foreach (string id in ids)
            {
                Task t = new Task();
                // Convert.ToInt64 throws FormatException on a non-numeric subkey name, which ends
                // the whole listing.
                t.Load (Convert.ToInt64(id));
                if (t.DR_EnableSmartDetect == true)
                {
                    tasks.Add(t);
                }
            }
            key.Close();
            return tasks;
        }

        public static List<Task> GetFileSystemWatcherTasks()
        {
            List<Task> tasks = new List<Task>();
            Microsoft.Win32.RegistryKey key = Settings.masterKey.OpenSubKey("Tasks");
            if (key == null)
                return tasks;
            string[] ids = key.GetSubKeyNames();
            foreach (string id in ids)
            {
                Task t = new Task();
                t.Load(Convert.ToInt64(id));
                if (t.CheckFileSystemWatcher == true)
                {
                    tasks.Add(t);
                }
            }
            key.Close();
            return tasks;
        }


    }
}
