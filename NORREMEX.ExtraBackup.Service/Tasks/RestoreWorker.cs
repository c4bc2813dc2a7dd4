using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using NORREMEX.ExtraBackup.Common;
using NORREMEX.ExtraBackup.Service.DataBase;

namespace NORREMEX.ExtraBackup.Service.Tasks
{
    /// <summary>
    /// Restores chosen catalogue files by grouping them per backup archive and running one executor
    /// per archive. Progress and FTP re-login state are static, so only one restore can be tracked
    /// at a time.
    /// </summary>
    internal class RestoreWorker
    {
        private RestoreOptions _options;
        public static long FilesizeTotal = 0;
        public static long currentBytes = 0;
        public static long currentBytesInFile = 0;
        public static int Backup_Count = 0;
        public static int Backup_Current = 0;
        public static bool FTPWaitNewAuth = false;
        public static bool FTPNewAuth_status = false;
        public static string NewLogin = "";
        public static string NewPassword = "";

        public RestoreWorker (RestoreOptions options)
        {
            _options = options;
            // Clears the shared static progress and FTP state left by any earlier restore.
            ResetValues();
        }

        /// Restore the backup's and files defined in the RestoreOptions
        /// <param name="taskID">The Parent TaskID</param>
        /// <returns>A bool that tells if the function got executed without problems</returns>
        public bool Restore(long taskID)
        {
            bool SuccesFullProccesed = true;
            Dictionary<DB_BackUpFiles.BackUpInfo, List<DB_Files.FileInfo>> BackUpFiles = new Dictionary<DB_BackUpFiles.BackUpInfo, List<DB_Files.FileInfo>>();
            // Files missing from the catalogue, or whose backup record cannot be found, are
            // skipped without being reported.
            foreach (long fileID in _options.FilesToRestore)
            {
                DB_Files.FileInfo fileInfo = DB_Files.GetFileInfo(fileID);
                if (fileInfo != null)
                {
                    // BackUpInfo keys are found by BackUpFileID and not by reference, so two files
                    // of one archive share one key and one extraction.
                    DB_BackUpFiles.BackUpInfo backUpFile = GetBackUpInfo(BackUpFiles, fileInfo.BackUPFileID);
                    if (backUpFile != null)
                    {
                        BackUpFiles[backUpFile].Add(fileInfo);
                    }
                    else
                    {
                        DB_BackUpFiles.BackUpInfo backupFileInfo = DB_BackUpFiles.GetBackUP_ByID(fileInfo.BackUPFileID);
                        if (backupFileInfo != null)
                        {
                            BackUpFiles[backupFileInfo] = new List<DB_Files.FileInfo>() { fileInfo };
                        }
                    }
                }
            }

            //Now we have a dictionary with the Backups as key(s) and the Files that we need as the value(s)
            //Extract them per archive
            //First reset the unzip status to unset
            ExecutorBase.ResetUnzipStatus();
            long totalBytes = 0;
            List<DB_Files.FileInfo> FilesAdd;
            foreach (DB_BackUpFiles.BackUpInfo backup in BackUpFiles.Keys)
            {
                FilesAdd = BackUpFiles[backup];
                foreach(DB_Files.FileInfo file in FilesAdd)
                {
                    totalBytes += file.FileSize;
                }
            }
            // Total is the sum of catalogued sizes, e.g. files of 100 and 250 bytes give 350, and
            // is published before extraction so progress has a denominator.
            FilesizeTotal = totalBytes;
            Backup_Count = BackUpFiles.Keys.Count;
            foreach (DB_BackUpFiles.BackUpInfo backup in BackUpFiles.Keys)
            {
                try
                {
                    // Counted before work starts, so a failing archive still advances the "current
                    // of count" display.
                    Backup_Current++;
                    Task task = Task.DeSerialize(backup.BackUpFileSettings, backup.TaskID);
                    TaskWork worker = TaskWork.CreateInstance(task, taskID);
                    worker.BackUpFileName = backup.BackUpFileName;
                    TaskRestore restoreSettings = new TaskRestore();
                    restoreSettings.ZipFileName = backup.BackUpFileName;
                    restoreSettings.OverWrite = _options.OverwriteExisting;
                    FillDirectoriesForFiles(restoreSettings.FilesToUnzip, BackUpFiles[backup]);
                    worker.SettingsRestore = restoreSettings;
                    ExecutorBase executor = ExecutorBase.GetExecutor(worker);
                    bool executed = executor.Restore();
                    if (!executed)
                        SuccesFullProccesed = false;
                }
                catch (Exception e)
                {
                    // A thread abort stops the whole restore at once and reports failure without
                    // logging.
                    if (e is System.Threading.ThreadAbortException)
                        return false;
                    SuccesFullProccesed = false;
                    // This marker message is rethrown unlogged and ends the loop; any other error
                    // is logged and the next archive is still tried.
                    if (e.Message != ConstantsSystem.DONT_LOG_EXCEPTION)
                        OutPut.Write(new NotifyInfo() {TaskID = taskID,IsRestore = true, Event = EBEvents.RestoreAccesToBackup, Type = EventType.Exception 
                        , Message = string.Format(Translator.Constant.Error_Extract_Date_From_Backup, backup.BackUpFileName, e.Message)
                        ,ExceptionDescription = e.StackTrace});
                    else throw e;
                }
            }
            // False if any archive failed, even though later archives may have been restored.
            return SuccesFullProccesed;
        }

        /// <summary>
        /// Returns the Backup that has the specified Parent Backup ID
        /// </summary>
        /// <param name="dict">The dictionary that has the returned backups as keys and a files list that needs to be restored as the value</param>
        /// <param name="DB_BackUpFileID">The ID of the Parent Backup</param>
        /// <returns>The Backup that has the specified Parent Backup ID, the files list inside is not filled!</returns>
        private DB_BackUpFiles.BackUpInfo GetBackUpInfo(Dictionary<DB_BackUpFiles.BackUpInfo, List<DB_Files.FileInfo>> dict, long DB_BackUpFileID)
        {
            foreach (DB_BackUpFiles.BackUpInfo key in dict.Keys)
            {
                if (key.BackUpFileID == DB_BackUpFileID)
                    return key;
            }
            return null;
        }

        /// <summary>
        /// Based upon the restore destination this method fills the directory where we need to extract the files
        /// </summary>
        /// <param name="dict">The dictionary that contains the Restore FileInfo as the key and the destination path as the value, this method fills the value</param>
        /// <param name="files">The Files that need te be restored from the backup archive</param>
        private void FillDirectoriesForFiles(Dictionary<DB_Files.FileInfo, string> dict, List<DB_Files.FileInfo> files)
        {
            string Directory;
            foreach (DB_Files.FileInfo file in files)
            {
                switch (_options.Destination)
                {
                    case RestoreDestination.Original:     //Get the original directory Archive Extract location
                        // Restores into the folder the file was backed up from, e.g. C:\Data for
                        // C:\Data\a.txt.
                        Directory = Path.GetDirectoryName(file.FileName);
                        break;
                    default:              //Set directory to the destination folder
                        Directory = _options.DestinationFolder;
                        if (_options.KeepFullPath)
                        {
                            string path = Path.GetDirectoryName(file.FileName);
                            //Remove the : after the drive letter and the leading separator, so that
                            //Path.Combine keeps the destination folder also for a rooted path like /home/...
                            path = path.Replace(@":\", @"\").TrimStart('\\', '/');
                            Directory = Path.Combine(Directory, path);
                        }
                        break;
                }
                dict[file] = Directory;
            }
        }

        /// <summary>
        /// Tells FTP if the Password is cancelled or not and sets the new login and passwords if needed
        /// </summary>
        /// <param name="status"></param>
        /// <param name="login"></param>
        /// <param name="Password"></param>
        public static void SetNewFTPAuth(bool status, string login, string Password)
        {
            FTPNewAuth_status = status;
            if (status)
            {
                NewLogin = login;
                NewPassword = Password;
            }
            // Cleared last so the waiting side reads the status and credentials only after they
            // are set.
            FTPWaitNewAuth = false;
        }

        private void ResetValues()
        {
            ExecutorBase.ResetUnzipStatus();
            FilesizeTotal = 0;
            currentBytes = 0;
            currentBytesInFile = 0;
            Backup_Count = 0;
            Backup_Current = 0;
            FTPNewAuth_status = false;
            FTPWaitNewAuth = false;
            NewLogin = "";
            NewPassword = "";
        }
    }

    /// <summary>
    /// Negative values are states set by the worker; Waiting and everything above it mark a pending
    /// or answered user prompt.
    /// </summary>
    enum UnZipWaitStatus
    {
        Unset = -2,
        CanWrite = -1,
        Waiting = 0,
        Skip,
        SkipAll,
        OverWrite,
        OverWriteAll,
        Rename,
        Cancel
    }


    /// <summary>
    /// Unset is -1 so it stays apart from Waiting and from the user's answers.
    /// </summary>
    enum NotFoundWaitStatus
    {
        Unset = -1,
        Waiting = 0,
        Skip,
        NewName,
        Cancel
    }
}
