/*
 * Process capability helpers over measurement readings given as numeric strings. GetCpList
 * estimates sigma from the mean subgroup range divided by d2, while GetPpList uses the overall
 * sample standard deviation. Both first drop trailing readings that do not fill a whole subgroup
 * of SubGroup items, and they trim the caller's list in place. The coefficient properties hold the
 * table values for subgroups of 5, matching the default SubGroup. GetHistogramData works
 * separately, binning already parsed doubles into labelled intervals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DAL
{
    public static class CpCpkHelper
    {
        /// <summary>
        /// 每组抽样个数
        /// </summary>
        public static int SubGroup { get; set; } = 5;
        /// <summary>
        /// d2，和SubGroup 相关。平均极差/d2=σ 5个一组：2.326
        /// </summary>
        public static double d2 { get; set; } = 2.326;
        /// <summary>
        /// D4，和SubGroup 相关。 5个一组：2.114
        /// </summary>
        public static double D4 { get; set; } = 2.114;
        /// <summary>
        /// A2，和SubGroup 相关。 5个一组：0.577
        /// </summary>
        public static double A2 { get; set; } = 0.577;
        /// <summary>
        /// D3，和SubGroup 相关。 5个一组：0
        /// </summary>
        public static double D3 { get; set; } = 0;
        /// <summary>
        /// B3，和SubGroup 相关。 5个一组：0
        /// </summary>
        public static double B3 { get; set; } = 0;
        /// <summary>
        /// B4，和SubGroup 相关。 5个一组：1.964
        /// </summary>
        public static double B4 { get; set; } = 1.964;
        public static double GetAverage(List<string> data)
        {

            // double.Parse uses the current culture and throws FormatException on a non-numeric
            // entry; an empty list gives 0/0, which is NaN.
            var values = data.Select(double.Parse).ToList();
            double sum = values.Sum();
            double average = sum / values.Count;
            return average;
        }
        public static double GetSigma(List<string> data)
        {
            var values = data.Select(double.Parse).ToList();
            double average = values.Average();
            double sum = values.Sum(x => Math.Pow(x - average, 2));
            // Sample standard deviation with n-1 in the denominator; a single value gives 0/0 =
            // NaN.
            double sigma = Math.Sqrt(sum / (values.Count - 1));
            return sigma;
        }
        public static List<double> GetR_S_(List<string> data)
        {
            // Trims the caller's list itself: 12 readings with SubGroup 5 give v = 2, leaving 10
            // readings in two subgroups.
            int v = data.Count() % SubGroup;
            data.RemoveRange(data.Count() - v, v);


            var values = data.Select(double.Parse).ToList();
            var R_list = new List<double>();
            var sigma_list = new List<double>();
            var R_S_list = new List<double>();
            // With fewer readings than SubGroup no subgroup forms, the loop never runs, and the
            // Average calls below throw on the empty lists.
            for (int i = 0; i <= values.Count() / SubGroup - 1; i++)
            {
                var value = values.GetRange(SubGroup * i, SubGroup);
                R_list.Add(value.Max() - value.Min());
                sigma_list.Add(GetSigma(data.GetRange(SubGroup * i, SubGroup)));
            }
            // Index 0 is the mean range and index 1 the mean subgroup standard deviation.
            R_S_list.Add(R_list.Average());
            R_S_list.Add(sigma_list.Average());

            return R_S_list;
        }
        public static List<double> GetCpList(List<string> data, double USL, double LSL)
        {
            var R_S_list = GetR_S_(data);
            double R_average = R_S_list[0];
            // Example: a mean range of 2.326 gives sigma 1; with USL 10, LSL 4 and mean 8, Cp = 1,
            // CPU ≈ 0.67, CPL ≈ 1.33, so Cpk ≈ 0.67.
            double sigma = R_average / d2;
            double Cp = (USL - LSL) / (6 * sigma);
            // data was already trimmed by GetR_S_, so this mean covers the same readings as the
            // ranges.
            double avg = GetAverage(data);
            double CPU = ((USL - avg) / (3 * sigma));
            double CPL = ((avg - LSL) / (3 * sigma));
            double Cpk = Math.Min(CPU, CPL);
            return new List<double>() { Cp, CPU, CPL, Cpk };
        }
        public static List<double> GetPpList(List<string> data, double USL, double LSL)
        {

            int v = data.Count() % SubGroup;
            data.RemoveRange(data.Count() - v, v);
            double sigma = GetSigma(data);
            double avg = GetAverage(data);
            double Pp = (USL - LSL) / (6 * sigma);
            double PPU = ((USL - avg) / (3 * sigma));
            double PPL = ((avg - LSL) / (3 * sigma));
            double Ppk = Math.Min(PPL, PPU);
            // The order is Pp, PPL, PPU, Ppk, with lower before upper, unlike GetCpList.
            return new List<double>() { Pp, PPL, PPU, Ppk };
        }
        /// <summary>
        /// 获取直方图数据，组数N的确定采用(1) N = (原始数据个数)o.5，若有小数则舍去取整数。
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetHistogramData(List<double> data)
        {
            if (data.Count == 0)
                return new Dictionary<string, string>();

            // Integer part of the square root, e.g. 10 values give 3 bins, and 1 to 3 values give
            // 1 bin.
            int range_count = (int)Math.Sqrt(data.Count());
            double range_interval = (data.Max() - data.Min()) / range_count;
            List<int> range_count_list = new List<int>();
            for (int i = 0; i <= range_count - 1; i++)
            {

                range_count_list.Add(0);
            }

            for (int i = 0; i <= data.Count() - 1; i++)
            {
                // When all values are equal the width is zero, so every value is counted in bin 0
                // instead of dividing by zero.
                if (range_interval == 0)
                {
                    range_count_list[0] = range_count_list[0] + 1;
                }
                else
                {
                    int v = (int)Math.Floor((data[i] - data.Min()) / range_interval);
                    // The maximum lands at index range_count and is folded into the last bin: min
                    // 1, max 4, 3 bins, width 1, value 4 gives 3, counted in bin 2.
                    if (v == range_count)
                    {
                        v -= 1;
                    }

                    range_count_list[v] = range_count_list[v] + 1;
                }

            }


            var histogram_range = new List<string>();
            if (range_interval == 0)
            {
                var v = data.Min().ToString() + "-" + data.Min().ToString();
                histogram_range.Add(v);
            }
            else
            {  //通常情况下
                for (int i = 0; i <= range_count - 1; i++)
                {
                    // Labels take the form "lower-upper" from double.ToString, and the counts are
                    // later stored as strings under them.
                    var v = (i * range_interval + data.Min()).ToString() + "-" + ((i + 1) * range_interval + data.Min()).ToString();
                    histogram_range.Add(v);
                }
            }

            var histogram_range_count = new Dictionary<string, string>();//区间“xx~xx:xx”对应“次数：cccc”
            if (range_interval == 0)
            {
                histogram_range_count.Add(histogram_range[0], range_count_list[0].ToString());
            }
            else
            {
                for (int i = 0; i <= range_count - 1; i++)
                {
                    histogram_range_count.Add(histogram_range[i], range_count_list[i].ToString());
                }
            }


            return histogram_range_count;
        }
    }
}
