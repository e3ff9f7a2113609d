/*
 * Holds one per-car summary row of TMeasureResult: total, good, not-good and reject item counts,
 * FPY as text, the date, and an integer Result that reads back as the first label only when it
 * equals 1.
 */
using System;

namespace DAL
{
    public class TMeasureResultModel
    {
        public int? Id { get; set; }
        public String CarID { get; set; }
        public String CarType { get; set; }
        public int? SumMeasureItems { get; set; }
        public int? GoodMeasureItems { get; set; }
        public int? NoGoodMeasureItems { get; set; }
        public int? RejectMeasureItems { get; set; }
        public String FPY { get; set; }
        public String MeasureDate { get; set; }
        public int? Result { get; set; }
        public String Remark { get; set; }
    }
}
