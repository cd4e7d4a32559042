/*
 * Reads the archive database settings and archiving rules from the project's archiver element, and
 * answers time-range queries against archived tables. Load builds one instance into a static slot
 * that Current returns, so Load must run before Current is used. Each query opens a new connection
 * through the configured provider. It selects Time plus one bracketed column per channel between
 * two times and returns the rows as a DataTable, or logs and returns null when anything throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Xml.Linq;
using NorleRel.Common;

namespace NorleRel.Archiver
{
    /// <summary>
    /// 归档: 项目的 archiver 设置及归档数据查询
    /// </summary>
    public class ArchiverMain
    {
        /// <summary>
        /// Null until Load runs, and each later Load replaces it. It is separate from the
        /// ClArchiverMain slot of the same name.
        /// </summary>
        static ArchiverMain current;

        /// <summary>
        /// Protected so the derived archiver can pass a different element. A null element gives
        /// default settings and no rules.
        /// </summary>
        protected ArchiverMain(XElement archiver, string dataDirectory)
        {
            DatabaseSettings = new DatabaseSettings(archiver, dataDirectory);
            ChannelsSettings = new ChannelsSettings(archiver);
        }

        public static ArchiverMain Current
        {
            get { return current; }
        }

        /// <summary>
        /// 从项目的 archiver 元素加载
        /// </summary>
        public static void Load(Project project)
        {
            // A project without an archiver element still loads, since Element returns null and
            // both settings classes accept null.
            current = new ArchiverMain(project.Document.Root.Element("archiver"), project.Folder);
        }

        public DatabaseSettings DatabaseSettings { get; private set; }

        public ChannelsSettings ChannelsSettings { get; private set; }

        /// <summary>
        /// 取归档数据: Time 及各测点列, from 到 to 之间按时间排序; 出错时返回 null
        /// </summary>
        public DataTable GetChannelData(DateTime from, DateTime to, List<ChannelInfo> channels, string table)
        {
            // Each channel becomes the column name "PluginId.ChannelName"; for example, plugin P1
            // and channel T give "P1.T".
            return GetChannelData(from, to, channels.Select(c => c.PluginId + "." + c.ChannelName), table);
        }

        /// <summary>
        /// 取一个测点 "PluginId.ChannelName" 的归档数据
        /// </summary>
        public DataTable GetChannelData(DateTime from, DateTime to, string channel, string table)
        {
            return GetChannelData(from, to, new[] { channel }, table);
        }

        DataTable GetChannelData(DateTime from, DateTime to, IEnumerable<string> columns, string table)
        {
            try
            {
                using (DbConnection conn = DatabaseFactory.Get(DatabaseSettings.DbProvider).CreateConnection())
                {
                    conn.ConnectionString = DatabaseSettings.CreateConnectionString(from);
                    conn.Open();
                    DbCommand cmd = conn.CreateCommand();
                    // Example: columns "P1.T" and "P1.P" with table R1 give SELECT
                    // Time,[P1.T],[P1.P] FROM [R1] WHERE Time >= @from AND Time <= @to ORDER BY
                    // Time. The brackets let the dotted names stand as single identifiers, and an
                    // empty column list leaves only Time.
                    cmd.CommandText = string.Format("SELECT Time{0} FROM [{1}] WHERE Time >= @from AND Time <= @to ORDER BY Time",
                        string.Concat(columns.Select(c => ",[" + c + "]")), table);
                    AddParameter(cmd, "@from", from);
                    AddParameter(cmd, "@to", to);
                    DataTable dt = new DataTable(table);
                    using (DbDataReader reader = cmd.ExecuteReader())
                        dt.Load(reader);
                    return dt;
                }
            }
            catch (Exception ex)
            {
                // Callers must treat null as failure. The error text goes to the shared logger and
                // from there to the server window.
                Logger.Default.LogError("Archiver", "GetChannelData 错误:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Both bounds are sent as text, so fractions of a second are dropped. The fixed-width,
        /// largest-unit-first format keeps text order the same as time order.
        /// </summary>
        static void AddParameter(DbCommand cmd, string name, DateTime time)
        {
            DbParameter p = cmd.CreateParameter();
            p.ParameterName = name;
            // 与 ClDbWriter 写入 Time 的格式相同
            p.Value = time.ToString("yyyy-MM-dd HH:mm:ss");
            cmd.Parameters.Add(p);
        }
    }
}
