/*
 * Exercises the column archiver end to end: each test writes a fresh project, sometimes seeds
 * ClArchive.db with a Trend table, starts ClArchiverMain through RunUntil and polls the table
 * until a condition holds. The assertions set how rows are written: the first row after start
 * carries Flag 1, an existing table gains the channel columns it lacks, a table whose insert fails
 * is rebuilt, and a value that cannot be converted does not wipe earlier rows. The last test only
 * checks ValueChangedCondition's defaults. Env and the archiver are static, so the tests rely on
 * parallel runs being disabled for the assembly.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using NorleRel.Archiver;
using NorleRel.Common;
using Xunit;

namespace NorleRel.Tests
{
    public class ArchiverTests
    {
        /// <summary>
        /// 运行列式归档, 直到 Trend 表满足条件(最多 8 秒), 返回表中各行
        /// </summary>
        static DataTable RunUntil(string file, Func<DataTable, bool> done, Action<Env> change = null)
        {
            Env env = TestProject.Load(file);
            ClArchiverMain.Current.Start();
            try
            {
                // change runs after Start, so the values it sets are seen by the running archiver,
                // and a sleep inside it delays the first poll.
                if (change != null)
                    change(env);
                var watch = Stopwatch.StartNew();
                while (true)
                {
                    // Polls every 200 ms; after 8 seconds whatever rows exist are returned, and
                    // the caller's assertions then report the shortfall.
                    Thread.Sleep(200);
                    DataTable rows = TestProject.Sql(file, "ClArchive.db", "SELECT * FROM Trend ORDER BY id");
                    if (done(rows) || watch.Elapsed.TotalSeconds > 8)
                        return rows;
                }
            }
            finally
            {
                ClArchiverMain.Current.Stop();
            }
        }

        [Fact]
        public void ColumnArchiverWritesRowsWithFlagOnTheFirstOnly()
        {
            string file = TestProject.Write();
            // Temp goes from the project's 20.5 to 21.5 after start; the first row must already
            // hold 21.5, and Pump's False is stored as 0.0.
            DataTable rows = RunUntil(file, t => t.Rows.Count >= 2, env => env.GetChannel("P1.Temp").Value = 21.5);

            Assert.True(rows.Rows.Count >= 2);
            Assert.Equal(21.5, rows.Rows[0]["P1.Temp"]);
            Assert.Equal(0.0, rows.Rows[0]["P1.Pump"]);
            // Expected Flag column is 1 on the first row and DBNull on each later one, e.g. three
            // rows give 1, null, null; Convert.ToInt64 keeps the comparison independent of the
            // integer type read back.
            Assert.Equal(new object[] { 1L }.Concat(Enumerable.Repeat<object>(DBNull.Value, rows.Rows.Count - 1)),
                rows.Rows.Cast<DataRow>().Select(r => r["Flag"] is DBNull ? r["Flag"] : Convert.ToInt64(r["Flag"])));
        }

        [Fact]
        public void ExistingTableGetsTheMissingChannelColumn()
        {
            string file = TestProject.Write();
            // The pre-made table lacks the P1.Pump column that the Trend rule lists.
            TestProject.Sql(file, "ClArchive.db", "CREATE TABLE Trend (id INTEGER PRIMARY KEY AUTOINCREMENT, Time DATETIME, [P1.Temp] REAL, Flag SMALLINT)");

            DataTable rows = RunUntil(file, t => t.Rows.Count >= 1);

            Assert.Contains("P1.Pump", rows.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // 20.5 is Temp's starting value in the project, as no change is applied here.
            Assert.Equal(20.5, rows.Rows[0]["P1.Temp"]);
        }

        [Fact]
        public void FailedWriteRebuildsTheTableAndTheNextRowIsFlagged()
        {
            string file = TestProject.Write();
            // Extra is NOT NULL with no default, so an insert filling only rule channels fails;
            // the table is expected to be rebuilt without Extra and its next row flagged 1.
            TestProject.Sql(file, "ClArchive.db", "CREATE TABLE Trend (id INTEGER PRIMARY KEY AUTOINCREMENT, Time DATETIME, " +
                "[P1.Temp] REAL, [P1.Pump] REAL, Extra TEXT NOT NULL, Flag SMALLINT)");

            DataTable rows = RunUntil(file, t => t.Rows.Count >= 1);

            Assert.DoesNotContain("Extra", rows.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(1L, Convert.ToInt64(rows.Rows[0]["Flag"]));
        }

        [Fact]
        public void ValueThatCannotBeConvertedKeepsTheTablesHistory()
        {
            string file = TestProject.Write();
            // Seeds one earlier row, 18.25, which must still be first after the bad value.
            TestProject.Sql(file, "ClArchive.db", "CREATE TABLE Trend (id INTEGER PRIMARY KEY AUTOINCREMENT, Time DATETIME, [P1.Temp] REAL, " +
                "[P1.Pump] REAL, Flag SMALLINT); INSERT INTO Trend (Time, [P1.Temp]) VALUES ('2026-01-01 00:00:00', 18.25)");

            DataTable rows = RunUntil(file, t => t.Rows.Count >= 2, env =>
            {
                // The text value cannot go into Temp's REAL column; the 2.5-second wait spans at
                // least two 1-second intervals before a usable value is set.
                env.GetChannel("P1.Temp").Value = "n/a";
                Thread.Sleep(2500);
                env.GetChannel("P1.Temp").Value = 21.5;
            });

            // Only the first two rows are compared: the seeded 18.25 and then the first archived
            // 21.5.
            Assert.Equal(new object[] { 18.25, 21.5 }, rows.Rows.Cast<DataRow>().Take(2).Select(r => r["P1.Temp"]));
        }

        [Fact]
        public void ValueChangedConditionIsNotForColumnStorage()
        {
            var condition = new ValueChangedCondition();
            Assert.Equal(StringConstants.ValueChangedConditionName, condition.Name);
            Assert.Equal(StringConstants.ValueChangedConditionDescription, condition.Description);
            Assert.Equal(60, condition.Interval);
            Assert.False(condition.SupportColType);
        }
    }
}
