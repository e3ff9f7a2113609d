/*
 * Calls the static SQLHelper methods directly against a fresh SQL Server database from the base
 * class. It covers plain and parameterized statements and queries, stored procedures, bulk
 * inserts, the return of pooled connections, and exceptions. Results are checked with raw SQL
 * through the Table and Count helpers, which MSSQLDALTests also uses.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DAL;
using Xunit;

namespace DAL.Tests
{
    public class SQLHelperTests : SqlServerStandIn
    {
        [Fact]
        public void StatementsAndQueries_RunPlainAndWithParameters()
        {
            Assert.Equal(1, SQLHelper.ExecuteNonQuery("insert into TTempSaveVIN (CarVIN) values ('VIN001')", CommandType.Text));
            Assert.Equal(1, SQLHelper.ExecuteNonQuery("insert into TTempSaveVIN (CarVIN) values (@CarVIN)", new[] { new SqlParameter("@CarVIN", "VIN002") }, CommandType.Text));

            Assert.Equal(2, SQLHelper.ExecuteQuery("select CarVIN from TTempSaveVIN", CommandType.Text).Rows.Count);
            DataTable one = SQLHelper.ExecuteQuery("select Id from TTempSaveVIN where CarVIN = @CarVIN", new[] { new SqlParameter("@CarVIN", "VIN002") }, CommandType.Text);
            // Id is an identity starting at 1, so the second insert gets 2.
            Assert.Equal(2, Convert.ToInt32(one.Rows[0]["Id"]));
            Assert.Equal("VIN001", SQLHelper.ExecuteDs("select CarVIN from TTempSaveVIN order by Id").Tables[0].Rows[0][0]);
        }

        [Fact]
        public void RunProcedure_FillsTheNamedTable()
        {
            SQLHelper.ExecuteNonQuery("insert into TTempSaveVIN (CarVIN) values ('VIN001')", CommandType.Text);
            SQLHelper.ExecuteNonQuery("create procedure FindVIN @CarVIN nvarchar(50) as select Id, CarVIN from TTempSaveVIN where CarVIN = @CarVIN", CommandType.Text);

            // The null entry in the parameter array does not stop the call, and the third argument
            // names the result table.
            DataSet ds = SQLHelper.RunProcedure("FindVIN", new[] { new SqlParameter("@CarVIN", "VIN001"), null }, "VIN");

            Assert.Equal("VIN001", ds.Tables["VIN"].Rows.Cast<DataRow>().Single()["CarVIN"]);
        }

        [Fact]
        public void BulkInserts_WriteEveryRow()
        {
            DataTable data = Table("CarID", "CarType", "MeasPointName", "DimensionName", "NormalValue", "LowerTolVal", "UpperTolVal", "MeasureValue", "MeasureItemResult", "MeasureDate", "Remark");
            data.Rows.Add("VIN001", "SUV", "P1", "X", "0", "-1", "1", "0.2", "OK", "2026-03-01 08:00:00", "");
            data.Rows.Add("VIN001", "SUV", "P2", "Y", "0", "-1", "1", "0.4", "OK", "2026-03-01 08:00:00", "");
            DataTable range = Table("CarID", "RangeName", "RangeValue", "RangeLowUpp", "Result", "CreateTime", "Remark");
            range.Rows.Add("VIN001", "R1", "1.2", "1~2", "1", "2026-03-01 08:00:00", "");
            DataTable workpieces = Table("WorkpieceID", "DrawerID", "WorkpieceType", "TrayType", "WorkpieceStatus", "WorkpiecePos");
            workpieces.Rows.Add("W1", "D1", "T1", "Tray1", "ready", "A1");
            DataTable vins = Table("Id", "CarVIN");
            vins.Rows.Add("0", "VIN009");

            // Returns 1 for a two-row table, so the value is not a row count; Count confirms that
            // both rows arrived.
            Assert.Equal(1, SQLHelper.InsertMeasureDataToDB(data));
            Assert.Equal(1, SQLHelper.InsertRangeDataToDB(range));
            SQLHelper.TWorkpieceListToSQLServer(workpieces);
            SQLHelper.SqlBulkCopyInsert("TTempSaveVIN", vins);

            Assert.Equal(2, Count("TMeasureData"));
            Assert.Equal("1~2", SQLHelper.ExecuteQuery("select RangeLowUpp from TRangeData", CommandType.Text).Rows[0][0]);
            Assert.Equal("A1", SQLHelper.ExecuteQuery("select WorkpiecePos from TWorkpieceList", CommandType.Text).Rows[0][0]);
            Assert.Equal("VIN009", SQLHelper.ExecuteQuery("select CarVIN from TTempSaveVIN", CommandType.Text).Rows[0][0]);

            workpieces.Columns.Remove("WorkpiecePos");
            // Without WorkpiecePos the workpiece copy throws InvalidOperationException, so each
            // column it maps must be in the source table.
            Assert.Throws<InvalidOperationException>(() => SQLHelper.TWorkpieceListToSQLServer(workpieces));
        }

        [Fact]
        public void BulkInsertByPosition_LeavesTheIdentityToTheServer()
        {
            SQLHelper.ExecuteNonQuery("insert into TTempSaveVIN (CarVIN) values ('VIN001')", CommandType.Text);
            DataTable vins = Table("Id", "CarVIN");
            vins.Rows.Add("1", "VIN002");

            // The table already holds Id 1 and the copied row also says 1. The server ignores that
            // value and assigns 2, so no key is duplicated.
            SQLHelper.SqlBulkCopyInsert("TTempSaveVIN", vins);

            DataTable rows = SQLHelper.ExecuteQuery("select Id, CarVIN from TTempSaveVIN where CarVIN = 'VIN002'", CommandType.Text);
            Assert.Equal(2, Convert.ToInt32(rows.Rows[0]["Id"]));
        }

        [Fact]
        public void ConnectionsGoBackToThePool_AfterEachCall()
        {
            // The pool allows five connections with a three-second timeout, and the loop makes 24
            // calls. Any call that kept its connection would exhaust the pool and fail on timeout.
            // The base constructor sets connStr again for the next test.
            SQLHelper.connStr += ";Max Pool Size=5;Connect Timeout=3";
            DataTable vins = Table("Id", "CarVIN");
            vins.Rows.Add("0", "VIN009");

            for (int i = 0; i < 8; i++)
            {
                Assert.Equal(1, SQLHelper.ExecuteNonQuery("insert into TTempSaveVIN (CarVIN) values (@CarVIN)", new[] { new SqlParameter("@CarVIN", "VIN" + i) }, CommandType.Text));
                Assert.NotEmpty(SQLHelper.ExecuteDs("select CarVIN from TTempSaveVIN").Tables[0].Rows);
                SQLHelper.SqlBulkCopyInsert("TTempSaveVIN", vins);
            }

            // The count is eight parameterized inserts plus eight bulk-copied rows.
            Assert.Equal(16, Count("TTempSaveVIN"));
        }

        [Fact]
        public void AFailingStatement_ReachesTheCallerAsSqlException()
        {
            // Both the plain and the parameterized paths let SqlException reach the caller.
            Assert.Throws<SqlException>(() => SQLHelper.ExecuteNonQuery("insert into NoSuchTable (CarVIN) values ('VIN001')", CommandType.Text));
            Assert.Throws<SqlException>(() => SQLHelper.ExecuteQuery("select NoSuchColumn from TTempSaveVIN", new[] { new SqlParameter("@CarVIN", "VIN001") }, CommandType.Text));
        }

        /// <summary>
        /// Builds an empty DataTable whose columns all have the default type, string.
        /// </summary>
        internal static DataTable Table(params string[] columns)
        {
            DataTable dt = new DataTable();
            foreach (string c in columns)
                dt.Columns.Add(c);
            return dt;
        }

        internal static int Count(string table)
        {
            // The table name is joined into the SQL text, so callers pass a literal table name.
            return Convert.ToInt32(SQLHelper.ExecuteQuery("select count(*) from " + table, CommandType.Text).Rows[0][0]);
        }
    }
}
