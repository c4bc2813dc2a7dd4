namespace NORREMEX.ExtraBackup.Service.DataBase
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The rows of the files database: one BackUpFiles row per archive, one Files row per file in
    /// an archive.
    /// </summary>
    public class FilesDataBaseDataSet
    {
        public class DataTable<TRow>
        {
            public readonly List<TRow> Rows = new List<TRow>();

            public int Count
            {
                get { return Rows.Count; }
            }

            public TRow this[int index]
            {
                get { return Rows[index]; }
            }
        }

        public class BackUpFilesDataTable : DataTable<BackUpFilesRow>
        {
        }

        public class BackUpFilesRow
        {
            public long ID { get; set; }
            /// <summary>
            /// The archive: a path, or a file name on the FTP server.
            /// </summary>
            public string Name { get; set; }
            public long TaskID { get; set; }
            /// <summary>
            /// The task's settings at backup time; text longer than 3000 characters goes on in
            /// Settings2.
            /// </summary>
            public string Settings { get; set; }
            public string Settings2 { get; set; }
            public DateTime DateCreated { get; set; }
            public bool IsDeleted { get; set; }
        }

        public class FilesDataTable : DataTable<FilesRow>
        {
        }

        public class FilesRow
        {
            public long ID { get; set; }
            public string FileName { get; set; }
            public long TaskID { get; set; }
            public long BackUpFileID { get; set; }
            public long FileSize { get; set; }
            /// <summary>
            /// Last write time of the file, in ticks.
            /// </summary>
            public long DateModify { get; set; }
        }
    }
}
