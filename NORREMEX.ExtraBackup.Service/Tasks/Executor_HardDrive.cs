/*
 * Backs up to and restores from a local or mapped folder. The backup writes the archive straight
 * into the destination folder with no temp copy, and treats a zero-size result as failure. The
 * restore unpacks the archive named in SettingsRestore in place. The check marks recorded backup
 * files as deleted in the database when they no longer exist on disk.
 */
using System;
using System.Collections.Generic;
using NORREMEX.ExtraBackup.Common;
using System.IO;
using NORREMEX.ExtraBackup.Service.DataBase.FilesDataBaseDataSetTableAdapters;
using static NORREMEX.ExtraBackup.Common.Translator;
using Ionic.Zip;

namespace NORREMEX.ExtraBackup.Service.Tasks
{
    public class Executor_HardDrive : ExecutorBase
    {
        public Executor_HardDrive(TaskWork task)
            : base(task)
        {
        }

        protected override bool BackUP_Implementation()
        {
            try
            {
                Console.WriteLine("Back UP on HARD");
                string curFileName = GetBackupFileName();

                #region
                // CreateDirectory also creates any missing parent folders in the path.
                if (!Directory.Exists(Task.Settings.Task_destinationLocalPath))
                {
                    Directory.CreateDirectory(Task.Settings.Task_destinationLocalPath);
                }

                curFileName = Path.Combine(Task.Settings.Task_destinationLocalPath, curFileName);
                #endregion

                // Unlike the FTP backup, the full local path is stored here rather than the bare
                // file name.
                Task.BackUpFileName = curFileName;

                long zipSize = PrepareZIP(curFileName);
                // PrepareZIP returning 0 counts as a failed backup; the archive file is not
                // removed here.
                if (zipSize == 0)
                    return false;
                return true;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected override bool Restore_Implementation()
        {
            try
            {

                OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = true, Event = Common.EBEvents.Task_Unzipping, Message = string.Format(Constant.Task_Unzipping, RestoreWorker.Backup_Current.ToString(), RestoreWorker.Backup_Count.ToString()) });
                // The archive is read from the path already stored in SettingsRestore; no download
                // or copy is needed.
                bool UnzipResult = Unzip(Task.SettingsRestore);

                if (UnzipResult)
                {
                    OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = true, Event = Common.EBEvents.Task_Unzipping_Complete, Message = string.Format(Constant.Task_Unzipping_Complete, RestoreWorker.Backup_Current.ToString(), RestoreWorker.Backup_Count.ToString()) });
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The same check as the FTP version, done directly on disk with no connection or retries.
        /// </summary>
        protected override bool Check_BackupIdentity()
        {
            bool result = true;


            Dictionary<long, string> filesList = new Dictionary<long, string>();
            using (BackUpFilesTableAdapter backup_da = new BackUpFilesTableAdapter(true))
            {
                DataBase.FilesDataBaseDataSet.BackUpFilesDataTable backup_dt = new DataBase.FilesDataBaseDataSet.BackUpFilesDataTable();
                backup_da.FillByTaskID(backup_dt, Task.TaskID);

                foreach (DataBase.FilesDataBaseDataSet.BackUpFilesRow row in backup_dt.Rows)
                {
                    if (row.IsDeleted)
                        continue;
                    filesList.Add(row.ID, row.Name);
                }
                if (filesList.Count == 0)
                    return result;

                // File.Exists resolves relative names against the process working directory, so
                // stored names need to be full paths to be found.
                foreach (long id in filesList.Keys)
                    if (!File.Exists(filesList[id]))
                    {
                        backup_da.UpdateDeleted(true, id);
                        result = false;
                        OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = false, Event = Common.EBEvents.ErrorCopyBackupNotFound, Type = Common.EventType.Warnings, Message = String.Format(Constant.Task_BI_File_Not_Found, filesList[id]) });
                    }
            }

            return result;
        }
    }
}
