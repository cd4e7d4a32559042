/*
 * Reads database metadata for the archiver: the column names and types a query would return, and a
 * sorted list of the tables and views on a connection. GetSchemaInfo chooses a source by
 * connection type. SQL Server, ODBC and OLE DB connections use their providers' GetSchema
 * collections. Any other connection is queried through sqlite_master when its ToString contains
 * SQLite, and through INFORMATION_SCHEMA otherwise. The public methods show errors in a message
 * box and return an empty or partial list; the provider overloads swallow errors silently. Results
 * are sorted by type and then by name through SqlSchemaInfo's comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using NorleRel.Interfaces;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Data.OleDb;

namespace NorleRel.Archiver
{
    public class DBHelper
    {
        #region SQLServer 获取表的架构

        /// <summary>
        /// Returns one entry per column of the query's result, in result order; a null connection
        /// gives an empty list.
        /// </summary>
        public static List<SqlColumn> GetSqlColumns(IDbConnection cnSQL, string sql)
        {
            var _DataSource = new List<SqlColumn>();

            IDbCommand sqlCommand = null;
            IDataReader dataReader = null;
            try
            {
                if (cnSQL == null)
                    return _DataSource;

                sqlCommand = cnSQL.CreateCommand();
                sqlCommand.CommandText = sql;

                // SchemaOnly asks the provider for column metadata alone, so even a select * on a
                // large table reads no rows.
                dataReader = sqlCommand.ExecuteReader(CommandBehavior.SchemaOnly);
                for (int index = 0; index < dataReader.FieldCount; index++)
                {
                    var item = new SqlColumn();
                    // Trailing NUL characters are cut from names, so a name padded with \0 still
                    // compares equal to the plain name.
                    item.Name = dataReader.GetName(index).TrimEnd(new char[] { '\0' });
                    item.DataType = dataReader.GetFieldType(index);
                    _DataSource.Add(item);
                }
            }
            catch (SqlException SqlEx)
            {
                // MessageBox.Show is modal and waits until the user dismisses it; the list built
                // so far is then returned.
                MessageBox.Show(SqlEx.Message, "SQL Error");
            }
            catch (Exception ex)
            {
                MessageBox.Show((ex.InnerException == null) ? ex.Message : ex.InnerException.Message, "Error");
            }
            finally
            {
                // The command is disposed and the reader closed only when a command was created; a
                // null connection returns earlier with neither.
                if ((cnSQL != null) && (sqlCommand != null))
                {
                    sqlCommand.Dispose();
                    if (dataReader != null)
                        dataReader.Close();
                }
            }

            return _DataSource;
        }
        #endregion

        #region 获取数据库的架构

        public static List<SqlSchemaInfo> GetSchemaInfo(IDbConnection cnSQL)
        {
            var _DataSource = new List<SqlSchemaInfo>();

            IDbCommand sqlCommand = null;
            IDataReader dataReader = null;

            try
            {
                // These are the positions of the name and the type in the query result. The SQLite
                // query returns only the name, so the type check below never applies to it.
                int tableNameCol = 0;
                int tableTypeCol = 1;

                if (cnSQL == null)
                    return _DataSource;

                if (cnSQL is SqlConnection)
                    return GetSchemaInfo((SqlConnection)cnSQL, _DataSource);
                else if (cnSQL is OdbcConnection)
                    return GetSchemaInfo((OdbcConnection)cnSQL, _DataSource);
                else if (cnSQL is OleDbConnection)
                    return GetSchemaInfo((OleDbConnection)cnSQL, _DataSource);

                string sql = "";
                if (cnSQL.ToString().Contains("SQLite"))
                    sql = "SELECT name FROM sqlite_master WHERE (type='table' or type='view')";
                else
                    sql = "SELECT TABLE_NAME, TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES ORDER BY 2, 1";

                if (sql == null || sql.Length == 0)
                    return _DataSource;

                sqlCommand = cnSQL.CreateCommand();
                sqlCommand.CommandText = sql;

                dataReader = sqlCommand.ExecuteReader();

                // prevType is sticky: once a VIEW row is read, every later row is typed VIEW. The
                // INFORMATION_SCHEMA query orders by type, and BASE TABLE sorts before VIEW, so
                // tables come first and are typed TABLE. SQLite rows all stay TABLE, views
                // included.
                string prevType = "TABLE";
                while (dataReader.Read())
                {
                    SqlSchemaInfo item = new SqlSchemaInfo();

                    if (tableTypeCol >= 0 && dataReader.FieldCount > tableTypeCol)
                    {
                        if ((string)dataReader[tableTypeCol] == "VIEW")
                            prevType = "VIEW";
                    }

                    item.Type = prevType;
                    item.Name = (string)dataReader[tableNameCol];
                    // sqlite_sequence, SQLite's internal AUTOINCREMENT counter table, is left out
                    // of the list.
                    if (item.Name == "sqlite_sequence")
                        continue;

                    _DataSource.Add(item);
                }
                // Sorted like the GetSchema overloads; the SQLite query has no ORDER BY.
                _DataSource.Sort();
            }
            catch (SqlException SqlEx)
            {
                MessageBox.Show(SqlEx.Message, "SQL Error");
            }
            catch (Exception ex)
            {
                MessageBox.Show((ex.InnerException == null) ? ex.Message : ex.InnerException.Message, "Error");
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
                if ((cnSQL != null) && (sqlCommand != null))
                {
                    sqlCommand.Dispose();
                }
            }

            return _DataSource;
        }
        #region Get Schema details
        private static List<SqlSchemaInfo> GetSchemaInfo(SqlConnection con, List<SqlSchemaInfo> schemaList)
        {
            try
            {
                System.Data.DataTable data = con.GetSchema(SqlClientMetaDataCollectionNames.Tables);
                foreach (System.Data.DataRow r in data.Rows)
                {
                    // The Tables collection also holds the views, which the Views collection adds.
                    if ((string)r["table_type"] == "VIEW")
                        continue;
                    SqlSchemaInfo item = new SqlSchemaInfo();
                    item.Type = "TABLE";
                    // Tables outside the dbo schema are qualified, so schema sales and table
                    // Orders give sales.Orders; dbo tables keep the bare name.
                    string schema = r["table_schema"] as string;
                    if (schema != null && schema != "dbo")
                        item.Name = string.Format("{0}.{1}", schema, (string)r["table_name"]);
                    else
                        item.Name = (string)r["table_name"];
                    schemaList.Add(item);
                }
                data = con.GetSchema(SqlClientMetaDataCollectionNames.Views);
                foreach (System.Data.DataRow r in data.Rows)
                {
                    SqlSchemaInfo item = new SqlSchemaInfo();
                    item.Type = "VIEW";
                    string schema = r["table_schema"] as string;
                    if (schema != null && schema != "dbo")
                        item.Name = string.Format("{0}.{1}", schema, (string)r["table_name"]);
                    else
                        item.Name = (string)r["table_name"];
                    schemaList.Add(item);
                }
            }
            catch { }
            // Errors above are swallowed; whatever was collected before the failure is still
            // sorted and returned.
            schemaList.Sort();
            return schemaList;
        }

        private static List<SqlSchemaInfo> GetSchemaInfo(OleDbConnection con, List<SqlSchemaInfo> schemaList)
        {
            try
            {
                System.Data.DataTable data = con.GetSchema(OleDbMetaDataCollectionNames.Tables);
                foreach (System.Data.DataRow r in data.Rows)
                {
                    // Only user tables; views come from the Views collection.
                    if ((string)r["table_type"] != "TABLE")
                        continue;
                    SqlSchemaInfo item = new SqlSchemaInfo();
                    item.Type = "TABLE";
                    item.Name = (string)r["table_name"];
                    schemaList.Add(item);
                }

                data = con.GetSchema(OleDbMetaDataCollectionNames.Views);
                foreach (System.Data.DataRow r in data.Rows)
                {
                    SqlSchemaInfo item = new SqlSchemaInfo();
                    item.Type = "VIEW";
                    item.Name = (string)r["table_name"];
                    schemaList.Add(item);
                }
            }
            catch { }
            // As with the SQL Server overload, a failure leaves the partly filled list, which is
            // still sorted and returned.
            schemaList.Sort();
            return schemaList;
        }

        private static List<SqlSchemaInfo> GetSchemaInfo(OdbcConnection con, List<SqlSchemaInfo> schemaList)
        {
            try
            {
                // Unlike the other overloads, every row of the Tables collection is taken as a
                // TABLE without checking table_type.
                System.Data.DataTable data = con.GetSchema(OdbcMetaDataCollectionNames.Tables);
                foreach (System.Data.DataRow r in data.Rows)
                {
                    SqlSchemaInfo item = new SqlSchemaInfo();
                    item.Type = "TABLE";
                    item.Name = (string)r["table_name"];
                    schemaList.Add(item);
                }

                data = con.GetSchema(OdbcMetaDataCollectionNames.Views);
                foreach (System.Data.DataRow r in data.Rows)
                {
                    SqlSchemaInfo item = new SqlSchemaInfo();
                    item.Type = "VIEW";
                    item.Name = (string)r["table_name"];
                    schemaList.Add(item);
                }
            }
            catch { }
            schemaList.Sort();
            return schemaList;
        }
        #region SqlSchemaInfo
        /// <summary>
        /// Entry in the schema list; Type is TABLE or VIEW as set by the readers above, and the
        /// entries sort by type and then by name.
        /// </summary>
        public class SqlSchemaInfo : IComparable<SqlSchemaInfo>
        {
            private string _Name;
            private string _Type;

            public string Name
            {
                get { return _Name; }
                set { _Name = value; }
            }
            public string Type
            {
                get { return _Type; }
                set { _Type = value; }
            }

            #region IComparable<SqlSchemaInfo> Members

            /// <summary>
            /// Orders by Type, then by Name, using culture-sensitive string.Compare. Because TABLE
            /// sorts before VIEW, tables come before views. The method is an explicit interface
            /// implementation, and List.Sort still finds it through the default comparer.
            /// </summary>
            int IComparable<SqlSchemaInfo>.CompareTo(SqlSchemaInfo other)
            {
                if (_Type == other._Type)
                    return string.Compare(Name, other.Name);
                else
                    return string.Compare(Type, other.Type);
            }
            #endregion
        }
        #endregion
        #endregion


        #endregion

        #region #SqlColumn 表字段定义
        /// <summary>
        /// Name and .NET type of one result column as reported by GetSqlColumns. ToString returns
        /// the name, so a column shows as its name in lists and in the debugger.
        /// </summary>
        public class SqlColumn
        {
            private string _Name;
            private Type _DataType;

            public override string ToString()
            {
                return _Name;
            }

            public string Name
            {
                get { return _Name; }
                set { _Name = value; }
            }

            public Type DataType
            {
                get { return _DataType; }
                set { _DataType = value; }
            }
        }
        #endregion
    }
}
