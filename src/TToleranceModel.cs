/*
 * Holds one TTolerance row: numeric lower and upper limits for a car type, measurement point and
 * dimension, plus a remark and creation time as text.
 */
using System;

namespace DAL
{
    public class TToleranceModel
    {
        public int? Id { get; set; }
        public String CarType { get; set; }
        public String MeasurePointName { get; set; }
        public String DimensionName { get; set; }
        public Double TolLower { get; set; }
        public Double TolUpper { get; set; }
        public String Remark { get; set; }
        public String CreateTime { get; set; }

    }
}
