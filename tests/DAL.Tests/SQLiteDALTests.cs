/*
 * Runs TMeasureSQLiteDAL against a new SQLite database file for each test. The file is built from
 * the schema script in the output folder and deleted afterwards. Tests cover result and measure
 * data, tolerances, maintenance station moves, and a VIN containing an apostrophe. Each test
 * writes its own rows, so every expected count comes from that test alone.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using DAL;
using Xunit;

namespace DAL.Tests
{
    public class SQLiteDALTests : IDisposable
    {
        private readonly TMeasureSQLiteDAL dal = new TMeasureSQLiteDAL();
        /// <summary>
        /// A GUID file name in the temp folder keeps each test's database apart.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");

        public SQLiteDALTests()
        {
            // a fresh database file from the shipped schema
            SQLiteHelper.connStr = "Data Source=" + file;
            // connStr must be set before the script runs, because every SQLiteHelper call uses the
            // static connection string.
            SQLiteHelper.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.SQLite.sql")));
        }

        public void Dispose()
        {
            // connStr still names the deleted file until the next constructor replaces it.
            File.Delete(file);
        }

        private static TMeasureResultModel Result(string carId, string date, int? result)
        {
            // These results set no CarType.
            return new TMeasureResultModel { CarID = carId, SumMeasureItems = 2, GoodMeasureItems = 2, NoGoodMeasureItems = 0, RejectMeasureItems = 0, FPY = "100%", MeasureDate = date, Result = result };
        }

        [Fact]
        public void Results_AreInsertedAndQueriedWithThePassLabel()
        {
            Assert.Equal(1, dal.InsertTMeasureResult(Result("VIN001", "2026-03-01 08:00:00", 1)));
            Assert.Equal(1, dal.InsertTMeasureResult(Result("VIN002", "2026-03-02 08:00:00", null)));
            // InsertTMeasureResultTest writes a third result row, which SelectAllTMeasureResult
            // counts.
            Assert.Equal(1, dal.InsertTMeasureResultTest());

            Assert.Equal(3, dal.SelectAllTMeasureResult().Rows.Count);
            // This is false because VIN001 has only one result row.
            Assert.False(dal.CheckVINExistInDB("VIN001"));
            DataTable byTime = dal.SelectTMeasureResultByTime("VIN", "2026-03-01 00:00:00", "2026-03-02 23:59:59");
            // Result 1 gets the first label and a null Result the second.
            Assert.Equal(new[] { "合格", "不合格" }, byTime.Rows.Cast<DataRow>().Select(r => r["Result"].ToString()));
        }

        [Fact]
        public void MeasureData_IsInsertedFromADataTableAndQueried()
        {
            DataTable dt = new DataTable();
            foreach (string c in new[] { "CarID", "MeasPointName", "DimensionName", "NormalValue", "LowerTolVal", "UpperTolVal", "MeasureValue", "MeasureDate", "MeasureItemResult", "Remark" })
                dt.Columns.Add(c);
            dt.Rows.Add("VIN001", "P1", "X", "0", "-1", "1", "0.2", "2026-03-01 08:00:00", "OK", "");
            dt.Rows.Add("VIN001", "P2", "Y", "0", "-1", "1", "1.5", "2026-03-01 08:00:00", "NG", "");
            dt.Rows.Add("VIN002", "P1", "X", "0", "-1", "1", "0.4", "2026-03-02 08:00:00", "OK", "");

            // Returns the number of rows written, 3, unlike SQLHelper.InsertMeasureDataToDB, which
            // returned 1 for two rows.
            Assert.Equal(3, dal.InsertTMeasureDatabyDataTable(dt));

            Assert.Equal(3, dal.SelectAllTMeasureData().Rows.Count);
            Assert.Equal(new[] { "P1", "P2" }, dal.SelectAllMeasPointName().Rows.Cast<DataRow>().Select(r => r[0].ToString()).OrderBy(s => s));
            // A size of 1 gives only the newest P1 value, VIN002's 0.4 from 2 March.
            Assert.Equal("0.4", dal.SelectMeasureValuebyMeasureNameAndSize("P1", "X", 1).Rows[0]["MeasureValue"]);
            Assert.Equal(2, dal.SelectTMeasureDataByCarIDAndTime("VIN001", "2026-03-01 00:00:00", "2026-03-01 23:59:59").Rows.Count);
            Assert.Equal("1.5", dal.SelectTMeasureDataByCarIDAndMPN("VIN001", "P2").Rows[0]["MeasureValue"]);
        }

        [Fact]
        public void Tolerances_AreInsertedSearchedUpdatedAndDeleted()
        {
            TToleranceModel ttm = new TToleranceModel { CarType = "SUV", MeasurePointName = "P1", DimensionName = "X", TolLower = -0.5, TolUpper = 0.5, CreateTime = "2026-03-01 08:00:00", Remark = "" };
            Assert.Equal(1, dal.InsertTTolerance(ttm));
            Assert.True(dal.CheckMeaPointNameExit("SUV", "P1", "X"));

            // Empty point and dimension filters match everything, and S matches SUV by part.
            ttm.Id = Convert.ToInt32(dal.SelectAllToleranceByCondition("S", "", "").Rows[0]["Id"]);
            ttm.TolUpper = 0.8;
            Assert.Equal(1, dal.UpdateTTolerance(ttm));
            Assert.Equal(0.8, dal.SelectOneToleranceByCondition("SUV", "P1", "X").Rows[0]["TolUpper"]);

            Assert.Equal(1, dal.DeleteOneTolerance(ttm.Id.ToString()));
            Assert.False(dal.CheckMeaPointNameExit("SUV", "P1", "X"));
        }

        [Fact]
        public void MaintenanceStations_MoveAPartFrom1To3()
        {
            dal.updateMaintenceInfo("CAR1", 1);

            string carId;
            // Each move returns 2 here and hands back the moved car id through the out parameter.
            Assert.Equal(2, dal.updateMaintence1To2(out carId));
            Assert.Equal("CAR1", carId);
            Assert.Equal(2, dal.updateMaintence2To3(out carId));
            Assert.Equal("CAR1", dal.SelectMaintenanceStation3VIN());

            dal.updateMaintenceInfoEmpty();
            Assert.Equal("empty", dal.SelectMaintenanceStation3VIN());
        }

        [Fact]
        public void MoveFromAnEmptyStation_ReturnsMinusOneAndChangesNothing()
        {
            dal.updateMaintenceInfo("CAR9", 3);

            string carId;
            // Station 2 is empty, so the move returns -1, sets carId to empty, and leaves station
            // 3 holding CAR9.
            Assert.Equal(-1, dal.updateMaintence2To3(out carId));
            Assert.Equal("empty", carId);
            Assert.Equal("CAR9", dal.SelectMaintenanceStation3VIN());
        }

        [Fact]
        public void QuotesInAVin_SurviveEscapeSql()
        {
            dal.InsertTMeasureResult(Result("O'VIN", "2026-03-01 08:00:00", 1));
            // A second row is written because a VIN with one result row gives false in
            // CheckVINExistInDB.
            dal.InsertTMeasureResult(Result("O'VIN", "2026-03-02 08:00:00", 1));

            Assert.True(dal.CheckVINExistInDB("O'VIN"));
            // The apostrophe stays intact in the stored CarID and in the partial car id match.
            Assert.Equal("O'VIN", dal.SelectTMeasureResultByTime("O'VIN", "2026-03-01 00:00:00", "2026-03-02 23:59:59").Rows[0]["CarID"]);
        }
    }
}
