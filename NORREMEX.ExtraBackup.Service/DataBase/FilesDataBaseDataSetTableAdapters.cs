/*
 * Gives the service typed access to the SQLite files database, with one adapter per table. Each
 * adapter opens its own connection in its constructor, creates both tables if they are missing,
 * and keeps the connection open until Dispose. Queries take positional parameters bound as @p0,
 * @p1 and so on. Fill turns each result row into a typed row through a reader delegate. Dates are
 * stored as ticks in INTEGER columns, and booleans are read back as nonzero integers.
 */
namespace NORREMEX.ExtraBackup.Service.DataBase.FilesDataBaseDataSetTableAdapters
{
    using System;
    using System.IO;
    using Mono.Data.Sqlite;

    /// <summary>
    /// Opens the files database, an SQLite file beside the program, and creates its tables when
    /// they are missing.
    /// </summary>
    public abstract class TableAdapterBase : IDisposable
    {
        /// <summary>
        /// The path is resolved against the application's base directory, not the working
        /// directory.
        /// </summary>
        public const string FileName = "FilesDataBase.db3";

        /// <summary>
        /// IF NOT EXISTS lets each adapter run this schema on open while leaving existing tables as
        /// they are. AUTOINCREMENT stops SQLite from reusing the IDs of deleted rows.
        /// </summary>
        private const string Schema =
            "CREATE TABLE IF NOT EXISTS BackUpFiles (ID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL, " +
            "TaskID INTEGER NOT NULL, Settings TEXT, Settings2 TEXT, DateCreated INTEGER NOT NULL, IsDeleted INTEGER NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS Files (ID INTEGER PRIMARY KEY AUTOINCREMENT, FileName TEXT NOT NULL, " +
            "TaskID INTEGER NOT NULL, BackUpFileID INTEGER NOT NULL, FileSize INTEGER NOT NULL, DateModify INTEGER NOT NULL);";

        /// <summary>
        /// Each adapter instance owns one open connection and releases it in Dispose.
        /// </summary>
        protected readonly SqliteConnection Connection;

        /// <summary>
        /// Clears a table before filling it, as a typed adapter does.
        /// </summary>
        public bool ClearBeforeFill { get; set; }

        protected TableAdapterBase(bool clearBeforeFill)
        {
            ClearBeforeFill = clearBeforeFill;
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
            Connection = new SqliteConnection("Data Source=" + path + ";Version=3;");
            Connection.Open();
            // The schema runs on every construction, so a missing database file, which SQLite
            // creates on open, gets both tables at once.
            Execute(Schema);
        }

        protected SqliteCommand Command(string sql, params object[] parameters)
        {
            SqliteCommand command = Connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < parameters.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, parameters[i]);
            }
            return command;
        }

        /// <summary>
        /// Returns the number of rows the statement changed. For example, a single insert gives 1,
        /// and an UPDATE whose ID matches nothing gives 0.
        /// </summary>
        protected int Execute(string sql, params object[] parameters)
        {
            using (SqliteCommand command = Command(sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds a row to the table for each row the query returns.
        /// </summary>
        protected int Fill<TRow>(FilesDataBaseDataSet.DataTable<TRow> table, Func<SqliteDataReader, TRow> read, string sql, params object[] parameters)
        {
            // Without ClearBeforeFill, rows are appended to those already in the table, so filling
            // the same table twice doubles its rows.
            if (ClearBeforeFill)
                table.Rows.Clear();
            int count = 0;
            using (SqliteCommand command = Command(sql, parameters))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    table.Rows.Add(read(reader));
                    count++;
                }
            }
            // The count is the number of rows this call added, not the table's total.
            return count;
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public class BackUpFilesTableAdapter : TableAdapterBase
    {
        private const string Select = "SELECT ID, Name, TaskID, Settings, Settings2, DateCreated, IsDeleted FROM BackUpFiles ";

        public BackUpFilesTableAdapter(bool clearBeforeFill)
            : base(clearBeforeFill)
        {
        }

        /// <summary>
        /// DateCreated is stored as its Ticks. Reading it back with new DateTime(ticks) restores
        /// the value but not its Kind, which comes back Unspecified.
        /// </summary>
        public int Insert(string Name, long TaskID, string Settings, DateTime DateCreated, string Settings2, bool IsDeleted)
        {
            return Execute("INSERT INTO BackUpFiles (Name, TaskID, Settings, DateCreated, Settings2, IsDeleted) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                Name, TaskID, Settings, DateCreated.Ticks, Settings2, IsDeleted);
        }

        /// <summary>
        /// The ID of the row this adapter inserted last.
        /// </summary>
        public long? InsertedID()
        {
            // last_insert_rowid is tracked per connection, so only this adapter's own inserts
            // count. Before any insert on the connection, SQLite returns 0, not NULL.
            using (SqliteCommand command = Command("SELECT last_insert_rowid()"))
            {
                object id = command.ExecuteScalar();
                return id == null || id is DBNull ? (long?)null : Convert.ToInt64(id);
            }
        }

        public FilesDataBaseDataSet.BackUpFilesDataTable GetDataByID(long ID)
        {
            FilesDataBaseDataSet.BackUpFilesDataTable table = new FilesDataBaseDataSet.BackUpFilesDataTable();
            // This resolves to the private Fill overload below, which supplies the row reader for
            // this table.
            Fill(table, Select + "WHERE ID = @p0", ID);
            return table;
        }

        public int FillByTaskID(FilesDataBaseDataSet.BackUpFilesDataTable dataTable, long TaskID)
        {
            // ORDER BY ID gives insertion order, because AUTOINCREMENT IDs only grow.
            return Fill(dataTable, Select + "WHERE TaskID = @p0 ORDER BY ID", TaskID);
        }

        public int UpdateDeleted(bool IsDeleted, long ID)
        {
            // The row is marked rather than removed, so Files rows holding its ID still find it.
            return Execute("UPDATE BackUpFiles SET IsDeleted = @p0 WHERE ID = @p1", IsDeleted, ID);
        }

        private int Fill(FilesDataBaseDataSet.BackUpFilesDataTable table, string sql, params object[] parameters)
        {
            // Columns are read by position, in the order listed in Select. NULL Settings or
            // Settings2 values read as empty text, and DateCreated ticks become a DateTime.
            return Fill(table, reader => new FilesDataBaseDataSet.BackUpFilesRow()
            {
                ID = reader.GetInt64(0),
                Name = reader.GetString(1),
                TaskID = reader.GetInt64(2),
                Settings = reader.IsDBNull(3) ? string.Empty : reader.GetString(3),
                Settings2 = reader.IsDBNull(4) ? string.Empty : reader.GetString(4),
                DateCreated = new DateTime(reader.GetInt64(5)),
                IsDeleted = reader.GetInt64(6) != 0
            }, sql, parameters);
        }
    }

    public class FilesTableAdapter : TableAdapterBase
    {
        private const string Select = "SELECT ID, FileName, TaskID, BackUpFileID, FileSize, DateModify FROM Files ";

        public FilesTableAdapter(bool clearBeforeFill)
            : base(clearBeforeFill)
        {
        }

        /// <summary>
        /// DateModify arrives as ticks already, unlike DateCreated in
        /// BackUpFilesTableAdapter.Insert, which converts its DateTime itself.
        /// </summary>
        public int Insert(string FileName, long TaskID, long BackUpFileID, long FileSize, long DateModify)
        {
            return Execute("INSERT INTO Files (FileName, TaskID, BackUpFileID, FileSize, DateModify) VALUES (@p0, @p1, @p2, @p3, @p4)",
                FileName, TaskID, BackUpFileID, FileSize, DateModify);
        }

        public FilesDataBaseDataSet.FilesDataTable GetDataByFileName(string FileName, long TaskID)
        {
            FilesDataBaseDataSet.FilesDataTable table = new FilesDataBaseDataSet.FilesDataTable();
            // Matches FileName exactly. A file recorded in several archives gives one row per
            // insert, the oldest first.
            Fill(table, Select + "WHERE FileName = @p0 AND TaskID = @p1 ORDER BY ID", FileName, TaskID);
            return table;
        }

        public int FillByTask(FilesDataBaseDataSet.FilesDataTable dataTable, long TaskID)
        {
            return Fill(dataTable, Select + "WHERE TaskID = @p0 ORDER BY ID", TaskID);
        }

        public FilesDataBaseDataSet.FilesDataTable GetDataByID(long ID)
        {
            FilesDataBaseDataSet.FilesDataTable table = new FilesDataBaseDataSet.FilesDataTable();
            Fill(table, Select + "WHERE ID = @p0", ID);
            return table;
        }

        private int Fill(FilesDataBaseDataSet.FilesDataTable table, string sql, params object[] parameters)
        {
            // Columns are read by position, as in Select. Every column here is NOT NULL in the
            // schema, which is why there are no IsDBNull checks.
            return Fill(table, reader => new FilesDataBaseDataSet.FilesRow()
            {
                ID = reader.GetInt64(0),
                FileName = reader.GetString(1),
                TaskID = reader.GetInt64(2),
                BackUpFileID = reader.GetInt64(3),
                FileSize = reader.GetInt64(4),
                DateModify = reader.GetInt64(5)
            }, sql, parameters);
        }
    }
}
