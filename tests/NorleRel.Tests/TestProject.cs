using System;
using System.IO;
using System.IO.Compression;
using System.ServiceModel;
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

        public static string Write(string xml = Xml)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "Test.csa");
            File.WriteAllText(file, xml);
            return file;
        }

        public static Env Load(string xml = Xml)
        {
            Env env = Env.Load(Write(xml));
            ArchiverMain.Load(env.Project);
            ClArchiverMain.Load(env.Project);
            env.Run();
            return env;
        }

        public static ServiceHost Open(Type service)
        {
            ServiceHost host = new ServiceHost(service);
            host.Open();
            return host;
        }

        public static T Client<T>(int port, string name)
        {
            return ChannelFactory<T>.CreateChannel(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://localhost:" + port + "/" + name));
        }

        public static string Gunzip(byte[] data)
        {
            using (var reader = new StreamReader(new GZipStream(new MemoryStream(data), CompressionMode.Decompress)))
                return reader.ReadToEnd();
        }
    }
}
