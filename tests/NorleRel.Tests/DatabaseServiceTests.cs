/*
 * Tests NorleRelDatabaseService reading archived rows: ProjectWithArchives writes a project and
 * hand-builds History in Archive.db and Trend in ClArchive.db with the same three rows before
 * loading it. Service replies are gzip-compressed XML, which Table decompresses and deserialises
 * into a DataTable. The tests check time filtering, the columns returned, the rules XML, the
 * static XML helpers, and that bad ranges or unknown tables give empty answers.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using BraviMex;
using NorleRel.Archiver;
using Xunit;

namespace NorleRel.Tests
{
    public class DatabaseServiceTests
    {
        /// <summary>
        /// Query start; with From.AddMinutes(30) the 10:00 and 10:10 rows fall inside and 11:00
        /// outside.
        /// </summary>
        static readonly DateTime From = new DateTime(2026, 1, 1, 10, 0, 0);

        /// <summary>
        /// 手工建立两个归档表: 10:00 与 10:10 在查询时间内, 11:00 在外
        /// </summary>
        static string ProjectWithArchives()
        {
            string file = TestProject.Write();
            foreach (var table in new[] { "Archive.db|History", "ClArchive.db|Trend" }.Select(t => t.Split('|')))
                TestProject.Sql(file, table[0], "CREATE TABLE " + table[1] + " (id INTEGER PRIMARY KEY AUTOINCREMENT, Time DATETIME, [P1.Temp] REAL, [P1.Pump] REAL, Flag SMALLINT);" +
                    "INSERT INTO " + table[1] + " (Time, [P1.Temp], [P1.Pump]) VALUES ('2026-01-01 11:00:00', 3, 0), ('2026-01-01 10:10:00', 2, 1), ('2026-01-01 10:00:00', 1, 0);");
            TestProject.Load(file);
            return file;
        }

        static DataTable Table(byte[] gzipXml)
        {
            return (DataTable)new XmlSerializer(typeof(DataTable)).Deserialize(new StringReader(TestProject.Gunzip(gzipXml)));
        }

        [Fact]
        public void ClientGetsArchivedRowsAndRules()
        {
            ProjectWithArchives();
            using (TestProject.Open(typeof(NorleRelDatabaseService)))
            {
                var client = TestProject.Client<IFScadaDatabaseService>(809, "NorleRelDatabaseService");

                DataTable history = Table(client.GetArchiverChannelsData(From, From.AddMinutes(30), new[] { "P1.Temp", "P1.Pump" }, "History"));
                Assert.Equal("History", history.TableName);
                // Only Time and the requested channels are returned; id and Flag are left out.
                Assert.Equal(new[] { "Time", "P1.Temp", "P1.Pump" }, history.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new object[] { 1.0, 2.0 }, history.Rows.Cast<DataRow>().Select(r => r["P1.Temp"]));

                DataTable trend = Table(client.GetClArchiverChannelData(From, From.AddHours(2), "P1.Pump", "Trend"));
                // Over two hours all three rows fall inside: 10:00, 10:10 and 11:00 give Pump 0,
                // 1, 0.
                Assert.Equal(new object[] { 0.0, 1.0, 0.0 }, trend.Rows.Cast<DataRow>().Select(r => r["P1.Pump"]));

                XDocument rules = XDocument.Parse(TestProject.Gunzip(client.GetArchiverRule()));
                // Rules follow TestProject.Xml, each tag named under its rule: History holds Temp,
                // Trend holds Temp and Pump.
                Assert.Equal(new[] { "History:P1.Temp", "Trend:P1.Temp", "Trend:P1.Pump" },
                    rules.Descendants("tag").Select(t => (string)t.Parent.Attribute("name") + ":" + (string)t.Attribute("name")));
            }
        }

        [Fact]
        public void XmlHelpersGiveTheRowsAndRules()
        {
            ProjectWithArchives();
            XmlDocument trend = NorleRelDatabaseService.GetClArchiverXmlChannelsData(From, From.AddMinutes(30), new[] { "P1.Temp" }, "Trend");
            var set = new DataSet();
            set.ReadXml(new XmlNodeReader(trend));
            Assert.Equal(new object[] { 1.0, 2.0 }, set.Tables["Trend"].Rows.Cast<DataRow>().Select(r => r["P1.Temp"]));

            // Each row is an element named after the table, so the two rows in range give two
            // History elements.
            Assert.Equal(2, NorleRelDatabaseService.GetArchiverXmlChannelsData(From, From.AddMinutes(30), new[] { "P1.Temp" }, "History")
                .GetElementsByTagName("History").Count);
            Assert.Equal(3, NorleRelDatabaseService.GetHisTagsXml().GetElementsByTagName("tag").Count);
        }

        [Fact]
        public void BadRequestsGiveEmptyAnswers()
        {
            ProjectWithArchives();
            var service = new NorleRelDatabaseService();
            // A zero-length range, a reversed range and an unknown table each give an empty byte
            // array.
            Assert.Empty(service.GetArchiverChannelsData(From, From, new[] { "P1.Temp" }, "History"));
            Assert.Empty(service.GetClArchiverChannelData(From.AddHours(1), From, "P1.Temp", "Trend"));
            Assert.Empty(service.GetClArchiverChannelsData(From, From.AddHours(1), new[] { "P1.Temp" }, "NoSuchTable"));
            // An unknown channel makes the archiver return null rather than an empty result.
            Assert.Null(ArchiverMain.Current.GetChannelData(From, From.AddHours(1), "P1.None", "History"));
        }
    }
}
