/*
 * Backs up to and restores from a removable drive. The backup path loads the task settings and
 * picks the first ready removable drive that meets every configured criterion. It then builds and
 * creates the destination folder, records the full archive path on Task, and calls PrepareZIP. The
 * restore path wraps Unzip in start and completion notifications. The identity check always
 * passes.
 */
namespace NORREMEX.ExtraBackup.Service.Tasks
{
    using System;
    using System.IO;
    using NORREMEX.ExtraBackup.Common;

    public class Executor_Removable : ExecutorBase
    {
        public Executor_Removable(TaskWork task)
            : base(task)
        { }

        protected override bool BackUP_Implementation()
        {
            try
            {
                Console.WriteLine("Back UP on Removable");

                string backUpFileName = GetBackupFileName();
                                
                // Load is called on the settings object held by Task, so the drive criteria below
                // reflect the stored task.
                Common.Task  taskData = Task.Settings;
                taskData.Load(Task.TaskID);
                
                TaskWork taskDataDetails = GetTaskByID(Task.TaskID);

                var targetDrive = string.Empty;

                var drives = DriveInfo.GetDrives();
                // A criterion applies only when its setting is non-empty, and a drive must satisfy
                // every criterion that is set. With only the label "BACKUP" set, any ready
                // removable drive labelled BACKUP matches, whatever its serial or letter. The
                // first match in GetDrives order wins.
                foreach (var drive in drives)
                {
                    // Ищем среди подключенных накопителей
                    if (drive.DriveType == DriveType.Removable && drive.IsReady)
                    {
                        // The serial is looked up by drive letter alone: a drive name of "E:\"
                        // passes "E".
                        var diskVolumeSerial = USBWorker.GetVolumeSerial(drive.Name[0].ToString());

                        var driveCorrespondsTaskSettings = true;

                        // Если задана метка диска, и метка диска отличается - переходим к следующему
                        if (taskData.DR_VolumeLabel != string.Empty && taskData.DR_VolumeLabel != drive.VolumeLabel)
                        {
                            driveCorrespondsTaskSettings = false;
                        }

                        // Если задан ID диска, и ID диска отличается - переходим к следующему
                        if (taskData.DR_VolumeSN != string.Empty && taskData.DR_VolumeSN != diskVolumeSerial)
                        {
                            driveCorrespondsTaskSettings = false;
                        }

                        // Если задана буква накопителя, и буква накопители отличается - переходим к следующему
                        if (taskData.DR_VolumeLetter != string.Empty)
                        {
                            if (taskData.DR_VolumeLetter != drive.Name[0].ToString())
                            {
                                driveCorrespondsTaskSettings = false;
                            }
                        }

                        // Если накопитель подходит - запоминаем
                        if (driveCorrespondsTaskSettings)
                        {
                            targetDrive = drive.Name[0].ToString();
                            break;
                        }
                    }
                }

                // When no drive matches, an exception with the translated message is thrown to the
                // caller.
                if (targetDrive == string.Empty)
                {
                    throw new Exception(Translator.Constant.Removable_Disk_Not_Found);
                }
                              
                // Without a destination folder the archive goes to the root of the drive.
                string directory = targetDrive + @":\";

                if (taskData.DR_DestinationFolder != string.Empty)
                {
                    // The stored folder's first character is dropped and the rest is appended to
                    // the chosen letter. With drive "E" and folder "D:\Backups", Substring(1)
                    // gives ":\Backups", so the directory becomes "E:\Backups".
                    directory = targetDrive + taskData.DR_DestinationFolder.Substring(1);
                }

                if (!Directory.Exists(directory))
                {
                    // Создаем папку для сохранения архива
                    Directory.CreateDirectory(directory);
                }

                // The full archive path is recorded on Task before zipping starts.
                backUpFileName = Path.Combine(directory, backUpFileName);
                Task.BackUpFileName = backUpFileName;

                // A total archived size of zero is reported as a failed backup.
                long AllArhivedFilesSize = PrepareZIP(backUpFileName);

                if (AllArhivedFilesSize == 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Progress messages carry the current and total backup counts from RestoreWorker. The
        /// completion message is sent only when Unzip returns true.
        /// </summary>
        protected override bool Restore_Implementation()
        {
            try
            {
                OutPut.Write(new NotifyInfo()
                {
                    TaskID = Task.TaskID,
                    IsRestore = true,
                    Event = EBEvents.Task_Unzipping,
                    Type = EventType.Positive,
                    Message = string.Format(Translator.Constant.Task_Unzipping, RestoreWorker.Backup_Current.ToString(), RestoreWorker.Backup_Count.ToString())
                });

                bool unZip = Unzip(Task.SettingsRestore);

                if (unZip)
                {
                    OutPut.Write(new NotifyInfo()
                    {
                        TaskID = Task.TaskID,
                        IsRestore = true,
                        Event = EBEvents.Task_Unzipping_Complete,
                        Type = EventType.Positive,
                        Message = string.Format(Translator.Constant.Task_Unzipping_Complete, RestoreWorker.Backup_Current.ToString(), RestoreWorker.Backup_Count.ToString())
                    });

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            { throw ex; }
        }

        protected override bool Check_BackupIdentity()
        {
            return true;
        }
    }
}
