/*
 * Stores and reads backup-file records through a typed table adapter, and each method opens and
 * disposes its own adapter. Insert splits the settings text across two columns at 3000 characters,
 * and GetBackUP_ByID joins the two columns back into one string. Get_Available_Task_Backups lists
 * the IDs of a task's backups that are not flagged as deleted.
 */
namespace NORREMEX.ExtraBackup.Service.DataBase
{
    using System;
    using System.Collections.Generic;

    internal static class DB_BackUpFiles
    {
        /// <summary>
        /// Settings longer than 3000 characters are split: for 4500 characters, part1 gets the
        /// first 3000 and part2 the remaining 1500. At 3000 or fewer, part2 stays empty. The row is
        /// written with the current local time and a false flag, and the new row's ID is then read
        /// back through InsertedID on the same adapter. A null Settings throws at the Length check.
        /// </summary>
        public static long Insert(string BackUpFileName, long TaskID, string Settings)
        {
            long ID = 0;

            using (var dt_Adapter = new FilesDataBaseDataSetTableAdapters.BackUpFilesTableAdapter(true))
            {
                string part1 = string.Empty;
                string part2 =  string.Empty;

                if (Settings.Length > 3000)
                {
                    part1 = Settings.Substring(0, 3000);
                    part2 = Settings.Substring(3000);
                }
                else
                {
                    part1 = Settings;
                }

                dt_Adapter.Insert(BackUpFileName, TaskID, part1, DateTime.Now, part2, false);
                ID = dt_Adapter.InsertedID().Value;
            }

            return ID;
        }

        public class BackUpInfo
        {
            public long BackUpFileID { get; set; }
            public string BackUpFileName { get; set; }
            public string BackUpFileSettings { get; set; }
            public long TaskID { get; set; }
        }

        /// <summary>
        /// Returns null when no row has the ID or when anything throws. Concatenating Settings and
        /// Settings2 restores the text that Insert split.
        /// </summary>
        public static BackUpInfo GetBackUP_ByID(long BackUPFileID)
        {
            try
            {
                using (var dt_Adapter = new FilesDataBaseDataSetTableAdapters.BackUpFilesTableAdapter(true))
                {
                    FilesDataBaseDataSet.BackUpFilesDataTable dt_Data = dt_Adapter.GetDataByID(BackUPFileID);

                    if (dt_Data.Count == 0)
                    {
                        return null;
                    }

                    var dt_Row = dt_Data[0];
                    var result = new BackUpInfo()
                    {
                        BackUpFileID = dt_Row.ID,
                        BackUpFileName = dt_Row.Name,
                        BackUpFileSettings = dt_Row.Settings + dt_Row.Settings2,
                        TaskID = dt_Row.TaskID
                    };

                    return result;
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// Rows flagged IsDeleted are skipped, so a task with only deleted backups yields an empty
        /// list.
        /// </summary>
        public static List<long> Get_Available_Task_Backups(long TaskID)
        {
            var result = new List<long>();

            using (var dt_Adapter = new FilesDataBaseDataSetTableAdapters.BackUpFilesTableAdapter(true))
            {
                FilesDataBaseDataSet.BackUpFilesDataTable dt_Data = new FilesDataBaseDataSet.BackUpFilesDataTable();
                dt_Adapter.FillByTaskID(dt_Data, TaskID);
                foreach (FilesDataBaseDataSet.BackUpFilesRow dt_Row in dt_Data.Rows)
                {
                    if (!dt_Row.IsDeleted)
                    {
                        result.Add(dt_Row.ID);
                    }
                }
            }

            return result;
        }
    }
}
