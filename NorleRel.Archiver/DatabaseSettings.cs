/*
 * Holds the archive database options read from an archiver element and picks the ADO.NET provider
 * factory for them. A null element leaves archiving and transactions off, the SQLite provider
 * selected and the connection string empty.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Xml.Linq;

namespace NorleRel.Archiver
{
    /// <summary>
    /// 归档数据库设置
    /// </summary>
    public class DatabaseSettings
    {
        string connectionString = "";
        string dataDirectory;

        public DatabaseSettings(XElement archiver, string dataDirectory)
        {
            this.dataDirectory = dataDirectory;
            DbProvider = "System.Data.SQLite";
            if (archiver != null)
            {
                // bool.Parse accepts "true" or "false" in any letter case; any other text throws
                // and stops loading.
                EnableArchiving = bool.Parse((string)archiver.Attribute("enable") ?? "false");
                EnableTransaction = bool.Parse((string)archiver.Attribute("transaction") ?? "false");
                DbProvider = (string)archiver.Attribute("provider") ?? DbProvider;
                connectionString = (string)archiver.Attribute("connection") ?? "";
            }
        }

        public string DbProvider { get; private set; }

        public bool EnableArchiving { get; private set; }

        public bool EnableTransaction { get; private set; }

        /// <summary>
        /// 设置的连接字符串, |DataDirectory| 为项目所在目录
        /// </summary>
        public string CreateConnectionString(DateTime time)
        {
            // Example: "Data Source=|DataDirectory|\data.db" with project folder D:\proj gives
            // "Data Source=D:\proj\data.db".
            return connectionString.Replace("|DataDirectory|", dataDirectory);
        }
    }

    /// <summary>
    /// 按名称取数据库提供程序
    /// </summary>
    public static class DatabaseFactory
    {
        public static DbProviderFactory Get(string provider)
        {
            // SQLite is served from its own assembly, so it needs no provider registration; any
            // other name must be registered, or GetFactory throws.
            if (provider == "System.Data.SQLite")
                return SQLiteFactory.Instance;
            return DbProviderFactories.GetFactory(provider);
        }
    }
}
