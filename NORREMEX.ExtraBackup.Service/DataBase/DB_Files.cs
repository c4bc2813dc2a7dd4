/*
 * Reads and writes the file records kept for each backup task through typed table adapters.
 * InsertFiles stores one row per file with its last write time as ticks, and the readers turn
 * those ticks back into DateTime values. GetBackUpFiles and GetLastWriteTime only consider rows
 * whose backup ID is in a given set of backups. GetFileInfo loads a single row by its ID into the
 * nested FileInfo shape. GetLastWriteTime and GetFileInfo return null when a query throws, while
 * InsertFiles and GetBackUpFiles let errors propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORREMEX.ExtraBackup.Service.DataBase.FilesDataBaseDataSetTableAdapters;
using NORREMEX.ExtraBackup.Common;

namespace NORREMEX.ExtraBackup.Service.DataBase
{
    public static class DB_Files
    {
        /// <summary>
        /// Adds one row per entry in Files, all tied to the same task and backup archive. An empty
        /// list inserts nothing.
        /// </summary>
        public static void InsertFiles(List<FileData> Files, long TaskID, long BackUpFileID)
        {
            using (FilesTableAdapter adapter = new FilesTableAdapter(true))
            {
                foreach (FileData item in Files)
                {
                    // The last write time is stored as DateTime ticks, so readers must rebuild it
                    // with new DateTime(ticks).
                    adapter.Insert(item.Name,TaskID,BackUpFileID,item.FileSize,item.LastWriteTime.Ticks);
                }
            }
        }

        /// <summary>
        /// Returns the largest stored tick value for this file name and task, counting only rows
        /// whose backup ID is in backupIDs. It returns null when no row matches or the query fails.
        /// </summary>
        public static long? GetLastWriteTime(string FileName, long TaskID, List<long> backupIDs)
        {
            long? DateModify;
            try
            {
            DateModify = null;
            bool FirstRun = true;
            using(FilesTableAdapter adapter = new FilesTableAdapter(true))
            {
                FilesDataBaseDataSet.FilesDataTable dt = adapter.GetDataByFileName(FileName, TaskID);
                foreach (FilesDataBaseDataSet.FilesRow file in dt.Rows)
                {
                    //Only select the Greates DateTime From The Speciified BackupID's
                    if (backupIDs.Contains(file.BackUpFileID))
                    {
                        // The first matching row seeds the maximum. For example, with rows of 100
                        // in backup 1, 300 in backup 2 and 200 in backup 3, and backupIDs {1,3},
                        // the seed is 100 and the result is 200.
                        if (FirstRun)
                        {
                            DateModify = file.DateModify;
                            FirstRun = false;
                        }
                        else
                        {
                            //The DateModify value in DB is newer
                            if (DateModify < file.DateModify && DateModify != null)
                            {
                                DateModify = file.DateModify;
                            }
                        }
                    }
                }
                return DateModify;
            }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the file list for a task in two passes: first the backups that are not deleted,
        /// then the file rows that belong to those backups.
        /// </summary>
        public static List<FileData> GetBackUpFiles(long TaskID)
        {
            List<FileData> Files = new List<FileData>();
            List<long> backUpIDs = new List<long>();
            Dictionary<long, DateTime> BackUpDates = new Dictionary<long,DateTime>();
            using (BackUpFilesTableAdapter BackUpFilesAdapter = new BackUpFilesTableAdapter(true))
            {
                FilesDataBaseDataSet.BackUpFilesDataTable backUpFilesTable = new FilesDataBaseDataSet.BackUpFilesDataTable();
                
                BackUpFilesAdapter.FillByTaskID(backUpFilesTable, TaskID);
                foreach (FilesDataBaseDataSet.BackUpFilesRow backUpFile in backUpFilesTable.Rows)
                {
                    // Deleted backups are left out of both collections, so their files are skipped
                    // in the second pass.
                    if (!backUpFile.IsDeleted)
                    {
                        BackUpDates.Add(backUpFile.ID, backUpFile.DateCreated);
                        backUpIDs.Add(backUpFile.ID);
                    } 
                    
                }
            }
            
            using(FilesTableAdapter FilesAdapter = new FilesTableAdapter(true))
            {
                FilesDataBaseDataSet.FilesDataTable FilesTable = new FilesDataBaseDataSet.FilesDataTable();
                FilesAdapter.FillByTask(FilesTable, TaskID); 
                foreach (FilesDataBaseDataSet.FilesRow FilesRow in FilesTable.Rows)
                {
                    if (backUpIDs.Contains(FilesRow.BackUpFileID))
                    {
                        FileData fData = new FileData();
                        fData.ID = FilesRow.ID;
                        fData.Name = FilesRow.FileName;
                        fData.LastWriteTime = new DateTime(FilesRow.DateModify);
                        // This lookup cannot miss, because backUpIDs and the keys of BackUpDates
                        // are filled together.
                        fData.BackupDate = BackUpDates[FilesRow.BackUpFileID];
                        fData.FileSize = FilesRow.FileSize;
                        Files.Add(fData);
                    }
                }
            }
            return Files;
        }

        /// <summary>
        /// Holds one file row as returned by GetFileInfo, with DateModify already converted from
        /// ticks.
        /// </summary>
        public class FileInfo{
            public long FileID {get;set;}
            public string FileName { get; set; }
            public long FileSize { get; set;}
            public DateTime DateModify {get; set;}
            public long BackUPFileID {get;set;}
        }

        /// <summary>
        /// Returns the first row with this ID, or null when no row exists or the query throws.
        /// </summary>
        public static FileInfo GetFileInfo(long FileID)
        {
            try
            {
                using (FilesTableAdapter adapter = new FilesTableAdapter(true))
                {
                    FilesDataBaseDataSet.FilesDataTable tb = adapter.GetDataByID(FileID);
                    if (tb.Count == 0)
                        return null;

                    FilesDataBaseDataSet.FilesRow row = tb[0];

                    return new FileInfo() { FileID = row.ID,
                        FileName = row.FileName, FileSize = row.FileSize, 
                        DateModify = new DateTime(row.DateModify),
                        BackUPFileID = row.BackUpFileID };
                 }   
            }
            catch
            {
                return null;
            }
        }
    }
}
