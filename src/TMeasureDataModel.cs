/*
 * Holds one measured dimension at one measurement point of a car, all as text: nominal value,
 * tolerance bounds, measured value, item result and date. Its names match the TMeasureData insert
 * parameters.
 */
using System;

namespace DAL
{
    public class TMeasureDataModel
    {
        public int? Id { get; set; }
        public String CarID { get; set; }
        public String CarType { get; set; }
        public String MeasPointName { get; set; }
        public String DimensionName { get; set; }
        public String MeasureValue { get; set; }
        public string MeasureItemResult { get; set; }
        public string NormalValue { get; set; }
        public string MeasureDate { get; set; }
        public string LowerTolVal { get; set; }
        public string UpperTolVal { get; set; }
        public string Remark { get; set; }

    }
}
