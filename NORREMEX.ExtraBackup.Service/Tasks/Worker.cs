namespace NORREMEX.ExtraBackup.Service.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using NORREMEX.ExtraBackup.Common;

    /// <summary>
    /// The task queue. Tasks run one at a time, each on its own thread so that StopTask can abort
    /// it, started in turn by one background thread.
    /// </summary>
    static class Worker
    {
        private static readonly object sync = new object();
        private static readonly List<TaskInfo> queue = new List<TaskInfo>();
        private static Thread runner;
        private static TaskInfo stopped;

        /// <summary>
        /// Restore options by task ID, set by CreateRestoreTask before the restore is queued.
        /// </summary>
        public static Dictionary<long, RestoreOptions> restoreOptionsDict = new Dictionary<long, RestoreOptions>();

        /// <summary>
        /// The running task, null when idle.
        /// </summary>
        public static TaskInfo CurrentTask { get; private set; }

        /// <summary>
        /// IDs of the queued tasks, in the order they will run.
        /// </summary>
        public static List<long> Tasks
        {
            get
            {
                lock (sync)
                {
                    return queue.Select(t => t.TaskID).ToList();
                }
            }
        }

        public static void AddTask(long id)
        {
            AddTask(id, false);
        }

        public static void AddTask(long id, bool isRestore)
        {
            Write(id, isRestore, EBEvents.Task_Add_To_Queue, EventType.Information, Translator.Constant.Task_Added_To_Queue);
            lock (sync)
            {
                queue.Add(new TaskInfo() { TaskID = id, IsRestore = isRestore });
                if (runner == null)
                {
                    runner = new Thread(Run);
                    runner.IsBackground = true;
                    runner.Start();
                }
                Monitor.Pulse(sync);
            }
        }

        public static void RemoveTaskFromQueue(long id)
        {
            int removed;
            lock (sync)
            {
                removed = queue.RemoveAll(t => t.TaskID == id);
            }
            if (removed > 0)
            {
                Write(id, false, EBEvents.Task_Remove_From_Queue, EventType.Information, Translator.Constant.Task_Removed_From_Queue);
            }
        }

        /// <summary>
        /// Aborts the task when it is running, or drops it from the queue.
        /// </summary>
        public static void StopTask(long id)
        {
            TaskInfo current = CurrentTask;
            if (current != null && current.TaskID == id)
            {
                stopped = current;
                current.ThreadWork.Abort();
            }
            else
            {
                RemoveTaskFromQueue(id);
            }
        }

        /// <summary>
        /// Drops the queued ones first, so that none of them starts when the running one stops.
        /// </summary>
        public static void StopTasks(List<long> ids)
        {
            foreach (long id in ids)
            {
                RemoveTaskFromQueue(id);
            }
            foreach (long id in ids)
            {
                StopTask(id);
            }
        }

        private static void Run()
        {
            while (true)
            {
                TaskInfo info;
                lock (sync)
                {
                    while (queue.Count == 0)
                    {
                        Monitor.Wait(sync);
                    }
                    info = queue[0];
                    queue.RemoveAt(0);
                    info.DateStart = DateTime.Now;
                    CurrentTask = info;
                }
                bool success = false;
                info.ThreadWork = new Thread(() => success = Execute(info));
                info.ThreadWork.IsBackground = true;
                info.ThreadWork.Start();
                info.ThreadWork.Join();
                // The end is reported here, not by the task's thread: under Mono the abort can land
                // anywhere in it, even in a catch block or while it writes, and its messages are lost.
                if (stopped == info)
                {
                    Write(info.TaskID, info.IsRestore, EBEvents.Task_Aborted, EventType.Warnings, Translator.Constant.Task_Aborted);
                }
                if (success)
                {
                    Write(info.TaskID, info.IsRestore, EBEvents.Task_Completed, EventType.Positive, Translator.Constant.Task_Completed);
                }
                else
                {
                    Write(info.TaskID, info.IsRestore, EBEvents.Task_CompitedWithFails, EventType.Failure, Translator.Constant.Task_Completed_With_Fails);
                }
                CurrentTask = null;
            }
        }

        private static bool Execute(TaskInfo info)
        {
            bool success = false;
            try
            {
                Write(info.TaskID, info.IsRestore, EBEvents.Task_Started, EventType.Begin, Translator.Constant.Task_Started);
                if (info.IsRestore)
                {
                    success = new RestoreWorker(restoreOptionsDict[info.TaskID]).Restore(info.TaskID);
                }
                else
                {
                    ExecutorBase executor = ExecutorBase.GetExecutor(info.TaskID);
                    success = executor != null && executor.BackUP();
                }
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                if (ex.Message != ConstantsSystem.DONT_LOG_EXCEPTION)
                {
                    OutPut.Write(new NotifyInfo()
                    {
                        TaskID = info.TaskID,
                        IsRestore = info.IsRestore,
                        Event = EBEvents.Error,
                        Type = EventType.Error,
                        Message = ex.Message,
                        ExceptionDescription = ex.ToString()
                    });
                }
            }
            return success;
        }

        private static void Write(long id, bool isRestore, EBEvents ev, EventType type, string message)
        {
            OutPut.Write(new NotifyInfo() { TaskID = id, IsRestore = isRestore, Event = ev, Type = type, Message = message });
        }
    }
}
