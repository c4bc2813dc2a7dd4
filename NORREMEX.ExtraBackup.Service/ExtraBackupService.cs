/*
 * Exposes the backup service to remote clients as a MarshalByRefObject implementing the shared
 * interface, forwarding each request to Worker, RestoreWorker, FileSystemWorker, ExecutorBase or
 * the database layer. Each client-facing event is backed by a static field, so all service
 * instances share one subscriber per event. Adding a handler replaces the previous one instead of
 * combining with it, and removing one only writes a console line. The static Fire methods let
 * worker code raise these callbacks without a service instance, and they swallow any exception
 * thrown by the handler. Query methods return an empty list or 0 when the underlying call throws.
 */
namespace NORREMEX.ExtraBackup.Service
{
    using NORREMEX.ExtraBackup.Common;
    using NORREMEX.ExtraBackup.Service.Tasks;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Remoting;
    using System.Security.Cryptography;

    public class ExtraBackUpService : MarshalByRefObject, ISharedAssemblyInterface
    {
        public void ExecuteTask(long TaskID)
        {
            Worker.AddTask(TaskID);
        }

        /// <summary>
        /// Any exception from the database lookup is swallowed, and the caller gets an empty list.
        /// </summary>
        public List<FileData> GetFiles(long TaskID)
        {
            List<FileData> files = new List<FileData>();

            try
            {
                files = DataBase.DB_Files.GetBackUpFiles(TaskID);
            }
            catch { }

            return files;
        }

        /// <summary>
        /// Returns 0 with IsRestore false when no task is running or when reading the current task
        /// throws.
        /// </summary>
        public long GetExecutingTask(out bool IsRestore)
        {
            IsRestore = false;

            try
            {
                if (Worker.CurrentTask != null)
                {
                    IsRestore = Worker.CurrentTask.IsRestore;
                    return Worker.CurrentTask.TaskID;
                }
                 
                return 0;
            }
            catch { return 0; }
        }

        /// <summary>
        /// ToList copies the queue, so the caller gets a snapshot. Any failure yields an empty
        /// list.
        /// </summary>
        public List<long> GetTasksInQueue()
        {
            List<long> taskIDs = new List<long>();

            try
            {
                taskIDs = Worker.Tasks.ToList();
            }
            catch { }

            return taskIDs; 
        }

        public void RemoveTaskFromQueue(long TaskID)
        {
            Worker.RemoveTaskFromQueue(TaskID);
        }

        /// <summary>
        /// The options are stored under their TaskID before the task is queued as a restore. A
        /// later call with the same TaskID replaces the stored options.
        /// </summary>
        public void CreateRestoreTask(RestoreOptions options)
        {
            Worker.restoreOptionsDict[options.TaskID] = options;
            Worker.AddTask(options.TaskID, true);
        }

        /// <summary>
        /// Метод уведомляет окно представление об том что что-то произошло
        /// </summary>
        static event NotifyCallback s_notify;
        /// <summary>
        /// Assignment replaces any earlier handler, so only the most recent subscriber across all
        /// instances is notified. The remove accessor leaves that handler in place.
        /// </summary>
        public event NotifyCallback Notify
        {
            add { s_notify = value; }

            remove { Console.WriteLine("TODO : Notify remove."); }
        }

        /// <summary>
        /// Does nothing when no handler is set. An exception thrown by the handler is discarded, so
        /// it never reaches the worker code that raised the event.
        /// </summary>
        public static void FireEvent(NotifyInfo NI)
        {
            try
            {
                if (s_notify != null)
                {
                    s_notify(NI);
                }
            }
            catch { }
        }

        /// <summary>
        /// Hands the client's answer to an overwrite request to ExecutorBase.
        /// </summary>
        public void SetOverwriteResponse(OverwriteResponse response)
        {
            Tasks.ExecutorBase.SetOverwriteStatus(response);
        }

        /// <summary>
        /// Follows the same single-subscriber pattern as Notify, as do the NotFound, FTPPassword
        /// and About events below.
        /// </summary>
        static event OverwriteCallback s_overwrite;
        public event OverwriteCallback Overwrite
        {
            add { s_overwrite = value; }
            
            remove { Console.WriteLine("TODO : Notify remove."); }
        }

        /// <summary>
        /// Sends an overwrite question to the one subscribed client. Handler exceptions are
        /// swallowed.
        /// </summary>
        public static void FireOverwriteCallback(OverwriteRequest request)
        {
            try
            {
                if (s_overwrite != null)
                {
                    s_overwrite(request);
                }
            }
            catch { }
        }

        static event NotFoundCallback s_notfound;
        public event NotFoundCallback NotFound
        {
            add { s_notfound = value; }
            
            remove { Console.WriteLine("TODO : Notify remove."); }
        }

        /// <summary>
        /// Reports a missing item to the subscribed client. Handler exceptions are swallowed.
        /// </summary>
        public static void FireNotFoundCallback(NotFoundRequest request)
        {
            try
            {
                if (s_notfound!= null)
                {
                    s_notfound(request);
                }
            }
            catch { }
        }

        static event FTPPasswordCallback s_ftppass;
        public event FTPPasswordCallback FTPPassword
        {
            add { s_ftppass = value; }
            
            remove { Console.WriteLine("TODO : Notify remove."); }
        }

        /// <summary>
        /// Asks the subscribed client for credentials for the given FTP address. Handler exceptions
        /// are swallowed.
        /// </summary>
        public static void FireFTPPassword(string ftpAddress)
        {
            try
            {
                if (s_ftppass != null)
                {
                    s_ftppass(ftpAddress);
                }
            }
            catch { }
        }

        static event AboutCallback s_about;
        public event AboutCallback About
        {
            add { s_about = value; }
            
            remove { Console.WriteLine("TODO : Notify remove."); }
        }

        public static void FireAboutCallback()
        {
            try
            {
                if (s_about != null)
                {
                    s_about();
                }
            }
            catch { }
        }

        public void StopTask(long TaskID)
        {
            Worker.StopTask(TaskID);
        }

        public void StopTasks(List<long> TaskIDs)
        {
            Worker.StopTasks(TaskIDs);
        }

        /// <summary>
        /// Passes the client's FTP credentials and status flag to RestoreWorker.
        /// </summary>
        public void SetNewFTPAuthentication(bool status, string login, string password)
        {
            RestoreWorker.SetNewFTPAuth(status, login, password);
        }

        /// <summary>
        /// Hands the client's answer to a not-found request to ExecutorBase.
        /// </summary>
        public void SetNotFoundResponse(NotFoundResponce response)
        {
            Tasks.ExecutorBase.SetNotFoundStatus(response);
        }

        public void ChangeTaskWather(long taskID)
        {
            FileSystemWorker.ChangeTaskWather(taskID);
        }
    }
}
