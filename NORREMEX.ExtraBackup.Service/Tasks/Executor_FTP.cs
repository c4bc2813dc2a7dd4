/*
 * Runs backup, restore and backup-presence checks for tasks whose destination is an FTP server.
 * Backup builds the archive in a temp file first and then uploads it under the generated backup
 * name. Restore downloads the chosen archive to a temp file and unpacks it from there. The check
 * compares the task's recorded backup files with the server and marks missing ones as deleted. All
 * three share one retry loop: each attempt opens a fresh connection through PrepareFtpClient, and
 * failures are reported with NotifyInfo events and followed by the configured pause. Final
 * failures raise an exception whose message is ConstantsSystem.DONT_LOG_EXCEPTION, after the error
 * has already been reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnterpriseDT.Net.Ftp;
using NORREMEX.ExtraBackup.Common;
using System.IO;
using System.Threading;
using NORREMEX.ExtraBackup.Service.DataBase.FilesDataBaseDataSetTableAdapters;
using static NORREMEX.ExtraBackup.Common.Translator;
using Ionic.Zip;

namespace  NORREMEX.ExtraBackup.Service.Tasks
{
    class Executor_FTP : ExecutorBase
    {
        /// <summary>
        /// Byte count returned by PrepareZIP for the current backup; the upload progress handler
        /// divides by it.
        /// </summary>
        long zipSize;
        public Executor_FTP(TaskWork task)
            :base(task)
        {
        }

        /// <summary>
        /// The archive is built once, before any connection is made, and the same temp file is
        /// reused by every upload attempt.
        /// </summary>
        protected override bool BackUP_Implementation()
        {
            string tmpZip = "";

            try
            {
                // The file name is the same on every call, and the finally block deletes the file
                // whatever the outcome.
                tmpZip = Path.Combine(Path.GetTempPath(), "temp_zip.zip");
                zipSize = PrepareZIP(tmpZip);

                string curFileName = GetBackupFileName();
                Task.BackUpFileName = curFileName;

                // When this setting is 0 or negative the loop body never runs, notConnected stays
                // true, and the method reports a connection failure without trying to connect.
                int RetriesLeft = Task.Settings.Task_destinationFTPAdvProxiNumberConnect;
                // notConnected turns false once PrepareFtpClient returns and is never set back.
                // uploadError stays true until an attempt finishes, and fileupload is set by the
                // progress handler once all bytes have been counted.
                bool notConnected = true;
                bool uploadError = true;
                bool fileupload = false;
                for (int i = 0; i < RetriesLeft; i++)
                {
                    FTPConnection ftp = null;
                    try
                    {

                        OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, Event = Common.EBEvents.Task_Try_Connection_Established, Message = Constant.Connection_Try_Establish });

                        // Every attempt builds a new connection, and the using block disposes it
                        // even when the attempt throws.
                        using (ftp = PrepareFtpClient())
                        {
                            notConnected = false;

                            long allSize = zipSize;
                            bool hundredSend = false;
                            decimal lastproc=0;
                            // The handler treats ByteCount as the running total sent. For example,
                            // 5,000,000 of 20,000,000 bytes gives 25.00 percent.
                            ftp.BytesTransferred += (object o, BytesTransferredEventArgs e) =>
                            {
                                // Once exactly 100 percent has been seen, later events for this
                                // connection are ignored.
                                if (hundredSend)
                                    return;
                                // An empty archive has allSize 0, so this guard avoids a division
                                // by zero. In that case no progress is reported and fileupload is
                                // never set.
                                if(allSize<=0)
                                    return;

                                decimal proc = (decimal)e.ByteCount / (decimal)allSize * 100;
                                if (proc == 100)
                                    hundredSend = true;

                                // Marks the whole archive as sent, so that a failure after this
                                // point is treated as a finished upload by the catch below.
                                if(e.ByteCount>=allSize)
                                    fileupload=true;

                                // A notification goes out only when progress has grown by more
                                // than one point. For example, after 25.00 is reported, 25.90 is
                                // skipped and 26.10 is sent.
                                if (proc - lastproc > 1)
                                {
                                    OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, Event = Common.EBEvents.Task_Copy, Message = String.Format(Constant.Task_Copy_Uploading_Progress, proc.ToString("0.00")), StateComplited = (double)proc });
                                    lastproc = proc;
                                }
                            };

                            // An empty path uploads into the directory the server puts the session
                            // in after login. Otherwise the folder is created if it is missing and
                            // made current, so the upload lands inside it.
                            if (!String.IsNullOrEmpty(Task.Settings.Task_destinationFTPPath))
                            {
                                if (!ftp.DirectoryExists(Task.Settings.Task_destinationFTPPath))
                                    ftp.CreateDirectory(Task.Settings.Task_destinationFTPPath);
                                ftp.ChangeWorkingDirectory(Task.Settings.Task_destinationFTPPath);
                            }
                         
                            OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, Event = Common.EBEvents.Task_Connection_Established, Message = Constant.Connection_Established });
                            OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, Event = Common.EBEvents.Task_Copy_Start, Type = Common.EventType.Begin, Message = String.Format(Constant.Task_Copy_Uploading) });
                            // The local temp archive is stored on the server under the generated
                            // backup name.
                            ftp.UploadFile(tmpZip, curFileName);
                            if (ftp != null)
                                ftp.Close();
                            uploadError = false;
                            break;
                        }
                    }
                    catch (FTPAuthenticationException ex)
                    {
                        // Reply 530 means the server refused the login. The same credentials are
                        // used on every attempt, so the backup is stopped at once instead of
                        // retried. Any other authentication failure counts as one failed attempt.
                        if (ex.Message.Contains("code=530"))
                        {
                            OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, Event = Common.EBEvents.WrongLoginPassword, Type = Common.EventType.Error, Message = Constant.Error_WrongLoginPassword });
                            throw new Exception(ConstantsSystem.DONT_LOG_EXCEPTION);
                        }

                        LogErrorAndWait(Task.Settings.Task_destinationFTPAddr, RetriesLeft - i);
                    }
                    catch (Exception ex)
                    {
                        // A thread abort ends the method without further retries or reports; the
                        // finally block still deletes the archive.
                        if (ex is ThreadAbortException)
                            return false;

                        // If the progress handler already counted every byte, the error came after
                        // the data was sent, for example while closing. The connection is closed
                        // with any error ignored, and the upload counts as done.
                        if (fileupload)
                        {
                            if (ftp != null)
                            {
                                try
                                {
                                    ftp.Close();
                                }
                                catch
                                {
                                }
                            }


                            uploadError = false;
                            break;
                        } 


                        // A failure before any connection opened gives a connection-retry warning.
                        // Once a connection has opened, the transfer is cancelled and an
                        // upload-retry warning is sent instead.
                        if (notConnected)
                            LogErrorAndWait(Task.Settings.Task_destinationFTPAddr, RetriesLeft - i);
                        else
                        {
                            if (ftp != null)
                                ftp.CancelTransfer();


                            // The locked-file case is recognised only by this text in the
                            // exception message.
                            if (ex.Message.Contains("used by another process"))
                            {
                                // Файл занят
                                OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, Event = Common.EBEvents.FileLocked, Type = Common.EventType.Error, Message = String.Format(Constant.Error_File_Locked) });
                            }

                            // RetriesLeft - i includes the attempt that just failed. With 3
                            // attempts, the warnings read 3, 2 and then 1.
                            OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, Event = Common.EBEvents.Upload_Retry, Type = Common.EventType.Warnings, Message = String.Format(Constant.Error_Upload_Retry, (RetriesLeft - i).ToString()) });
                            
                            Wait(Task.Settings.Task_destinationFTPAdvProxiPause);
                        }
                    }
                }

                // This is reached only when no attempt connected, which includes the case of zero
                // attempts.
                if (notConnected)
                {
                    OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, Event = Common.EBEvents.ConnectFail, Type = Common.EventType.Error, Message = Constant.Error_Connection });
                    throw new Exception(ConstantsSystem.DONT_LOG_EXCEPTION);
                }

                // This is reached when a connection opened but no attempt finished the upload; the
                // message shows the local temp archive path.
                if (uploadError)
                {
                    OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, Event = Common.EBEvents.ConnectFail, Type = Common.EventType.Error, Message = String.Format(Constant.Error_Upload, tmpZip) });
                    throw new Exception(ConstantsSystem.DONT_LOG_EXCEPTION);
                }

                OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, Event = Common.EBEvents.Task_Copy_Completed, Message = Constant.Task_Copy_Upload_Complete });
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs after success, failure or abort. tmpZip is still empty only if building the
                // temp path itself failed.
                DeleteZIP(tmpZip);
            }
        }
        /// <summary>
        /// Downloads SettingsRestore.ZipFileName from the task's FTP folder into a temp file,
        /// unpacks it from there, and deletes the temp copy afterwards. Credentials rejected during
        /// a restore can be replaced at run time instead of ending the task.
        /// </summary>
        protected override bool Restore_Implementation()
        {
            string tmpZip = "";


            try
            {
                tmpZip = Path.Combine(Path.GetTempPath(), "temp_unzip.zip");
                string SourceFile = Task.SettingsRestore.ZipFileName;

                // The restore uses the same attempt count and pause as the backup, both taken from
                // the task's destination settings.
                int RetriesLeft = Task.Settings.Task_destinationFTPAdvProxiNumberConnect;
                bool notConnected = true;
                bool uploadError = true;

                for (int i = 0; i < RetriesLeft; i++)
                {
                    FTPConnection ftp = null;
                    try
                    {
                        OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = true, Event = Common.EBEvents.Task_Try_Connection_Established, Message = Constant.Connection_Try_Establish });
                     
                        using (ftp = PrepareFtpClient())
                        {
                            notConnected = false;

                            // allSize stays 0 until the remote size has been read, so the handler
                            // ignores any events that come before that.
                            long allSize = 0;
                            bool hundredSend = false;
                            decimal lastproc = 0;
                            ftp.BytesTransferred += (object sender, BytesTransferredEventArgs e) =>
                            {
                                if (hundredSend)
                                    return;
                                if (allSize <= 0)
                                    return;

                                decimal proc = (decimal)e.ByteCount / (decimal)allSize * 100;
                                if (proc == 100)
                                    hundredSend = true;

                                if (proc - lastproc > 0.5M)
                                {
                                    // Обновляем только если есть разница в 0.5% 
                                    OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = true, Event = Common.EBEvents.Task_Copy, Message = String.Format(Constant.Task_Copy_Downloading_Progress, proc.ToString("0.00")), StateComplited = (double)proc });
                                    lastproc = proc;
                                }
                            };

                            //Проверяем существует ли папка назначения, Иначе выходим
                            // An empty path is the server's root, where the backup put the archive.
                            if (!String.IsNullOrEmpty(Task.Settings.Task_destinationFTPPath) && !ftp.DirectoryExists(Task.Settings.Task_destinationFTPPath))
                            {
                                // A missing folder or archive returns false at once without using
                                // up the remaining attempts. The using block still disposes the
                                // connection, and the finally block still runs.
                                OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = true, Event = Common.EBEvents.ErrorCopyBackupNotFound, Type = Common.EventType.Error, Message = String.Format(Constant.Error_Backup_Not_Found, SourceFile) });
                                return false;

                            }

                            // Определяем местоположение
                            if (!String.IsNullOrEmpty(Task.Settings.Task_destinationFTPPath))
                                ftp.ChangeWorkingDirectory(Task.Settings.Task_destinationFTPPath);


                            // Проверяем существование резерва
                            if (!ftp.Exists(SourceFile))
                            {
                                // Archive names are looked up in the current directory, which is
                                // the task folder when one is set.
                                OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = true, Event = Common.EBEvents.ErrorCopyBackupNotFound, Type = Common.EventType.Error, Message = String.Format(Constant.Error_Backup_Not_Found, SourceFile) });
                                return false;
                            }

                            // The size comes from the first listing entry for the file and becomes
                            // the denominator of the download percentage.
                            allSize = ftp.GetFileInfos(SourceFile)[0].Size;

                            OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = true, Event = Common.EBEvents.Task_Connection_Established, Message = Constant.Connection_Established });
                            // Restore messages carry RestoreWorker.Backup_Current and Backup_Count
                            // as the position of this archive among those being restored.
                            OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = true, Event = Common.EBEvents.Task_Copy_Start, Type = Common.EventType.Begin, Message = string.Format(Constant.Task_Copy_Downloading, RestoreWorker.Backup_Current.ToString(), RestoreWorker.Backup_Count.ToString()) });
                            ftp.DownloadFile(tmpZip, SourceFile);
                            if (ftp != null)
                                ftp.Close();
                            uploadError = false;
                            break;
                        }
                    }
                    catch (FTPAuthenticationException ex)
                    {
                        // On a 530 reply the restore asks for new credentials rather than
                        // stopping. FTPWaitNewAuth is set before FireFTPPassword is called with
                        // the server address, and FTPNewAuth_status is read as soon as that call
                        // returns.
                        if (ex.Message.Contains("code=530"))
                        {
                            OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = true, Event = Common.EBEvents.WrongLoginPassword, Type = Common.EventType.Warnings, Message = Constant.Error_WrongLoginPassword });
                            RestoreWorker.FTPWaitNewAuth = true;
                            ExtraBackUpService.FireFTPPassword(Task.Settings.Task_destinationFTPAddr);
                            if (RestoreWorker.FTPNewAuth_status)
                            {
                                // Storing the new login in the task settings makes the next loop
                                // pass use it through PrepareFtpClient. The refused attempt still
                                // uses up one iteration, so a single configured attempt ends the
                                // loop with uploadError still true.
                                Task.Settings.Task_destinationFTPLogin = RestoreWorker.NewLogin;
                                Task.Settings.Task_destinationFTPPass = RestoreWorker.NewPassword;
                            }
                            else
                                throw new Exception(ConstantsSystem.DONT_LOG_EXCEPTION);

                        }
                        else
                            LogErrorAndWait(Task.Settings.Task_destinationFTPAddr, RetriesLeft - i);
                    }
                    catch (Exception ex)
                    {
                        if (ex is ThreadAbortException)
                            return false;

                        // The branches match the backup loop, except that a file fully received is
                        // not treated as success here, and the warning counts download retries.
                        if (notConnected)
                            LogErrorAndWait(Task.Settings.Task_destinationFTPAddr, RetriesLeft - i);
                        else
                        {
                            if (ftp != null)
                                ftp.CancelTransfer();

                            if (ex.Message.Contains("used by another process"))
                            {
                                // Файл занят
                                OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = true, Event = Common.EBEvents.FileLocked, Type = Common.EventType.Error, Message = String.Format(Constant.Error_File_Locked) });
                            }

                            OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = true, Event = Common.EBEvents.Download_Retry, Type = Common.EventType.Warnings, Message = String.Format(Constant.Error_Download_Retry, (RetriesLeft - i).ToString()) });
                            Wait(Task.Settings.Task_destinationFTPAdvProxiPause);
                        }
                    }
                }

                if (notConnected)
                {
                    OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = true, Event = Common.EBEvents.ConnectFail, Type = Common.EventType.Error, Message = Constant.Error_Connection });
                    throw new Exception(ConstantsSystem.DONT_LOG_EXCEPTION);
                }

                // Here uploadError means no attempt finished the download; the error text shows
                // the local temp path.
                if (uploadError)
                {
                    OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = true, Event = Common.EBEvents.ConnectFail, Type = Common.EventType.Error, Message = String.Format(Constant.Error_Upload, tmpZip) });
                    throw new Exception(ConstantsSystem.DONT_LOG_EXCEPTION);
                }

                OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = true, Event = Common.EBEvents.Task_Copy_Completed, Message = string.Format(Constant.Task_Copy_Download_Complete, RestoreWorker.Backup_Current.ToString(), RestoreWorker.Backup_Count.ToString()) });

                // ZipFileName is pointed at the downloaded copy before Unzip, and this change
                // stays in SettingsRestore after the method returns.
                Task.SettingsRestore.ZipFileName = tmpZip;
                OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = true, Event = Common.EBEvents.Task_Unzipping, Type = Common.EventType.Begin, Message = string.Format(Constant.Task_Unzipping, RestoreWorker.Backup_Current.ToString(), RestoreWorker.Backup_Count.ToString()) });
                // The Boolean result of Unzip is not checked here, so this method returns true
                // after a successful download even if unpacking reports false.
                Unzip(Task.SettingsRestore);
 
                OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = true, Event = Common.EBEvents.Task_Unzipping_Complete, Type = Common.EventType.Begin, Message = string.Format(Constant.Task_Unzipping_Complete, RestoreWorker.Backup_Current.ToString(), RestoreWorker.Backup_Count.ToString()) });

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The downloaded temp archive is deleted only after Unzip has finished.
                DeleteZIP(tmpZip);
            }
        }

        /// <summary>
        /// Builds and connects a client from the task's current settings, so credentials changed
        /// during a restore take effect on the next call. With AutoLogin set, Connect also logs in,
        /// which means a refused login is thrown from here while the calling loop still has
        /// notConnected set to true.
        /// </summary>
        FTPConnection PrepareFtpClient()
        {
            string ftpServer = Task.Settings.Task_destinationFTPAddr;
            string destFTPLogin = Task.Settings.Task_destinationFTPLogin;
            string destFTPPass = Task.Settings.Task_destinationFTPPass;
            int destFTPPort = Task.Settings.Task_destinationFTPPort;

            // The timeout setting is in seconds and is converted to milliseconds; for example, 30
            // becomes 30000.
            FTPConnection ftp = new FTPConnection() {
            AutoLogin=true,
            ServerAddress = ftpServer,
            UserName = destFTPLogin,
            Password = destFTPPass,
            ServerPort = destFTPPort,
            Timeout=1000*Task.Settings.Task_destinationFTPAdvProxiTimeout
            };

            ftp.Connect();
            // The connect mode and binary transfer type are set after Connect, and they apply to
            // the transfers that follow.
            if (Task.Settings.Task_destinationFTPPassive)
                ftp.ConnectMode = FTPConnectMode.PASV;
            else
                ftp.ConnectMode = FTPConnectMode.ACTIVE;
            ftp.TransferType = FTPTransferType.BINARY;

            return ftp;
        }
        /// <summary>
        /// The RetriesLeft parameter is the count to show in the warning, which includes the
        /// attempt that just failed. After the warning, the method sleeps for the configured pause.
        /// </summary>
        void LogErrorAndWait(string ftpServer,int RetriesLeft)
        {
            OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, Event = Common.EBEvents.FTP_Retry, Type = Common.EventType.Warnings, Message = String.Format(Constant.Error_Connection_Retry, ftpServer, RetriesLeft.ToString()) });

            Wait(Task.Settings.Task_destinationFTPAdvProxiPause);
        }

        /// <summary>
        /// Checks that every recorded, not-yet-deleted backup of the task still exists on the
        /// server. Each missing file is marked as deleted in the database and reported, and the
        /// method returns false if any file was missing.
        /// </summary>
        protected override bool Check_BackupIdentity()
        {
            bool result = true;


            // Rows are keyed by ID, and Add throws if two rows have the same ID.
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
                
                // With nothing to check, the method returns true without connecting.
                if (filesList.Count == 0)
                    return result;

                
                int RetriesLeft = Task.Settings.Task_destinationFTPAdvProxiNumberConnect;
                bool notConnected = true;
                bool uploadError = false;
                for (int i = 0; i < RetriesLeft; i++)
                {
                    FTPConnection ftp = null;
                    try
                    {
                        OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, Event = Common.EBEvents.Task_Try_Connection_Established, Message = Constant.Connection_Try_Establish });
                        using (ftp = PrepareFtpClient())
                        {
                            notConnected = false;

                            // A missing task folder returns false without marking any rows as
                            // deleted.
                            if (!String.IsNullOrEmpty(Task.Settings.Task_destinationFTPPath) && !ftp.DirectoryExists(Task.Settings.Task_destinationFTPPath))
                            {
                                result = false;
                                OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = false, Event = Common.EBEvents.ErrorCopyBackupNotFound, Type = Common.EventType.Warnings, Message = String.Format(Constant.Task_BI_File_Not_Found, Task.Settings.Task_destinationFTPPath) });
                                return result;
                            }

                            if (!String.IsNullOrEmpty(Task.Settings.Task_destinationFTPPath))
                                ftp.ChangeWorkingDirectory(Task.Settings.Task_destinationFTPPath);


                            // Names are checked relative to the current directory, which is the
                            // task folder when one is set.
                            foreach (long id in filesList.Keys)
                                if (!ftp.Exists(filesList[id]))
                                {
                                    backup_da.UpdateDeleted(true, id);
                                    result = false;
                                    OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, IsRestore = false, Event = Common.EBEvents.ErrorCopyBackupNotFound, Type = Common.EventType.Warnings, Message = String.Format(Constant.Task_BI_File_Not_Found, filesList[id]) });
                                }


                            // The first attempt that connects decides the result, so failures in
                            // the check itself are not retried.
                            return result;
                        }
                    }
                    catch (FTPAuthenticationException ex)
                    {
                        // As in the backup, a refused login stops the check at once instead of
                        // retrying.
                        if (ex.Message.Contains("code=530"))
                        {
                            OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, Event = Common.EBEvents.WrongLoginPassword, Type = Common.EventType.Error, Message = Constant.Error_WrongLoginPassword });

                            throw new Exception(ConstantsSystem.DONT_LOG_EXCEPTION);
                        }

                        LogErrorAndWait(Task.Settings.Task_destinationFTPAddr, RetriesLeft - i);
                    }
                    catch (Exception ex)
                    {
                        // Connection failures follow the same retry path as the backup, including
                        // the upload-retry wording.
                        if (ex is ThreadAbortException)
                            return false;

                        if (uploadError)
                        {
                            if (ftp != null)
                            {
                                try
                                {
                                    ftp.Close();
                                }
                                catch
                                {
                                }
                            }

                            break;
                        }


                        if (notConnected)
                            LogErrorAndWait(Task.Settings.Task_destinationFTPAddr, RetriesLeft - i);
                        else
                        {
                            if (ftp != null)
                                ftp.CancelTransfer();


                            if (ex.Message.Contains("used by another process"))
                            {
                                // Файл занят
                                OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, Event = Common.EBEvents.FileLocked, Type = Common.EventType.Error, Message = String.Format(Constant.Error_File_Locked) });
                            }

                                OutPut.Write(new NotifyInfo() { TaskID = Task.TaskID, Event = Common.EBEvents.Upload_Retry, Type = Common.EventType.Warnings, Message = String.Format(Constant.Error_Upload_Retry, (RetriesLeft - i).ToString()) });
                                Wait(Task.Settings.Task_destinationFTPAdvProxiPause);
                        }
                    }
                }
            }

            // Every try failed, so nothing was checked.
            return false;
        }
    }
}
