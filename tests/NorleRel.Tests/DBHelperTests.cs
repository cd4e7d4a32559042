/*
 * Checks DBHelper against a fresh SQLite file in the temp directory: GetSchemaInfo lists tables
 * and views by name in sorted order, and GetSqlColumns gives a query's column names in column
 * order.
 */
using System.Data.SQLite;
using System.IO;
using System.Linq;
using NorleRel.Archiver;
using Xunit;

namespace NorleRel.Tests
{
    public class DBHelperTests
    {
        [Fact]
        public void SchemaLookUpListsTablesAndViewsSortedAndQueryColumns()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".db");
            using (var conn = new SQLiteConnection("Data Source=" + file))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                // Zeta is created before Alpha, so the expected Alpha, Mid, Zeta order shows
                // sorting rather than creation order; Mid is a view listed with the tables.
                cmd.CommandText = "CREATE TABLE Zeta (id INTEGER PRIMARY KEY AUTOINCREMENT, Time DATETIME, [P1.Temp] REAL);" +
                    "CREATE TABLE Alpha (a INTEGER); CREATE VIEW Mid AS SELECT a FROM Alpha;" +
                    "INSERT INTO Zeta (Time) VALUES ('2026-01-01 00:00:00');";
                cmd.ExecuteNonQuery();

                var names = DBHelper.GetSchemaInfo(conn).Select(s => s.Name).ToArray();
                Assert.Equal(new[] { "Alpha", "Mid", "Zeta" }, names);

                var columns = DBHelper.GetSqlColumns(conn, "select * from Zeta").Select(c => c.Name).ToArray();
                // The bracketed column [P1.Temp] comes back as P1.Temp, without brackets.
                Assert.Equal(new[] { "id", "Time", "P1.Temp" }, columns);
            }
        }
    }
}
