/*
 * Runs TMeasureMSSQLDAL against a SQL Server database that the base class starts fresh for each
 * test, so rows written in one test never reach another. Most tests seed rows through SaveCar,
 * which writes a result row and then its measure rows. They read the data back through the queries
 * for the home page, the query screen, maintenance stations, tolerances, ranges, upload logs and
 * the station log. Many assertions pin down partial matching, ordering and the fixed strings
 * returned when nothing is found.
 */
using System;
using System.Data;
using System.Linq;
using DAL;
using Xunit;

namespace DAL.Tests
{
    public class MSSQLDALTests : SqlServerStandIn
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own DAL object.
        /// </summary>
        private readonly TMeasureMSSQLDAL dal = new TMeasureMSSQLDAL();

        /// <summary>
        /// Writes one result row, then one measure row per name/value pair in pointValues (name,
        /// value, name, value, ...). Each measure row has dimension X, nominal 0 and tolerance -1
        /// to 1; with no pairs, only the result row is written.
        /// </summary>
        private void SaveCar(string carId, string date, int? result, params string[] pointValues)
        {
            dal.InsertTMeasureResult(new TMeasureResultModel { CarID = carId, CarType = "SUV", SumMeasureItems = 1, GoodMeasureItems = 1, NoGoodMeasureItems = 0, RejectMeasureItems = 0, FPY = "100%", MeasureDate = date, Result = result, Remark = "" });
            DataTable dt = SQLHelperTests.Table("CarID", "CarType", "MeasPointName", "DimensionName", "NormalValue", "LowerTolVal", "UpperTolVal", "MeasureValue", "MeasureItemResult", "MeasureDate", "Remark");
            // Typing the column as DateTime makes each row's date string get parsed into a
            // DateTime before the rows are inserted.
            dt.Columns["MeasureDate"].DataType = typeof(DateTime);
            for (int i = 0; i < pointValues.Length; i += 2)
                dt.Rows.Add(carId, "SUV", pointValues[i], "X", "0", "-1", "1", pointValues[i + 1], "OK", date, "");
            dal.InsertTMeasureDatabyDataTable(dt);
        }

        [Fact]
        public void HomePage_ReadsResultsAndMeasureData()
        {
            // Seven cars one day apart, then a second run of VIN007 an hour later that adds point
            // P2, give eight result rows with VIN007 counted twice.
            for (int i = 1; i <= 7; i++)
                SaveCar("VIN00" + i, "2026-03-0" + i + " 08:00:00", 1, "P1", "0." + i);
            SaveCar("VIN007", "2026-03-07 09:00:00", 1, "P2", "0.9");

            Assert.Equal(8, dal.SelectTMeasureResultCount());
            // Newest first, the rows are VIN007 09:00, VIN007 08:00, VIN006, VIN005, VIN004,
            // VIN003, so the sixth is VIN003.
            Assert.Equal("VIN003", dal.SelectNo6MeasureResult());
            Assert.Equal("VIN007", dal.SelectNewestTMeasureResult().Rows.Cast<DataRow>().Single()["CarID"]);
            Assert.Equal(2, dal.SelectTMeasureDataByVIN("VIN007").Rows.Count);
            Assert.Equal("0.9", dal.SelectOneMeasureValueByCondition("VIN007", "P2", "X"));
            // This is true for VIN007, which has two result rows, and false for VIN001, which has
            // only one.
            Assert.True(dal.CheckVINExistInDB("VIN007"));
            Assert.False(dal.CheckVINExistInDB("VIN001"));
            Assert.Equal("SUV", dal.SelectCarTypeByVIN("VIN001"));
            // The two newest P1 values come newest first: VIN007's 0.7, then VIN006's 0.6.
            Assert.Equal(new[] { "0.7", "0.6" }, dal.SelectMeasureValuebyMeasureNameAndSize("P1", "X", 2).Rows.Cast<DataRow>().Select(r => r["MeasureValue"]));
            Assert.Equal(new[] { "P1", "P2" }, dal.SelectAllMeasPointName().Rows.Cast<DataRow>().Select(r => r[0].ToString()).OrderBy(s => s));
        }

        [Fact]
        public void Sentinels_StandForWhatIsNotThere()
        {
            // Each lookup that finds no row returns a fixed string rather than null.
            Assert.Equal("NoFind", dal.SelectOneMeasureValueByCondition("VIN404", "P1"));
            Assert.Equal("unknown", dal.SelectCarTypeByVIN("VIN404"));
            Assert.Equal("NoFind", dal.SelectVINByCSVVIN("404"));
            Assert.Equal("empty", dal.SelectMaintenanceStationVINbyStationNo(4));
        }

        [Fact]
        public void QueryScreen_FiltersByCarTimeAndPoint()
        {
            SaveCar("VIN001", "2026-03-01 08:00:00", 1, "P1", "0.1", "Q2", "0.2");
            SaveCar("VIN002", "2026-03-05 08:00:00", 1, "P1", "0.3");

            // Car id matches by part, since "VIN" fits both cars, and the end time is inclusive.
            // VIN001's two rows at exactly 08:00 are returned, while VIN002 on 5 March is left
            // out.
            Assert.Equal(2, dal.SelectTMeasureDataByCarIDAndTime("VIN", "2026-03-01 00:00:00", "2026-03-01 08:00:00").Rows.Count);
            // The point name match is case-sensitive here, so q2 finds nothing while Q2 finds
            // VIN001's row.
            Assert.Empty(dal.SelectTMeasureDataByCarIDAndMPN("001", "q2").Rows);
            Assert.Equal("0.2", dal.SelectTMeasureDataByCarIDAndMPN("001", "Q2").Rows.Cast<DataRow>().Single()["MeasureValue"]);
            // Each matching point name comes back once: P1 occurs on both cars yet gives a single
            // row, and Q2 does not match P.
            Assert.Equal("P1", dal.SelectMeasureItems("VIN", "P").Rows.Cast<DataRow>().Single()["MeasPointName"]);
            Assert.Equal(2, dal.SelectAllTMeasureResult().Rows.Count);
            // An empty car id filter matches every car, so the time range alone picks VIN002.
            Assert.Equal("VIN002", dal.SelectTMeasureResultByTime("", "2026-03-05 00:00:00", "2026-03-06 00:00:00").Rows.Cast<DataRow>().Single()["CarID"]);
        }

        [Fact]
        public void PassLabel_IsGivenForResult1Only_AndUnsetCountsStayNull()
        {
            SaveCar("VIN001", "2026-03-01 08:00:00", 1);
            // VIN002 leaves Result and the item counts unset, and the insert still reports one
            // row.
            Assert.Equal(1, dal.InsertTMeasureResult(new TMeasureResultModel { CarID = "VIN002", CarType = "SUV", FPY = "", MeasureDate = "2026-03-01 09:00:00", Remark = "" }));

            DataTable results = dal.SelectTMeasureResultByTime("VIN", "2026-03-01 00:00:00", "2026-03-02 00:00:00");

            // Result 1 gets the first label and the unset Result the second; the unset count is
            // stored as NULL.
            Assert.Equal(new[] { "合格", "不合格" }, results.Rows.Cast<DataRow>().Select(r => r["Result"]));
            Assert.Equal(DBNull.Value, results.Rows[1]["SumMeasureItems"]);
        }

        [Fact]
        public void Maintenance_SetsReadsAndClearsStations()
        {
            // Each station write, and the clear below, reports one affected row.
            Assert.Equal(1, dal.updateMaintenceInfo("CAR1", 2));
            Assert.Equal(1, dal.updateMaintenceInfo("CAR7", 7));
            Assert.Equal("CAR1", dal.SelectMaintenanceStationVINbyStationNo(2));
            Assert.Equal("CAR7", dal.SelectMaintenanceStation7VIN());

            Assert.Equal(1, dal.updateMaintenceInfoEmpty());
            Assert.Equal("empty", dal.SelectMaintenanceStationVINbyStationNo(7));
        }

        [Fact]
        public void StationNumberOutside1To7_WritesStation1AndReadsEmpty()
        {
            // Station number 9 is written to station 1, and reading station 9 gives empty.
            dal.updateMaintenceInfo("CAR9", 9);

            Assert.Equal("CAR9", dal.SelectMaintenanceStationVINbyStationNo(1));
            Assert.Equal("empty", dal.SelectMaintenanceStationVINbyStationNo(9));
        }

        [Fact]
        public void Tolerances_AreSearchedReadInsertedUpdatedAndDeleted()
        {
            TToleranceModel ttm = new TToleranceModel { CarType = "SUV", MeasurePointName = "P1", DimensionName = "X", TolLower = -0.5, TolUpper = 0.5, CreateTime = "2026-03-01 08:00:00", Remark = "" };
            Assert.Equal(1, dal.InsertTTolerance(ttm));
            Assert.True(dal.CheckMeaPointNameExit("SUV", "P1", "X"));

            // The filters match by part: S matches SUV, 1 matches P1, and an empty dimension
            // matches all. The new row's Id is read back because update and delete need it.
            ttm.Id = Convert.ToInt32(dal.SelectAllToleranceByCondition("S", "1", "").Rows[0]["Id"]);
            ttm.TolUpper = 0.8;
            Assert.Equal(1, dal.UpdateTTolerance(ttm));
            // TolUpper comes back as a double, so 0.8 compares exactly.
            Assert.Equal(0.8, dal.SelectOneToleranceByCondition("SUV", "P1", "X").Rows[0]["TolUpper"]);

            Assert.Equal(1, dal.DeleteOneTolerance(ttm.Id.ToString()));
            Assert.False(dal.CheckMeaPointNameExit("SUV", "P1", "X"));
        }

        [Fact]
        public void UpsertTolerance_InsertsOnceThenUpdatesTheRow()
        {
            // The first call inserts the row and accepts a null remark. The second finds the same
            // car type, point and dimension and updates the limits and remark, leaving a single
            // row.
            Assert.Equal(1, dal.UpsertTolerance("SUV", "P1", "X", -0.5, 0.5, null));
            Assert.Equal(1, dal.UpsertTolerance("SUV", "P1", "X", -0.7, 0.7, "wider"));

            DataTable rows = dal.SelectAllToleranceByCondition("SUV", "P1", "X");
            Assert.Equal(0.7, rows.Rows.Cast<DataRow>().Single()["TolUpper"]);
            Assert.Equal("wider", rows.Rows[0]["Remark"]);
        }

        [Fact]
        public void Ranges_AndRangeData_AreKept()
        {
            TRangeModel range = new TRangeModel { CarType = "SUV", RangeName = "R1", RangePoint = "P1", RangeLower = 1, RangeUpper = 2, CreateTime = "2026-03-01 08:00:00", Remark = "" };
            Assert.Equal(1, dal.InsertNewRange(range));
            // Range names match without regard to case, so suv and r1 find SUV and R1.
            Assert.True(dal.CheckRangeNameExit("suv", "r1"));
            range.Id = Convert.ToInt32(dal.SelectAllRangeByCondition("SUV", "R").Rows[0]["Id"]);
            range.RangeUpper = 3;
            Assert.Equal(1, dal.UpdateTRange(range));
            Assert.Equal(3.0, dal.SelectRangeByCarType("SUV").Rows[0]["RangeUpper"]);

            // Every column is a string column; RangeLowUpp carries both range limits as text.
            DataTable data = SQLHelperTests.Table("CarID", "RangeName", "RangeValue", "RangeLowUpp", "Result", "CreateTime", "Remark");
            data.Rows.Add("VIN001", "R1", "1.5", "1~3", "1", "2026-03-01 08:00:00", "");
            Assert.Equal(1, dal.InsertTRangeDatabyDataTable(data));
            Assert.Equal("1.5", dal.SelectRangeDatabyCarID("VIN001").Rows[0]["RangeValue"]);
            Assert.Equal(1, dal.DeleteRangeData("VIN001"));

            Assert.Equal(1, dal.DeleteOneRange(range.Id.ToString()));
            Assert.False(dal.CheckRangeNameExit("SUV", "R1"));
        }

        [Fact]
        public void SingleCar_SavesTheVinAndItsResult()
        {
            Assert.Equal(1, dal.InsertVIN("LSV1234567890ABCD"));
            // The full VIN is found from a fragment, here its last eight characters; once the VIN
            // is deleted, the same lookup gives NoFind.
            Assert.Equal("LSV1234567890ABCD", dal.SelectVINByCSVVIN("7890ABCD"));
            Assert.Equal(1, dal.DeleteOneTTempVIN("LSV1234567890ABCD"));
            Assert.Equal("NoFind", dal.SelectVINByCSVVIN("7890ABCD"));

            // Returns 0 while the VIN has no result row and 1 after SaveCar writes one.
            Assert.Equal(0, dal.CheckMRVINExistOrNotByVIN("LSV1234567890ABCD"));
            SaveCar("LSV1234567890ABCD", "2026-03-01 08:00:00", 1, "P1", "0.1");
            Assert.Equal(1, dal.CheckMRVINExistOrNotByVIN("LSV1234567890ABCD"));
            Assert.Equal("0.1", dal.SelectOneMeasureValueByCondition("LSV1234567890ABCD", "P1", "X"));
        }

        [Fact]
        public void UploadLogs_AreWrittenListedAndMarked()
        {
            // The third argument records whether the log was uploaded, so only VIN001, stored as
            // not uploaded, is pending.
            Assert.Equal(1, dal.InsertIOTUploadLog("VIN001", "{\"fpy\":\"100%\"}", false, "100%"));
            Assert.Equal(1, dal.InsertIOTUploadLog("VIN002", "{}", true, "90%"));
            Assert.Equal(1, dal.InsertCsvReportUploadLog("VIN001", "/reports/VIN001.csv", "/backup/VIN001.csv", true));

            DataRow pending = dal.SelectUnuploadedIOTLogs().Rows.Cast<DataRow>().Single();
            Assert.Equal("VIN001", pending["CarID"]);
            // Marking the pending row uploaded by its Id empties the pending list.
            Assert.Equal(1, dal.UpdateIOTUploadStatus(Convert.ToInt32(pending["Id"]), true));
            Assert.Empty(dal.SelectUnuploadedIOTLogs().Rows);
            Assert.Equal(1, SQLHelperTests.Count("CsvReportUploadLog"));
        }

        [Fact]
        public void PlcStationLog_FollowsTheCarThroughTheStation()
        {
            DateTime arrive = new DateTime(2026, 3, 1, 8, 0, 0);
            // The arrive log is created once per VIN, and the later updates find that row by VIN.
            Assert.Equal(0, dal.ExistsArriveLog("VIN001"));
            Assert.Equal(1, dal.InsertArriveLog("VIN001", arrive));
            Assert.Equal(1, dal.ExistsArriveLog("VIN001"));
            Assert.Equal(1, dal.UpdateStartMeasureTime("VIN001", arrive.AddMinutes(1)));
            Assert.Equal(1, dal.UpdateLeaveTime("VIN001", arrive.AddMinutes(5)));
            Assert.Equal(1, dal.UpdateMeasureStatus("VIN001", "已上传"));

            // The table is read directly so that LeaveTime comes back as a DateTime equal to the
            // arrival time plus five minutes.
            DataRow log = SQLHelper.ExecuteQuery("select * from PlcCarStationLog", CommandType.Text).Rows[0];
            Assert.Equal(arrive.AddMinutes(5), log["LeaveTime"]);
            Assert.Equal("已上传", log["MeasureStatus"]);
        }
    }
}
