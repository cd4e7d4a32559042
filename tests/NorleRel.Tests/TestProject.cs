/*
 * Shared helpers for the tests: Write puts the sample project into a new temp directory, Load
 * loads it into Env, hands it to both archivers and runs it, Open hosts a service on the endpoints
 * from App.config, and Client builds an unsecured net.tcp proxy. Sql and Gunzip let tests seed and
 * read the project's SQLite files and decompress service replies. As Env and the archivers are
 * static, tests call Write or Load first.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.ServiceModel;
using System.Transactions;
using NorleRel.Archiver;
using NorleRel.Common;
using Xunit;

// Env 与归档是进程内的静态对象, 测试逐个运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorleRel.Tests
{
    /// <summary>
    /// 测试项目: 写入新的临时目录, 加载并运行; 服务用 App.config 的端点
    /// </summary>
    static class TestProject
    {
        /// <summary>
        /// Sample project: admin at level 9, guest at level 1; Temp is a double of level 1 starting
        /// at 20.5, Pump a boolean of level 5 starting False; History archives Temp, Trend writes
        /// Temp and Pump at interval 1, both in the project directory through |DataDirectory|.
        /// </summary>
        public const string Xml = @"<project>
  <users><user name='admin' password='admin' level='9'/><user name='guest' password='guest' level='1'/></users>
  <channels>
    <channel plugin='P1' name='Temp' type='System.Double' unit='C' min='0' max='100' level='1' description='temperature' value='20.5'/>
    <channel plugin='P1' name='Pump' type='System.Boolean' level='5' description='pump' value='False'/>
  </channels>
  <library name='Pump' file='Library/Pump.xaml'/>
  <archiver enable='true' provider='System.Data.SQLite' connection='Data Source=|DataDirectory|/Archive.db'>
    <rule name='History'><channel plugin='P1' name='Temp'/></rule>
  </archiver>
  <clarchiver enable='true' provider='System.Data.SQLite' connection='Data Source=|DataDirectory|/ClArchive.db'>
    <rule name='Trend' interval='1'><channel plugin='P1' name='Temp'/><channel plugin='P1' name='Pump'/></rule>
  </clarchiver>
</project>";

        public static string Write()
        {
            // Mono 的 net.tcp 通道打开时在当前线程上留下环境事务, 之后在这个线程上打开的
            // SQLite 连接会加入这个永不提交的事务; 每个测试开始时清除它
            Transaction.Current = null;
            // A random directory per call keeps each test's databases apart.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "Test.csa");
            File.WriteAllText(file, Xml);
            return file;
        }

        public static Env Load()
        {
            return Load(Write());
        }

        public static Env Load(string file)
        {
            // Both archivers get the project before env.Run; ArchiverTests starts ClArchiverMain
            // itself afterwards.
            Env env = Env.Load(file);
            ArchiverMain.Load(env.Project);
            ClArchiverMain.Load(env.Project);
            env.Run();
            return env;
        }

        public static ServiceHost Open(Type service)
        {
            // Callers wrap the host in using, so disposing it closes the service at the end of the
            // test.
            ServiceHost host = new ServiceHost(service);
            host.Open();
            return host;
        }

        public static T Client<T>(int port, string name)
        {
            return ChannelFactory<T>.CreateChannel(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://localhost:" + port + "/" + name));
        }

        /// <summary>
        /// 在项目目录的 SQLite 数据库中执行 SQL, 返回结果表
        /// </summary>
        public static DataTable Sql(string projectFile, string db, string sql)
        {
            string file = Path.Combine(Path.GetDirectoryName(projectFile), db);
            // A new connection per call, opened on the file beside the project; SQLite creates the
            // file if it is missing.
            using (var conn = new SQLiteConnection("Data Source=" + file))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                var table = new DataTable();
                // For statements that return no rows, such as CREATE or INSERT, the returned table
                // is empty.
                using (var reader = cmd.ExecuteReader())
                    table.Load(reader);
                return table;
            }
        }

        public static string Gunzip(byte[] data)
        {
            // Decompresses the whole reply and reads it as text with StreamReader's default UTF-8
            // decoding.
            using (var reader = new StreamReader(new GZipStream(new MemoryStream(data), CompressionMode.Decompress)))
                return reader.ReadToEnd();
        }
    }
}
