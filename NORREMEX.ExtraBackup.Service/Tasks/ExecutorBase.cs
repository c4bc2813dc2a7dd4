/*
 * Runs backup and restore for one task through a subclass chosen by the task's destination
 * setting. BackUP counts files and directories and, when allowed, keeps only files changed since
 * the database's recorded write times. It stores the source size, runs the subclass backup under
 * impersonation and, on success, writes the backup record and file rows to the database. Restore
 * runs the subclass restore under the same impersonation, and subclasses use the protected zip,
 * name, wait and unzip helpers. Unzip reads static status fields that SetOverwriteStatus and
 * SetNotFoundStatus write. These statics are shared by every instance and persist until
 * ResetUnzipStatus clears them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NORREMEX.ExtraBackup.Common;
using static NORREMEX.ExtraBackup.Common.Translator;
using NORREMEX.ExtraBackup.Service.DataBase;

namespace NORREMEX.ExtraBackup.Service.Tasks
{
    /// <summary>
    /// ExecutorBase is an abstract base class for task execution culture specific operations
    /// </summary>
    public abstract class ExecutorBase
    {
        /// <summary>
        /// Overwrite decision that Unzip applies to each extracted file, written by
        /// SetOverwriteStatus; volatile so Unzip's reads see writes made on another thread.
        /// </summary>
        private static volatile UnZipWaitStatus UnzipStatus = UnZipWaitStatus.Unset;
        /// <summary>
        /// Target name passed with Rename and OverWrite answers; Unzip clears it after every file.
        /// </summary>
        private static string newZipfileName = string.Empty;
        /// <summary>
        /// Drives Unzip's missing-archive loop: Unset means no prompt has been sent yet, Waiting
        /// means a prompt is pending.
        /// </summary>
        private static volatile NotFoundWaitStatus FileNotFoundStatus = NotFoundWaitStatus.Unset;
        /// <summary>
        /// Replacement archive path from SetNotFoundStatus, used by Unzip only when the status is
        /// NewName.
        /// </summary>
        private static string newBackupFileName = string.Empty;

        /// <summary>
        /// Task which is currently being executed
        /// </summary>
        public TaskWork Task { get; set; }

        /// <summary>
        /// Initialize an instance of ExecutorBase which is used to do culture specific operations with task execution
        /// </summary>
        /// <param name="task">Task for execution</param>
        public ExecutorBase(TaskWork task)
        {
            Task = task;
        }

        /// <summary>
        /// Instantiate executor for the selected task
        /// </summary>        
        public static ExecutorBase GetExecutor(TaskWork task)
        {
            ExecutorBase executor = null;

            // task and its Settings must be non-null; any destination not listed falls back to the
            // hard-drive executor, so this overload never returns null.
            switch (task.Settings.Task_destination)
            {
                case Common.Task.DestinationVariant.HardDrive:
                    executor = new Executor_HardDrive(task);
                    break;
                case Common.Task.DestinationVariant.FTP:
                    executor = new Executor_FTP(task);
                    break;
                case Common.Task.DestinationVariant.Removable:
                    executor = new Executor_Removable(task);
                    break;
                default:
                    executor = new Executor_HardDrive(task);
                    break;
            }

            return executor;
        }

        /// <summary>
        /// Instantiate executor for the selected task
        /// </summary>
        public static ExecutorBase GetExecutor(long taskID)
        {
            // Loading the task also stamps its last-run date, so this overload marks the task as
            // run before any work starts.
            TaskWork taskToRun = ExecutorBase.GetTaskByID(taskID);

            // No executor is made when no task was produced for the ID.
            if (taskToRun == null)
            {
                return null;
            }
            return GetExecutor(taskToRun);
        }

        /// <summary>
        /// Make a backup of task files
        /// </summary>
        public bool BackUP()
        {
            // Without a task, nothing is reported and false is returned.
            if (Task == null)
            {
                return false;
            }

            bool ret = false;

            OutPut.Write(new NotifyInfo()
            {
                TaskID = Task.TaskID,
                Event = EBEvents.Task_Generating_Filelist,
                Type = EventType.Message,
                IsRestore = false,
                Message = Constant.Task_Generating_Filelist,
                StateComplited = 0
            });

            // These first counts describe the full file list before change filtering and are
            // reported in the started message.
            int total_files = Task.Files.Count;
            int total_directories = 0;

            // Each distinct directory is kept once, and its path segments are counted, so shared
            // parents add to the count again: files under C:\a\b and C:\a\c give C:, a, b and C:,
            // a, c, six in total.
            List<string> all_directories = new List<string>();
            string dirName;
            foreach (FileData file in Task.Files)
            {
                dirName = Path.GetDirectoryName(file.Name);
                if (!all_directories.Contains(dirName))
                {
                    all_directories.Add(dirName);
                }
            }

            string[] dirnames;
            foreach (string dir in all_directories)
            {
                dirnames = dir.Split(Path.DirectorySeparatorChar);
                total_directories += dirnames.Length;
            }

            OutPut.Write(new NotifyInfo()
            {
                TaskID = Task.TaskID,
                Event = EBEvents.Task_Check_Backups_Identity,
                Type = EventType.Message,
                IsRestore = false,
                Message = Constant.Task_Checking_Backups_Identity
            });

            // With CheckBackup off the flag stays true and filtering runs; with it on, a failed
            // identity check keeps the full list, so every file is backed up.
            bool check_backup = true;
            if (Task.Settings.CheckBackup)
            {
                check_backup = Check_BackupIdentity();
            }

            OutPut.Write(new NotifyInfo()
            {
                TaskID = Task.TaskID,
                Event = EBEvents.Information,
                Type = EventType.Message,
                IsRestore = false,
                Message = string.Format(Constant.Task_Generating_Filelist_Started, total_files.ToString(), total_directories.ToString())
            });

            if (check_backup)
            {
                // Replaces the task's file list, so the archive and the database rows written
                // later cover only the filtered files.
                Task.Files = GetFilesToBackUp(Task.Files, Task.TaskID);
            }

            OutPut.Write(new NotifyInfo()
            {
                TaskID = Task.TaskID,
                Event = EBEvents.Information,
                Type = EventType.Message,
                IsRestore = false,
                Message = string.Format(Constant.Task_Generating_Filelist_Completed, Task.Files.Count)
            });

            // Nothing changed since the recorded backups, so no archive or database rows are
            // produced and the run still counts as successful.
            if (Task.Files.Count == 0)
            {
                OutPut.Write(new NotifyInfo()
                {
                    IsRestore = false,
                    TaskID = Task.TaskID,
                    Event = EBEvents.Information,
                    Type = EventType.Message,
                    Message = Constant.Task_Real_Nothing_To_Do
                });
                return true;
            }

            // Counts are redone over the filtered list, and file sizes are summed into the source
            // size stored in the settings.
            total_files = Task.Files.Count;
            all_directories = new List<string>();

            long sourceTotalSize = 0;
            total_directories = 0;
            foreach (FileData file in Task.Files)
            {
                dirName = Path.GetDirectoryName(file.Name);
                if (!all_directories.Contains(dirName))
                {
                    all_directories.Add(dirName);
                }
                sourceTotalSize += file.FileSize;
            }
            Task.Settings.SetSourceSize(sourceTotalSize);

            foreach (string dir in all_directories)
            {
                dirnames = dir.Split(Path.DirectorySeparatorChar);
                total_directories += dirnames.Length;
            }

            OutPut.Write(new NotifyInfo()
            {
                TaskID = Task.TaskID,
                Event = EBEvents.Task_Generating_Filelist,
                Type = EventType.Message,
                IsRestore = false,
                Message = string.Format(Constant.Task_Real_Stats, total_files.ToString(), total_directories.ToString())
            });

            // The subclass backup and the database writes both run inside the impersonation scope,
            // which ends when the using block disposes it.
            using (var imp = new WindowsImpersonation(Task))
            {
                ret = this.BackUP_Implementation();

                if (ret)
                {
                    //writing data to database
                    OutPut.Write(new NotifyInfo()
                        {
                            TaskID = Task.TaskID,
                            Event = EBEvents.Task_Writing_Database,
                            Type = EventType.Message,
                            IsRestore = false,
                            Message = string.Format(Constant.Task_Writing_Data_Database, new object[] {})
                        });

                    // The settings in force for this run are stored with the backup record, and
                    // the returned ID links every file row to that record.
                    string taskSettings=Task.Settings.Serialize();

                    // BackUpFileName is read after BackUP_Implementation returns, so it holds
                    // whatever value the implementation left.
                    long backupFileID = DB_BackUpFiles.Insert(Task.BackUpFileName, Task.TaskID, taskSettings);
                    DB_Files.InsertFiles(Task.Files, Task.TaskID, backupFileID);
                }
            }

            return ret;
        }

		/// <summary>
		/// Restore task files from backup
		/// </summary>
		public bool Restore()
		{
			if (Task == null)
			{
				return false;
			}
			
			bool ret = false;
			// The subclass restore runs inside the same impersonation scope used for backup.
			using (var imp = new WindowsImpersonation(Task))
			{
				ret = this.Restore_Implementation();
			}
			return ret;
		}

        /// <summary>
        /// Set result of user response from the dialog to overwrite server dll instance of <see cref="NORREMEX.ExtraBackup.Common.OverwriteResponse"/>
        /// </summary>
        /// <param name="response"><see cref="NORREMEX.ExtraBackup.Common.OverwriteResponse"/></param>
        public static void SetOverwriteStatus(OverwriteResponse response)
        {
            newZipfileName = response.NewZipFileName;
            // The cast maps by numeric value, so the response enum's values must line up with
            // UnZipWaitStatus.
            UnzipStatus = (UnZipWaitStatus)response.Status;
        }

        /// <summary>
        /// Set result of user response from the dialog to file not found server dll instance of <see cref="NORREMEX.ExtraBackup.Common.NotFoundResponce"/>
        /// </summary>
        /// <param name="responce"><see cref="NORREMEX.ExtraBackup.Common.NotFoundResponce"/></param>
        public static void SetNotFoundStatus(NotFoundResponce responce)
        {
            // The new name is kept only for NewName; any other answer clears it, so a stale
            // name from an earlier prompt cannot be reused.
            if (responce.Status == NotFoundStatus.NewName)
            {
                newBackupFileName = responce.NewFileName;
            }
            else
            {
                newBackupFileName = string.Empty;
            }
            // Cast by numeric value, as in SetOverwriteStatus, so NotFoundStatus values must match
            // NotFoundWaitStatus.
            FileNotFoundStatus = (NotFoundWaitStatus)responce.Status;
        }

        /// <summary>
        /// Clears both prompt states and both names; without it a Cancel, SkipAll or OverWriteAll
        /// left from an earlier Unzip call carries into the next, because Unzip only sets a fresh
        /// status when it finds Unset.
        /// </summary>
        public static void ResetUnzipStatus()
        {
            UnzipStatus = UnZipWaitStatus.Unset;
            newZipfileName = string.Empty;
            newBackupFileName = string.Empty;
            FileNotFoundStatus = NotFoundWaitStatus.Unset;
        }

        /// <summary>
        /// Get task from the database by its ID, set LastRun
        /// </summary>
        public static TaskWork GetTaskByID(long ID)
        {
            // The last-run date is updated on load, before the TaskWork wrapper is created.
            NORREMEX.ExtraBackup.Common.Task currentTask = new NORREMEX.ExtraBackup.Common.Task();
            currentTask.Load(ID);
            currentTask.SetLastRunDate();
            return TaskWork.CreateInstance(currentTask, ID);
        }

        /// <summary>
        /// Get list of paths which should be backed up
        /// </summary>
        /// <param name="files">Filenames which of the task</param>
        /// <param name="taskID"> ID of the task</param>
        private List<FileData> GetFilesToBackUp(List<FileData> files, long taskID)
        {
            // Progress is reported only after it grows by more than one percent: with 250 files
            // each adds 0.4 percent, so reports come at files 3 (1.20) and 6 (2.40); an empty list
            // skips the loop and its division.
            List<FileData> fileNames = new List<FileData>();


            decimal progressObserved = 0;
            decimal curProgress = 0;
            int fileObserved = 0;

            // Only the IDs of available backups are searched when looking up a file's recorded
            // write time.
            List<long> backupFileIDs = DB_BackUpFiles.Get_Available_Task_Backups(taskID);

            foreach (FileData file in files)
            {
                fileObserved++;
                curProgress = (decimal)fileObserved / (decimal)files.Count * 100.0M;
                if (progressObserved + 1 < curProgress)
                {
                    var inf = new NotifyInfo()
                    {
                        Event = EBEvents.Task_Generating_Filelist,
                        IsRestore = false,
                        Message = string.Format(Constant.Task_Generating_Filelist_Percent, curProgress.ToString("0.00")),
                        TaskID = taskID,
                        Type = EventType.Message,
                        StateComplited = (double)curProgress
                    };

                    OutPut.Write(inf);
                    progressObserved = curProgress;
                }

                // A file is kept when no write time is recorded for it, or when the recorded ticks
                // are older than its current LastWriteTime; an equal or newer recorded time
                // excludes it.
                long? lastWriteTime = DB_Files.GetLastWriteTime(file.Name, Task.TaskID, backupFileIDs);
                if (!lastWriteTime.HasValue)
                {
                    fileNames.Add(file);
                    continue;
                }
                else
                {
                    if (lastWriteTime < file.LastWriteTime.Ticks && lastWriteTime.HasValue)
                    {
                        fileNames.Add(file);
                    }
                    continue;
                }
            }

            return fileNames;
        }

        /// <summary>
        /// Returning false makes BackUP back up the whole file list instead of only changed files.
        /// </summary>
        protected abstract bool Check_BackupIdentity();

        /// <summary>
        /// A true result is what makes BackUP write the backup record and file rows.
        /// </summary>
        protected abstract bool BackUP_Implementation();

        /// <summary>
        /// Runs inside Restore's impersonation scope; its result is returned unchanged.
        /// </summary>
        protected abstract bool Restore_Implementation();

        /// <summary>
        /// Thread sleep for a specified amount of time
        /// </summary>
        /// <param name="Sec">Amount of time to wait in seconds</param>
        protected void Wait(double Sec)
        {
            // Sleeps in 1 ms steps until the stopwatch reaches Sec times 1000 ms, e.g. 0.5 gives
            // 500 ms; zero or negative returns on the first pass.
            System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
            timer.Start();

            while (true)
            {
                if (!System.Threading.Thread.CurrentThread.IsAlive)
                {
                    timer.Stop();
                    break;
                }
                if (timer.ElapsedMilliseconds >= (Sec * 1000))
                {
                    timer.Stop();
                    break;
                }
                System.Threading.Thread.Sleep(1);
            }
        }

		/// <summary>
		/// Prepare the backup archive in temp folder
		/// </summary>
		/// <param name="zipFileName">name of the file to backup including path</param>
		/// <returns>overall size of the zipped file</returns>
		protected long PrepareZIP(string zipFileName)
		{
            try
            {
                var inf = new NotifyInfo()
                {
                    TaskID = Task.TaskID,
                    Event = EBEvents.Task_Zipping,
                    Type = EventType.Message,
                    Message = Constant.Task_Zipping
                };

                OutPut.Write(inf);

                long sizeZipped = 0;

                //zip down
                ZipParameters zip = new ZipParameters();
                // The zip comment records the archive's own path.
                zip.Comment = zipFileName;
                // A non-empty task password selects WinZip AES-256 with that password; otherwise
                // the archive is written unencrypted with no password.
                if (!string.IsNullOrEmpty(Task.Settings.TaskCompressPassword))
                {
                    zip.Encryption = Ionic.Zip.EncryptionAlgorithm.WinZipAes256;
                    zip.Password = Task.Settings.TaskCompressPassword;
                }
                else
                {
                    zip.Encryption = Ionic.Zip.EncryptionAlgorithm.None;
                    zip.Password = null;
                }
                zip.ZipName = zipFileName;

                // sizeZipped comes back through the out parameter and is the method's result.
                Zipper.ZipFiles(this.Task.Files, zip, this.Task.TaskID, out sizeZipped);

                // A zero size stores nothing and sends no completion message, and 0 is returned.
                if (sizeZipped > 0)
                {
                    try
                    {
                        // A failure to store the backup size is ignored so the archive result
                        // still returns.
                        this.Task.Settings.SetBackUpSize(sizeZipped);
                    }
                    catch { }
                    // Integer division by 1000 and this format give whole thousands grouped by
                    // spaces, so 1234567 bytes are shown as 1 234.
                    System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo
                    {
                        NumberGroupSeparator = " ",
                        NumberDecimalDigits = 0
                    };

                    var complNotification = new NotifyInfo()
                    {
                        TaskID = Task.TaskID,
                        Event = EBEvents.Task_Zipping_Complete,
                        Type = EventType.Message,
                        Message = string.Format(Constant.Task_Zipping_Complete, (sizeZipped / 1000).ToString("N", provider)),
                    };

                    OutPut.Write(complNotification);
                }

                return sizeZipped;
            }
            catch(Exception ex)
            {
                throw ex;
            }
		}

		/// <summary>
		/// Delete zip file after backing up
		/// </summary>
		/// <param name="zipFileName">File to delete with path</param>
		protected void DeleteZIP(string zipFileName)
		{
            try
            {
                // A null or empty name, or a file already gone, leaves nothing to do.
                if (string.IsNullOrEmpty(zipFileName))
                    return;

                if (File.Exists(zipFileName))
                {
                    // Any failure while deleting is swallowed, so the caller continues.
                    File.Delete(zipFileName);
                }
            }
            catch(Exception)
            { }
		}

        /// <summary>
        /// Get name of the backup file
        /// </summary>
        protected string GetBackupFileName()
        {
            // The name carries the UTC time to the second, so two calls within the same second
            // give the same name.
            string zipFileName = "ExtraBackup-" + DateTime.UtcNow.ToString("yyyy-MM-dd-HH-mm-ss-UTC") + ".zip";
            return zipFileName;
        }

        /// <summary>
        /// Unzip backup file
        /// </summary>
        /// <param name="taskRestore">Unzipping backup process</param>
        protected bool Unzip(TaskRestore taskRestore)
        {
            string toUnzip = taskRestore.ZipFileName;

            bool success = true;

            // success doubles as the loop flag: it turns false once the archive exists; a new name
            // is checked on the next pass.
            while (success)
            {
                // A Cancel from an earlier prompt ends the restore at once; it stays Cancel until
                // ResetUnzipStatus.
                if (FileNotFoundStatus == NotFoundWaitStatus.Cancel)
                {
                    return false;
                }

                if (!File.Exists(toUnzip))
                {
                    // The prompt is sent only while no answer is pending; Waiting is set before
                    // the callback fires so that an answer arriving during the call is not
                    // overwritten afterward.
                    if (FileNotFoundStatus == NotFoundWaitStatus.Unset)
                    {
                        var err = new NotifyInfo()
                        {
                            TaskID = Task.TaskID,
                            Event = EBEvents.MissingBackup,
                            Type = EventType.Exception,
                            IsRestore = true,
                            Message = string.Format(Constant.Error_Backup_Not_Found, toUnzip)
                        };

                        OutPut.Write(err);

                        var inf = new NotifyInfo()
                        {
                            TaskID = Task.TaskID,
                            Event = EBEvents.MissingBackup,
                            Type = EventType.Exception,
                            IsRestore = true,
                            Message = Constant.Warning_Waiting_User_Responce
                        };

                        OutPut.Write(inf);

                        NotFoundRequest nrequest = new NotFoundRequest();
                        nrequest.FileName = toUnzip;
                        nrequest.TaskID = Worker.CurrentTask.TaskID;
                        FileNotFoundStatus = NotFoundWaitStatus.Waiting;
                        ExtraBackUpService.FireNotFoundCallback(nrequest);
                    }
                    switch (FileNotFoundStatus)
                    {
                        case NotFoundWaitStatus.Waiting:
                            // Polls every 100 ms; if the named interface mutex did not already
                            // exist, createdNew is true, no other process holds that name, and the
                            // wait is cancelled with false.
                            System.Threading.Thread.Sleep(100);
                            bool createdNew;
                            System.Threading.Mutex mutex = new System.Threading.Mutex(false, ConstantsSystem.MUTEX_INTERFACE, out createdNew);
                            // The handle is closed at once; it is opened only to test whether the
                            // name exists.
                            mutex.Close();
                            if (createdNew)
                            {
                                FileNotFoundStatus = NotFoundWaitStatus.Cancel;
                                return false;
                            }
                            continue;
                        // Skip resets to Unset, so a later Unzip call prompts again.
                        case NotFoundWaitStatus.Skip:
                            FileNotFoundStatus = NotFoundWaitStatus.Unset;
                            return false;
                        // The new path is checked on the next pass; if it is missing too, the
                        // Unset status sends a fresh prompt.
                        case NotFoundWaitStatus.NewName:
                            FileNotFoundStatus = NotFoundWaitStatus.Unset;
                            toUnzip = newBackupFileName;
                            continue;
                        // Cancel is left set, so later Unzip calls also stop at the first check.
                        case NotFoundWaitStatus.Cancel:
                            return false;
                    }
                    continue;
                }
                success = false;
            }

            // Each key is an archive entry with name, size and modify date, mapped to the
            // directory it is extracted into.
            var files=taskRestore.FilesToUnzip;
            bool OverWrite = taskRestore.OverWrite;
            foreach (var file in files.Keys)
            {
                try
                {
                    string pathTo = files[file];
                    // The target directory is created first so extraction and the existence check
                    // below have a folder to use.
                    if (!Directory.Exists(pathTo))
                    {
                        Directory.CreateDirectory(pathTo);
                    }

                    // Only the first file sets the mode while it is Unset: OverWrite gives
                    // CanWrite for every file, otherwise Waiting makes each existing target
                    // prompt.
                    if (UnzipStatus == UnZipWaitStatus.Unset)
                    {
                        if (OverWrite)
                        {
                            UnzipStatus = UnZipWaitStatus.CanWrite;
                        }
                        else
                        {
                            UnzipStatus = UnZipWaitStatus.Waiting;
                        }
                    }

                    // writeOnce marks a file extracted only because its target did not exist, so
                    // the status returns to Waiting; writeAfterSkipAll marks such a file under
                    // SkipAll.
                    bool writeOnce = false;
                    bool writeAfterSkipAll = false;

                    if (UnzipStatus == UnZipWaitStatus.Waiting 
                        || UnzipStatus == UnZipWaitStatus.SkipAll)
                    {
                        // Existence is checked against the target folder plus the entry's file
                        // name only.
                        string filePath = Path.Combine(pathTo, Path.GetFileName(file.FileName));
                        if (File.Exists(filePath))
                        {
                            if (UnzipStatus == UnZipWaitStatus.SkipAll)
                            {
                                // With SkipAll, existing files are skipped silently while files
                                // not yet present are still extracted below. Skipped files still
                                // advance the restored byte count.
                                RestoreWorker.currentBytes += file.FileSize;
                                continue;
                            }
                            // The warning and overwrite request go out, and the branches below act
                            // on whatever status is set when FireOverwriteCallback returns.
                            var fileNotification = new NotifyInfo()
                            {
                                TaskID = Task.TaskID,
                                IsRestore = true,
                                Event = EBEvents.MissingBackup,
                                Type = EventType.Exception,
                                Message = string.Format(Constant.Warning_File_Exists, file.FileName)
                            };

                            OutPut.Write(fileNotification);

                            OverwriteRequest request = new OverwriteRequest();
                            request.FileName = file.FileName;
                            request.FileSize = file.FileSize;
                            request.DateCreated=file.DateModify;
                            ExtraBackUpService.FireOverwriteCallback(request);
                        }
                        else
                        {
                            if (UnzipStatus == UnZipWaitStatus.SkipAll)
                            {
                                writeAfterSkipAll = true;
                            }
                            else
                            {
                                writeOnce = true;
                                UnzipStatus = UnZipWaitStatus.CanWrite;
                            }
                        }
                    }

                    try
                    {
                        // Cancel ends the restore as a success and leaves Waiting for a later
                        // call.
                        if (UnzipStatus == UnZipWaitStatus.Cancel)
                        {
                            UnzipStatus = UnZipWaitStatus.Waiting;
                            return true;
                        }
                        else if (UnzipStatus == UnZipWaitStatus.Skip)
                        {
                            // Skip applies to this file only: its size still advances the restored
                            // byte count and the next existing file prompts again.
                            RestoreWorker.currentBytes += file.FileSize;
                            UnzipStatus = UnZipWaitStatus.Waiting;
                            continue;
                        }
                        else if (UnzipStatus == UnZipWaitStatus.SkipAll)
                        {
                            // Under SkipAll only files whose target did not exist are extracted;
                            // existing ones just count their bytes.
                            if (writeAfterSkipAll)
                            {
                                Zipper.UnZipFiles(toUnzip, file.FileName, pathTo, this.Task.Settings.TaskCompressPassword, Task.TaskID);
                            }
                            else
                            {
                                RestoreWorker.currentBytes += file.FileSize;
                            }
                            writeAfterSkipAll = false;
                            continue;
                        }
                        else if (UnzipStatus == UnZipWaitStatus.Rename)
                        {
                            // Rename and OverWrite are one-time answers: the status returns to
                            // Waiting and the supplied name is used for this file.
                            UnzipStatus = UnZipWaitStatus.Waiting;
                            Zipper.UnZipFiles(toUnzip, file.FileName, pathTo, this.Task.Settings.TaskCompressPassword, newZipfileName, Task.TaskID);
                        }
                        else if (UnzipStatus == UnZipWaitStatus.OverWrite)
                        {
                            UnzipStatus = UnZipWaitStatus.Waiting;
                            Zipper.UnZipFiles(toUnzip, file.FileName, pathTo, this.Task.Settings.TaskCompressPassword, newZipfileName, Task.TaskID);
                        }
                        else if (UnzipStatus == UnZipWaitStatus.OverWriteAll)
                        {
                            // OverWriteAll keeps its status, so every following file is extracted
                            // without a prompt.
                            Zipper.UnZipFiles(toUnzip, file.FileName, pathTo, this.Task.Settings.TaskCompressPassword, newZipfileName, Task.TaskID);
                        }
                        else if (UnzipStatus == UnZipWaitStatus.CanWrite)
                        {
                            Zipper.UnZipFiles(toUnzip, file.FileName, pathTo, this.Task.Settings.TaskCompressPassword, Task.TaskID);
                            if (writeOnce)
                            {
                                UnzipStatus = UnZipWaitStatus.Waiting;
                                writeOnce = false;
                            }
                        }
                    }
                    finally
                    {
                        // Runs on continue and return as well, so an answer's name applies to one
                        // file only.
                        newZipfileName = "";
                        writeOnce = false;
                        writeAfterSkipAll = false;
                    }
                }
                catch (Exception exept)
                {
                    // A thread abort stops the restore with false; any other failure is reported
                    // and the loop moves to the next file.
                    if (exept is System.Threading.ThreadAbortException)
                    {
                        return false;
                    }
                    var notification = new NotifyInfo()
                    {
                        TaskID = Task.TaskID,
                        Type = EventType.Failure,
                        Event = EBEvents.FailToRestoreFile,
                        Message =
                            string.Format(Constant.Error_Extract_File_From_Backup,
                                          file.FileName,
                                          toUnzip,
                                          exept.Message),
                        ExceptionDescription = exept.StackTrace
                    };

                    OutPut.Write(notification);
                }
            }
            // True is returned even when some files failed; those failures appear only as
            // notifications.
            return true;
        }
    }
}
