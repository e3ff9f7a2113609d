// Example: measures ten made-up cars as the station's screens do, on SQL Server and on SQLite,
// and computes the process capability of one point and dimension.
// Usage: mono Example.exe "<SQL Server connection string>" <SQLite database file>
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DAL;

namespace Example
{
    internal static class Program
    {
        /// <summary>
        /// The readings stay as text because they go into the DataTable cells unchanged. Each one
        /// is parsed only to judge it against the tolerance.
        /// </summary>
        private static readonly string[] Values = { "0.12", "-0.05", "0.31", "0.08", "-0.22", "0.15", "0.02", "-0.11", "0.26", "0.04" };

        private static void Main(string[] args)
        {
            // The connection string is a static field, so it is set here before any database call.
            // args[0] is the SQL Server connection string and args[1] the SQLite file.
            SQLHelper.connStr = args[0];
            TMeasureMSSQLDAL sqlServer = new TMeasureMSSQLDAL();
            sqlServer.UpsertTolerance("SUV", "P1", "X", -0.5, 0.5, "example");
            // Rows[0] assumes the select finds the tolerance just upserted. With no row it throws.
            DataRow tolerance = sqlServer.SelectOneToleranceByCondition("SUV", "P1", "X").Rows[0];
            double lower = Convert.ToDouble(tolerance["TolLower"]), upper = Convert.ToDouble(tolerance["TolUpper"]);
            Console.WriteLine("SQL Server: tolerance of SUV P1 X is " + lower + " to " + upper);

            DateTime start = DateTime.Now;
            List<TMeasureResultModel> results = new List<TMeasureResultModel>();
            List<DataTable> measureData = new List<DataTable>();
            for (int i = 0; i < Values.Length; i++)
            {
                // Each ID joins EXAMPLE, the start time to the second and the index. For a start
                // at 14:30:05 this gives EXAMPLE1430050 to EXAMPLE1430059, so the ten IDs differ
                // within one run.
                string carId = "EXAMPLE" + start.ToString("HHmmss") + i;
                // The dates step one second per car, from start to start plus nine seconds.
                string date = start.AddSeconds(i).ToString("yyyy-MM-dd HH:mm:ss");
                // Only the upper limit is compared, against the absolute value, so the band is
                // treated as symmetric: with upper 0.5, -0.22 gives 0.22 and counts as good.
                bool good = Math.Abs(double.Parse(Values[i])) <= upper;
                // Each car has one measured item, so the counts are either 1 good or 1 no-good,
                // and FPY is 100% or 0%.
                results.Add(new TMeasureResultModel { CarID = carId, CarType = "SUV", SumMeasureItems = 1, GoodMeasureItems = good ? 1 : 0, NoGoodMeasureItems = good ? 0 : 1, RejectMeasureItems = 0, FPY = good ? "100%" : "0%", MeasureDate = date, Result = good ? 1 : 0, Remark = "" });
                DataTable dt = new DataTable();
                // Columns added by name only are string columns, so every cell, numbers included,
                // is stored as text.
                foreach (string column in new[] { "CarID", "CarType", "MeasPointName", "DimensionName", "NormalValue", "LowerTolVal", "UpperTolVal", "MeasureValue", "MeasureItemResult", "MeasureDate", "Remark" })
                    dt.Columns.Add(column);
                dt.Rows.Add(carId, "SUV", "P1", "X", "0", lower.ToString(), upper.ToString(), Values[i], good ? "OK" : "NG", date, "");
                measureData.Add(dt);
                sqlServer.InsertTMeasureResult(results[i]);
                sqlServer.InsertTMeasureDatabyDataTable(dt);
            }
            // The window runs from start to start plus ten seconds and so encloses every measure
            // date written above.
            string from = start.ToString("yyyy-MM-dd HH:mm:ss"), to = start.AddSeconds(Values.Length).ToString("yyyy-MM-dd HH:mm:ss");
            Print("SQL Server: results saved", sqlServer.SelectTMeasureResultByTime("EXAMPLE", from, to), "CarID", "Result");
            List<string> newest = sqlServer.SelectMeasureValuebyMeasureNameAndSize("P1", "X", Values.Length).Rows.Cast<DataRow>().Select(r => r["MeasureValue"].ToString()).ToList();
            Console.WriteLine("SQL Server: newest values of P1 X: " + string.Join(" ", newest));

            // Upper is passed before lower here. ToList gives each helper call its own copy of
            // newest.
            List<double> cp = CpCpkHelper.GetCpList(newest.ToList(), upper, lower);
            Console.WriteLine("Cp {0:F3}  CPU {1:F3}  CPL {2:F3}  Cpk {3:F3}", cp[0], cp[1], cp[2], cp[3]);
            List<double> pp = CpCpkHelper.GetPpList(newest.ToList(), upper, lower);
            Console.WriteLine("Pp {0:F3}  PPL {1:F3}  PPU {2:F3}  Ppk {3:F3}", pp[0], pp[1], pp[2], pp[3]);
            Dictionary<string, string> histogram = CpCpkHelper.GetHistogramData(newest.Select(double.Parse).ToList());
            Console.WriteLine("Histogram: " + string.Join("  ", histogram.Select(bin => bin.Key + ": " + bin.Value)));

            // Existence is checked before anything opens the file, because opening a SQLite
            // database creates it. The schema script runs only for a new file.
            bool created = !File.Exists(args[1]);
            SQLiteHelper.connStr = "Data Source=" + args[1];
            if (created)
                SQLiteHelper.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.SQLite.sql")));
            TMeasureSQLiteDAL sqlite = new TMeasureSQLiteDAL();
            // The same models and tables are written again, so both databases receive identical
            // rows.
            for (int i = 0; i < Values.Length; i++)
            {
                sqlite.InsertTMeasureResult(results[i]);
                sqlite.InsertTMeasureDatabyDataTable(measureData[i]);
            }
            Print("SQLite (" + args[1] + (created ? ", created" : "") + "): results saved", sqlite.SelectTMeasureResultByTime("EXAMPLE", from, to), "CarID", "Result");
            Print("SQLite: newest values of P1 X", sqlite.SelectMeasureValuebyMeasureNameAndSize("P1", "X", Values.Length), "MeasureValue");
        }

        private static void Print(string title, DataTable table, params string[] columns)
        {
            // Each row prints as its chosen columns joined by a slash, and rows are separated by a
            // space; a result row prints as EXAMPLE1430050/1, for instance.
            Console.WriteLine(title + ": " + string.Join(" ", table.Rows.Cast<DataRow>().Select(r => string.Join("/", columns.Select(c => r[c])))));
        }
    }
}
