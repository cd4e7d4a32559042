/*
 * Drives DataReceiverService over net.tcp on port 808: each test loads the test project, hosts the
 * service and calls it through a client proxy. The tests set the session rules: Login must succeed
 * before lists, registration or data are given; after a full read, GetChannelData(false) returns
 * only channels written since; writes below the user's level or with text that cannot be parsed
 * change nothing; and the GZip XML and CSV forms carry the same values. FromXml and FromCsv reduce
 * both forms to "id=value" strings so they can be compared directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BraviMex;
using NorleRel.Common;
using NorleRel.Interfaces;
using Xunit;

namespace NorleRel.Tests
{
    public class DataReceiverServiceTests
    {
        /// <summary>
        /// The ids 7 and 8 are chosen by the client; the service reports them back as ServerID and
        /// as the id in the GZip forms.
        /// </summary>
        static readonly RegChannel[] Regs =
        {
            new RegChannel { ChannelName = "P1.Temp", ChannelID = 7 },
            new RegChannel { ChannelName = "P1.Pump", ChannelID = 8 },
        };

        static IDataReceiverService Client()
        {
            return TestProject.Client<IDataReceiverService>(808, "DataReceiverService");
        }

        [Fact]
        public void ClientLogsInReadsAllThenOnlyWhatWasWritten()
        {
            TestProject.Load();
            using (TestProject.Open(typeof(DataReceiverService)))
            {
                var client = Client();
                Assert.True(client.Login("admin", "admin"));
                Assert.Equal(2, client.GetChannelCount());
                // Names come back bare, without the P1 plugin prefix.
                Assert.Equal(new[] { "Temp", "Pump" }, client.GetChannelList(0).Select(c => c.Name));
                Assert.Equal(2, client.RegChannels(Regs));

                // The first read returns both channels; after the write, the same call returns
                // only Pump.
                Assert.Equal(new[] { "20.5", "False" }, client.GetChannelData(false).Select(s => s.Value));

                client.WriteChannelData("P1.Pump", "True");
                ChannelState written = Assert.Single(client.GetChannelData(false));
                Assert.Equal(8, written.ServerID);
                Assert.Equal("True", written.Value);
                Assert.Equal(ChannelStatusFlags.Good, written.Status);
                client.End();
            }
        }

        [Fact]
        public void WrongPasswordGivesNoData()
        {
            TestProject.Load();
            using (TestProject.Open(typeof(DataReceiverService)))
            {
                var client = Client();
                Assert.False(client.Login("admin", "guest"));
                Assert.Empty(client.GetChannelList(0));
                Assert.Equal(0, client.RegChannels(Regs));
                // Without a login, GetChannelData(true) gives a single NotUsed entry in place of
                // channel values.
                Assert.Equal(ChannelStatusFlags.NotUsed, Assert.Single(client.GetChannelData(true)).Status);
                Assert.Empty(client.GetGZipChannelsData(Regs));
            }
        }

        [Fact]
        public void WritesBelowTheLevelOrWithBadTextChangeNothing()
        {
            Env env = TestProject.Load();
            var log = new List<string>();
            Logger.Default.Logged += log.Add;
            try
            {
                using (TestProject.Open(typeof(DataReceiverService)))
                {
                    var client = Client();
                    // guest has level 1: Temp (level 1) may be written, Pump (level 5) may not.
                    Assert.True(client.Login("guest", "guest"));
                    client.WriteChannelData("P1.Temp", "30.5");
                    // Pump is refused for level, "abc" is no double for Temp, and P1.None does not
                    // exist, so Temp keeps 30.5 and Pump stays False.
                    client.WriteChannelsData(new[] { "P1.Pump", "P1.Temp", "P1.None" }, new[] { "True", "abc", "1" });
                    Assert.Equal(new[] { "30.5", "False" }, client.GetChannelsData(Regs).Select(s => s.Value));
                }
            }
            finally
            {
                Logger.Default.Logged -= log.Add;
            }
            Assert.Equal(false, env.GetChannel("P1.Pump").Value);
            // The refused Pump write must be logged with the insufficient-permission text and the
            // channel name.
            Assert.Contains(log, l => l.Contains("权限不够") && l.Contains("P1.Pump"));
        }

        [Fact]
        public void GZipXmlAndCsvFormsCarryTheSameValues()
        {
            TestProject.Load();
            using (TestProject.Open(typeof(DataReceiverService)))
            {
                var client = Client();
                client.Login("admin", "admin");
                client.RegChannels(Regs);
                client.WriteChannelData("P1.Temp", "42.25");
                // Pump is never written, so it keeps its project value False.
                var expected = new[] { "7=42.25", "8=False" };

                Assert.Equal(expected, FromXml(client.GetGZipXmlChannelData(true)));
                Assert.Equal(expected, FromCsv(client.GetGZipStringChannelData(true)));
                Assert.Equal(expected, FromXml(client.GetGZipChannelsData(Regs)));
                Assert.Equal(expected, FromCsv(client.GetGZipStringsChannelData(Regs)));
            }
        }

        static IEnumerable<string> FromXml(byte[] data)
        {
            // Each data element under the root gives its id and value attributes.
            return XDocument.Parse(TestProject.Gunzip(data)).Root.Elements("data")
                .Select(d => (string)d.Attribute("id") + "=" + (string)d.Attribute("value"));
        }

        static IEnumerable<string> FromCsv(byte[] data)
        {
            // Lines are split on CRLF, field 0 is the id and field 4 the value, e.g. a line
            // starting 7 with 42.25 as fifth field becomes "7=42.25".
            return TestProject.Gunzip(data).Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Split(',')).Select(f => f[0] + "=" + f[4]);
        }
    }
}
