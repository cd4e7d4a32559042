/*
 * Archives channel values into one database table per rule. Open connects using the archiver's
 * shared database settings, then makes sure each rule that has channels has a table. A missing
 * table is created with an id, a Time column, one column per channel named PluginId.ChannelName,
 * and a Flag column; an existing table gets any missing channel columns added. WriteChannels then
 * appends one row per call, and on a database error it drops and rebuilds the rule's table once
 * until the next Open. WriteChannels and the table helpers use the connection that Open created,
 * so Open must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Common;
using NorleRel.Interfaces;
using System.Globalization;
using System.Data;

namespace NorleRel.Archiver
{
    class ClDbWriter
    {
        #region private =====================================

        private DbProviderFactory dbProviderFactory;
        private DbConnection dbConnection;
        /// <summary>
        /// Holds the rules whose tables Open prepares.
        /// </summary>
        private ChannelsSettings channelSetting;
        private bool EnableTransaction = true;
        #endregion

        #region public ======================================

        public ClDbWriter(ChannelsSettings c)
        {
            channelSetting = c;
        }

        public bool Open()
        {
            // Any failure in this block, from an unknown provider to a refused connection, is
            // logged and makes Open return false before any table is touched.
            try
            {
                dbProviderFactory = DatabaseFactory.Get(ClArchiverMain.Current.DatabaseSettings.DbProvider);
                dbConnection = dbProviderFactory.CreateConnection();
                //Get from database settings
                dbConnection.ConnectionString = ClArchiverMain.Current.DatabaseSettings.CreateConnectionString(DateTime.MinValue);
                EnableTransaction = ClArchiverMain.Current.DatabaseSettings.EnableTransaction;
                dbConnection.Open();
            }
            catch (Exception ex)
            {
                NorleRel.Common.Env.Current.Logger.LogError("ColumnTypeArchiver", "OpenDatabase 错误:" + ex.Message);
                return false;
            }

            // Tables are prepared only after the connection is open. A failure for one rule is
            // logged and the loop moves on, so Open still returns true.
            foreach (Rule r in channelSetting.Rules)
            {
                if (r.Channels.Count > 0)
                {
                    // Clearing reCreate re-arms the one-time rebuild that WriteChannels may
                    // trigger for this rule.
                    r.reCreate = false;
                    //1. 表不存在创建表
                    if (!IsTableExists(r.Name))
                    {
                        try
                        {
                            DbCommand com = dbConnection.CreateCommand();
                            string strsql = "";
                            // SQLite is recognised by the connection's ToString naming its type.
                            // SQLite takes INTEGER PRIMARY KEY AUTOINCREMENT where the other
                            // branches use identity(1,1).
                            if (dbConnection.ToString().Contains("SQLite"))
                                strsql = "CREATE TABLE [" + r.Name + "] ([id] INTEGER  NOT NULL PRIMARY KEY AUTOINCREMENT,Time DATETIME";
                            else if (dbConnection is System.Data.SqlClient.SqlConnection)
                                strsql = "CREATE TABLE [" + r.Name + "] ([id]  int identity(1,1),Time DATETIME";
                            else
                                strsql = "CREATE TABLE [" + r.Name + "] ([id]  int identity(1,1),Time DATETIME";
                            foreach (var c in r.Channels)
                            {

                                // Column names join plugin id and channel name with a dot, so
                                // plugin P and channel A give [P.A]; the brackets let the dot
                                // stand inside the name.
                                strsql += ",[" + c.PluginId + "." + c.ChannelName + "] REAL";

                            }

                            strsql += ",Flag SMALLINT);";
                            com.CommandText = strsql;
                            com.ExecuteNonQuery();
                            // A table just created already has every channel column, so the column
                            // check is skipped for it.
                            continue;
                        }
                        catch (Exception ex)
                        {
                            Common.Env.Current.Logger.LogError("ColumnTypeArchiver", "Error CreateTable:" + ex.Message);
                            continue;
                        }
                    }

                    //2. 存在表, 检查各列，不存在某列则添加
                    CheckTableRow(dbConnection, r);

                }
            }

            return true;
        }
        #region CheckTableRow
        /// <summary>
        /// 检查表列是否完整
        /// </summary>
        private void CheckTableRow(DbConnection conn, Rule rule)
        {
            try
            {
                DBHelper.GetSchemaInfo(conn);

                // Channel names are compared to the existing column names by exact, case-sensitive
                // string equality.
                string[] channelNames = rule.ChannelNames;

                List<string> newColumnNames = new List<string>();

                // The select runs schema-only, so no rows are read. If GetSqlColumns fails, it
                // shows a message box and returns an empty or partial list, and every name missing
                // from that list is then treated as a new column.
                List<DBHelper.SqlColumn> columns = DBHelper.GetSqlColumns(conn, string.Format("select * from [{0}]", rule.Name));

                foreach (string newName in channelNames)
                {
                    bool isFind = false;
                    foreach (DBHelper.SqlColumn column in columns)
                    {
                        if (column.Name == newName)
                        {
                            isFind = true;
                            break;
                        }
                    }

                    if (!isFind)
                    {
                        newColumnNames.Add(newName);
                    }
                }

                if (newColumnNames.Count > 0)
                {
                    DbCommand cmd = conn.CreateCommand();
                    // Each missing column gets its own ALTER statement on one reused command. A
                    // failing ALTER jumps to the catch, so the remaining missing columns wait for
                    // the next Open.
                    foreach (string col in newColumnNames)
                    {
                        // New columns are nullable, so rows already in the table read null for
                        // them.
                        cmd.CommandText = string.Format("ALTER Table [{0}] ADD Column [{1}] REAL null", rule.Name, col);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Env.Current.Logger.LogError("ColumnTypeArchiver", "Error AddColumn:" + ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// 检查数据表表是否存在
        /// </summary>
        private bool IsTableExists(string tableName)
        {
            try
            {

                // For SQLite the catalog is queried; ExecuteScalar gives null when no row matches,
                // which means there is no table. Quotes in the name are doubled so that they stay
                // inside the literal.
                if(dbConnection.ToString().Contains("SQLite"))
                {
                    System.Data.Common.DbCommand cmd = dbConnection.CreateCommand();
                    cmd.Connection = dbConnection;
                    cmd.CommandText = String.Format("select name from sqlite_master where  type='table' and name='{0}'", tableName.Replace("'", "''"));
                    object obj = cmd.ExecuteScalar();
                    if (obj == null)
                        return false;
                }
                else
                {
                    // Other engines are probed by selecting from the table. Any exception,
                    // whatever its cause, is taken to mean the table does not exist.
                    System.Data.Common.DbCommand cmd = dbConnection.CreateCommand();
                    cmd.CommandText = String.Format("SELECT  * FROM [{0}];", tableName);
                    cmd.ExecuteScalar();
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        public void Close()
        {
            if (dbConnection != null)
            {
                dbConnection.Close();
                // Nulling the fields makes a second Close do nothing. Open builds a new factory
                // and connection, so it can be called again afterwards.
                dbConnection = null;
                dbProviderFactory = null;

            }
        }


        /// <summary>
        /// Inserts one row stamped with local time for the channels that have a value; channels
        /// with no value are left out, so their columns stay null. When the database refuses the
        /// insert the table is dropped and rebuilt once per rule; later failures, and a value that
        /// cannot be converted, are only logged. Returns false when the rule has no channels or the
        /// write fails.
        /// </summary>
        public bool WriteChannels(Rule rule)
        {
            try
            {
                if (rule.Channels.Count == 0)
                    return false;

                DbCommand cmd = dbConnection.CreateCommand();
                cmd.Connection = dbConnection;

                DateTime now = DateTime.Now;

                string sqlstr = "";
                string values = "";
                foreach (var item in rule.Channels)
                {
                    var channel = item.Channel;
                    if (channel != null && channel.Value != null)
                    {
                        sqlstr += ",[" + item.PluginId + "." + item.ChannelName + "]";
                        // The value is parsed with the current culture and written with the
                        // invariant one, so the SQL always uses a dot as decimal separator: 2.5
                        // becomes ,2.5 in any locale. A value that cannot be converted throws, and
                        // the whole row is skipped.
                        Single d = (float)Convert.ChangeType(channel.Value, typeof(float), CultureInfo.CurrentCulture);
                        values += "," + d.ToString(CultureInfo.InvariantCulture);
                    }
                }

                // Example: for rule R, with P.A holding 1.5 and P.B holding null, the first write
                // sends INSERT INTO [R](Time,[P.A],Flag) VALUES('<now>',1.5,1). Later writes send
                // the same without Flag, so Flag is null on those rows.
                if (rule.isFirst)
                {
                    // Time is sent as a text literal in yyyy-MM-dd HH:mm:ss, to the second, and
                    // the database converts it.
                    cmd.CommandText = string.Format("INSERT INTO [{0}](Time{1},Flag) VALUES('{2}'{3},1)", rule.Name, sqlstr, now.ToString("yyyy-MM-dd HH:mm:ss"), values);
                }
                else
                {
                    cmd.CommandText = string.Format("INSERT INTO [{0}](Time{1}) VALUES('{2}'{3})", rule.Name, sqlstr, now.ToString("yyyy-MM-dd HH:mm:ss"), values);
                }

                cmd.ExecuteNonQuery();

                // The flag is cleared only after the insert succeeds, so when the first insert
                // fails the next row still gets Flag 1.
                if (rule.isFirst)
                    rule.isFirst = false;

            }
            catch (Exception ex)
            {
                // Only database errors trigger the rebuild, and in that case the error itself is
                // not logged. ReCreateTable sets reCreate, so a later failure is logged instead
                // until Open clears the flag.
                if (!rule.reCreate && ex is DbException)
                    ReCreateTable(rule);
                else
                    Common.Env.Current.Logger.LogError("ColumnTypeArchiver", "WriteError:" + ex.Message);
                return false;
            }

            return true;
        }
        #region 重建数据表
        /// <summary>
        /// 重新创建表(之前删除原表)
        /// </summary>
        /// <param name="r"></param>
        private void ReCreateTable(Rule r)
        {
            try
            {
                // reCreate is set before the drop, so even when the drop or the create fails,
                // WriteChannels tries no further rebuild.
                r.reCreate = true;
                DbCommand cmd = dbConnection.CreateCommand();
                // Dropping loses every archived row of the rule. If the drop fails, for instance
                // because the table is gone, the create is skipped and only the error is logged.
                cmd.CommandText = "Drop Table [" + r.Name + "]";
                cmd.ExecuteNonQuery();

                string strsql = "";
                if (dbConnection.ToString().Contains("SQLite"))
                    strsql = "CREATE TABLE [" + r.Name + "] ([id] INTEGER  NOT NULL PRIMARY KEY AUTOINCREMENT,Time DATETIME";
                else if (dbConnection is System.Data.SqlClient.SqlConnection)
                    strsql = "CREATE TABLE [" + r.Name + "] ([id]  int identity(1,1),Time DATETIME";
                else
                    strsql = "CREATE TABLE [" + r.Name + "] ([id]  int identity(1,1),Time DATETIME";
                foreach (var c in r.Channels)
                {
                    // Rebuilt channel columns are typed FLOAT, while Open creates them as REAL.
                    strsql += ",[" + c.PluginId + "." + c.ChannelName + "] FLOAT";
                }

                strsql += ",Flag SMALLINT);";
                cmd.CommandText = strsql;
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Common.Env.Current.Logger.LogError("ColumnTypeArchiver", "Error ReCreateTable:" + ex.Message);
            }
        }
        #endregion
        #endregion

    }
}
