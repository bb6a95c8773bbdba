/*
 * Stores one row of update history per update id in a SQLite file and reads it back. The
 * constructor creates the file and the updatehistory table when either is missing, probing for the
 * table by running a full select. Insert, Update and Delete each open a fresh connection through
 * ExecuteQuery and run one parameterized statement. They report success only when exactly one row
 * changed and turn any exception into a logged false. Reads go through LoadHistoryTable, which
 * also adds the installdate column when the stored table lacks it. SelectById builds on it to
 * return one record or null.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Tvsu.Util.Log;
using Telrevex.Util.Log;

namespace Tvsu.UpdateHistory
{
    internal class UpdateDatabase
    {
        #region constant string
        /// <summary>
        /// {0} is filled with the database file path for every connection opened here.
        /// </summary>
        const string connectDataBase = "Data Source={0};Version=3;New=False;Compress=True;";

        /// <summary>
        /// Because id is the primary key, inserting an id that is already stored fails, and Insert
        /// reports that as false.
        /// </summary>
        const string tableCreate = "create table updatehistory (id text PRIMARY KEY, title text, status text, version text, additionalinfo text, severity text, installdate text)";

        const string insertHistory
            = "insert into updatehistory (id,title,status,version,additionalinfo,severity,installdate) values (@id,@title,@status,@version,@additionalinfo,@severity,@installdate)";

        /// <summary>
        /// Matching uses LIKE, here and in updateHistory. So % and _ in an id act as pattern
        /// characters, and ASCII letters match regardless of case.
        /// </summary>
        const string deleteFromHistory = "delete from updatehistory where id like @id";

        const string updateHistory
            = "update updatehistory set title=@title, status=@status, version=@version, additionalinfo=@additionalinfo, severity=@severity, installdate=@installdate where id like @id";

        const string selectAll = "select * from updatehistory";
        /// <summary>
        /// Filled in by string.Format rather than a parameter. SelectById doubles single quotes
        /// first, so an id a'b becomes the literal 'a''b'.
        /// </summary>
        const string selectById = "select * from updatehistory where id = '{0}'";

        const string dataTableName = "updatehistory";
        const string addInstallDatecolumn = "alter table updatehistory add column installdate text";
        #endregion

        SQLiteConnection sql_con;
        SQLiteCommand sql_cmd;
        SQLiteDataAdapter DB;
        string dataBaseFile;

        public UpdateDatabase(string dbFilePath)
        {
            dataBaseFile = dbFilePath;

            Initialize();
        }

        public bool Insert(UpdateHistory upd)
        {
            SQLiteParameter[] sqlparameters = new SQLiteParameter[]{
                            new SQLiteParameter("@id",upd.Id),
                            new SQLiteParameter("@title",upd.Title),
                            new SQLiteParameter("@status",upd.Status),
                            new SQLiteParameter("@version",upd.Version),
                            new SQLiteParameter("@additionalinfo",upd.AddtionalInfo),
                            new SQLiteParameter("@severity",upd.Severity),
                            new SQLiteParameter("@installdate",upd.InstallDate),
                        };

            bool result = false;
            try
            {
                // ExecuteNonQuery returns the affected row count. A duplicate id throws a
                // constraint error instead, which the catch turns into false.
                result = (ExecuteQuery(insertHistory, sqlparameters) == 1);
            }
            catch (Exception ex)
            {
                TvsuLogger.Instance.Logger.Log(Level.ERROR, "Insert to database got exception, message:" + ex.Message
                    + "SqlQuery:" + insertHistory);

                result = false;
            }

            return result;
        }

        public bool Delete(UpdateHistory upd)
        {
            bool result = false;
            SQLiteParameter[] sqlparameters = new SQLiteParameter[]{
                            new SQLiteParameter("@id",upd.Id),
                        };

            try
            {
                // True only when the match removed exactly one row; no match gives false.
                result = (ExecuteQuery(deleteFromHistory, sqlparameters) == 1);
            }
            catch (Exception ex)
            {
                TvsuLogger.Instance.Logger.Log(Level.ERROR, "Delete from database got exception, message:" + ex.Message
                    + "SqlQuery:" + deleteFromHistory);

                result = false;
            }

            return result;
        }

        public bool Update(UpdateHistory upd)
        {
            SQLiteParameter[] sqlparameters = new SQLiteParameter[]{
                            new SQLiteParameter("@id",upd.Id),
                            new SQLiteParameter("@title",upd.Title),
                            new SQLiteParameter("@status",upd.Status),
                            new SQLiteParameter("@version",upd.Version),
                            new SQLiteParameter("@additionalinfo",upd.AddtionalInfo),
                            new SQLiteParameter("@severity",upd.Severity),
                            new SQLiteParameter("@installdate",upd.InstallDate),
                        };

            bool result = false;
            try
            {
                // Also false when the id matches no row, because this statement never inserts.
                result = (ExecuteQuery(updateHistory, sqlparameters) == 1);
            }
            catch (Exception ex)
            {
                TvsuLogger.Instance.Logger.Log(Level.ERROR, "Update database got exception, message:" + ex.Message
                    + "SqlQuery:" + updateHistory);

                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns an empty DataTable with no columns when the file is missing. Otherwise it fills
        /// from the given query on its own connection. Errors such as a missing table propagate,
        /// and CheckIfDataTableExist depends on that.
        /// </summary>
        public DataTable LoadHistoryTable(string selectCommand = selectAll)
        {
            DataTable sqlDataTable = new DataTable();
            if (File.Exists(dataBaseFile))
            {
                SQLiteConnection con = new SQLiteConnection(string.Format(connectDataBase, dataBaseFile));

                con.Open();

                SQLiteDataAdapter adapter = new SQLiteDataAdapter(selectCommand, con);

                DataSet ds = new DataSet();

                adapter.Fill(ds);
                sqlDataTable = ds.Tables[0];
                // When the stored table has no installdate column, it is added to the table on
                // disk here.
                if (sqlDataTable.Columns.Contains("installdate") == false)
                {
                    new SQLiteCommand() { Connection = con, CommandText = addInstallDatecolumn }.ExecuteNonQuery();
                }
                con.Close();
            } 
            return sqlDataTable;
        }

        public UpdateHistory SelectById(string id)
        {
            // A null id formats as an empty literal, giving where id = ''.
            string selectById1 = string.Format(selectById, id == null ? null : id.Replace("'", "''"));

            DataTable result = LoadHistoryTable(selectById1);

            // Only the first row is mapped, and with id as primary key at most one can match. NULL
            // columns come back as empty strings through ToString.
            if (result.Rows.Count > 0)
            {
                DataRow locaDataRow = result.Rows[0];

                return new UpdateHistory()
                {
                    Id = locaDataRow["id"].ToString(),
                    Title = locaDataRow["title"].ToString(),
                    Status = locaDataRow["status"].ToString(),
                    Version = locaDataRow["version"].ToString(),
                    AddtionalInfo = locaDataRow["additionalinfo"].ToString(),
                    Severity = locaDataRow["severity"].ToString(),
                    InstallDate = locaDataRow["installdate"].ToString(),
                };
            }

            return null;
        }

        /// <summary>
        /// A missing file is created and given the table; an existing file gets the table only when
        /// the probe select throws.
        /// </summary>
        void Initialize()
        {
            if (!File.Exists(dataBaseFile))
            {
                SQLiteConnection.CreateFile(dataBaseFile);
                CreateDataTable(dataBaseFile);
            }
            else
            {
                if (!CheckIfDataTableExist(dataTableName))
                {
                    CreateDataTable(dataBaseFile);
                }
            }
        }

        /// <summary>
        /// The command is a local that shadows the sql_cmd field; the connection is stored in
        /// sql_con and closed before returning.
        /// </summary>
        void CreateDataTable(string dataBaseFilePath)
        {
            sql_con = new SQLiteConnection(string.Format(connectDataBase, dataBaseFilePath));
            sql_con.Open();

            SQLiteCommand sql_cmd = new SQLiteCommand(tableCreate, sql_con);
            sql_cmd.ExecuteNonQuery();
            sql_cmd.Dispose();
            sql_con.Close();
        }

        /// <summary>
        /// Existence is inferred from whether a full select throws, so any read error counts as a
        /// missing table.
        /// </summary>
        bool CheckIfDataTableExist(string dataTableName)
        {
            bool result = true;

            try
            {
                LoadHistoryTable(selectAll);
            } catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Each call replaces sql_con with a new connection, opens it, adds the caller's parameters
        /// and closes it after the statement. Exceptions propagate to Insert, Update and Delete,
        /// which catch them.
        /// </summary>
        int ExecuteQuery(string strSql, SQLiteParameter[] sqlparameters)
        {
            SetConnection();
            sql_con.Open();
            sql_cmd = sql_con.CreateCommand();
            sql_cmd.CommandText = strSql;

            foreach (SQLiteParameter sqlparameter in sqlparameters)
            {
                sql_cmd.Parameters.Add(sqlparameter);
            }

            int result = sql_cmd.ExecuteNonQuery();
            sql_con.Close();

            return result;
        }

        void SetConnection()
        {
            sql_con = new SQLiteConnection(string.Format(connectDataBase, dataBaseFile));
        }
    }
}
