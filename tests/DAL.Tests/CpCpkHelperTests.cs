/*
 * Checks the capability helpers against ten hand-worked values. GetCpList and GetPpList take the
 * values, then USL, then LSL, and each returns four indices. GetHistogramData sorts values into
 * labelled bins and gives each count as a string.
 */
using System.Collections.Generic;
using System.Linq;
using DAL;
using Xunit;

namespace DAL.Tests
{
    public class CpCpkHelperTests
    {
        // Two subgroups of five: ranges 4 and 4, mean 3.5
        private static List<string> TwoSubgroups()
        {
            return new List<string> { "1", "2", "3", "4", "5", "2", "3", "4", "5", "6" };
        }

        [Fact]
        public void GetCpList_UsesMeanRangeOverD2()
        {
            List<double> cp = CpCpkHelper.GetCpList(TwoSubgroups(), 10, 0);

            // The mean range of 4 over the subgroup-of-five constant 2.326 gives sigma ≈ 1.720.
            // The list holds Cp, then (10 - 3.5)/3σ, then (3.5 - 0)/3σ, then the smaller of those
            // two as Cpk.
            double sigma = 4 / 2.326;
            Assert.Equal(10 / (6 * sigma), cp[0], 9);
            Assert.Equal(6.5 / (3 * sigma), cp[1], 9);
            Assert.Equal(3.5 / (3 * sigma), cp[2], 9);
            Assert.Equal(cp[2], cp[3]);
        }

        [Fact]
        public void GetPpList_UsesSampleSigma()
        {
            List<double> pp = CpCpkHelper.GetPpList(TwoSubgroups(), 10, 0);

            // This is the sample deviation with n - 1: squared deviations from 3.5 sum to 22.5,
            // 22.5 / 9 = 2.5, and √2.5 ≈ 1.581. The lower-side index comes second and the
            // upper-side third, the reverse of GetCpList.
            double sigma = 1.5811388300841898;
            Assert.Equal(10 / (6 * sigma), pp[0], 9);
            Assert.Equal(3.5 / (3 * sigma), pp[1], 9);
            Assert.Equal(6.5 / (3 * sigma), pp[2], 9);
            Assert.Equal(pp[1], pp[3]);
        }

        [Fact]
        public void GetHistogramData_CountsSqrtNBins()
        {
            List<double> values = TwoSubgroups().Select(double.Parse).ToList();

            Dictionary<string, string> hist = CpCpkHelper.GetHistogramData(values);

            // Ten values give three bins, each about 5/3 wide from 1 to 6, holding {1,2,2},
            // {3,3,4,4} and {5,5,6}.
            Assert.Equal(new[] { "3", "4", "3" }, hist.Values);
            Assert.StartsWith("1-", hist.Keys.First());
        }

        [Fact]
        public void Cpk_TakesTheNearerLimit()
        {
            // mean 3.5 lies nearer the upper limit 5 than the lower limit 0
            List<double> cp = CpCpkHelper.GetCpList(TwoSubgroups(), 5, 0);

            // With USL 5 the upper index is 1.5/3σ against 3.5/3σ, so Cpk takes the upper one.
            Assert.True(cp[1] < cp[2]);
            Assert.Equal(cp[1], cp[3]);
        }

        [Fact]
        public void TrailingValuesThatDoNotFillASubgroup_AreDropped()
        {
            List<string> data = TwoSubgroups();
            data.AddRange(new[] { "100", "-100" });

            List<double> pp = CpCpkHelper.GetPpList(data, 10, 0);

            // Only full subgroups of five are used, and the call trims the caller's list in place,
            // from twelve values to ten.
            Assert.Equal(10, data.Count);
            Assert.Equal(CpCpkHelper.GetPpList(TwoSubgroups(), 10, 0), pp);
        }

        [Fact]
        public void GetHistogramData_AllValuesEqual_GivesOneBin()
        {
            Dictionary<string, string> hist = CpCpkHelper.GetHistogramData(new List<double> { 2, 2, 2, 2 });

            Assert.Single(hist);
            Assert.Equal("4", hist["2-2"]);
        }
    }
}
