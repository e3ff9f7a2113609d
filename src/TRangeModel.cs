/*
 * Data holder for a named range of a car type, with its point, lower and upper limits, remark and
 * creation time.
 */
namespace DAL
{
    public class TRangeModel
    {
        public int? Id { get; set; }
        public string CarType { get; set; }
        public string RangeName { get; set; }
        public string RangePoint { get; set; }
        public double RangeLower { get; set; }
        public double RangeUpper { get; set; }
        public string Remark { get; set; }
        public string CreateTime { get; set; }
    }
}
