/*
 * Measures arcing time on the selected current channel. Calculate builds a band of mean ± (Max −
 * Min) × Tolerance and scans backward from the last sample for the final sample outside that band.
 * It converts that sample's 1-based position into seconds with HResolution. The value is formatted
 * into MathResult, or a dash placeholder is written when no sample leaves the band.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Statistics;


namespace MelviRix.LVDShortMath
{
    class CalcArchingTime : LVDShortMathBase
    {
        /// <summary>
        /// ToleranceEnable is true here because Tolerance sets the width of the band used by
        /// Calculate.
        /// </summary>
        public CalcArchingTime()
        {
            this.Title = "燃弧时间";
            this.MathName = "燃弧时间";
            this.MathResult = "";
            this.MathComment = "运算指定波形指定数据段的燃弧时间，并给出读数结果。";
            this.MathUnit = "s";
            this.AllData = false;
            this.VoltCh01Index = 0;
            this.VoltCh02Index = -1;
            this.VoltCh03Index = -1;
            this.CurrentCh01Index = 3;
            this.CurrentCh02Index = -1;
            this.CurrentCh03Index = -1;
            this.Tolerance = 0.05;
            this.VoltCh01IndexEnable = true;
            this.VoltCh02IndexEnable = false;
            this.VoltCh03IndexEnable = false;
            this.CurrentCh01IndexEnable = true;
            this.CurrentCh02IndexEnable = false;
            this.CurrentCh03IndexEnable = false;
            this.ToleranceEnable = true;
        }
        public override bool Calculate(List<List<double>> datas, List<string> units, double HResolution, double TrigerTime = 0, double Hoffset = 0)
        {
            bool result = false;
            int ch = GetMathCurrentCh();
            double resultValue = 0;
            try
            {
                if (ch >= 0 && ch < datas.Count)
                {
                    List<double> data = datas[ch];
                    double Mean = data.Mean();
                    double Max = data.Maximum();
                    double Min = data.Minimum();
                    // Example: mean 0, max 10, min −10 and Tolerance 0.05 give a band of ±1, so
                    // samples above 1 or below −1 count as outside.
                    double uplimit = Mean + (Max - Min) * this.Tolerance;
                    double lowlimit = Mean - (Max - Min) * this.Tolerance;

                    bool find = false;
                    // index counts down from data.Count, so data[index − 1] walks from the last
                    // sample toward the first and arch_end_index holds a 1-based position. The
                    // loop stops at the first out-of-band sample it meets, which is the last such
                    // sample in time.
                    int index = data.Count;
                    int arch_end_index = 0;
                    while (!find && index > 0)
                    {
                        if (data[index - 1] > uplimit|| data[index - 1] < lowlimit)
                        {
                            arch_end_index = index;
                            find = true;
                        }
                        else
                        {
                            arch_end_index = 0;
                            find = false;
                        }
                        index--;
                    }

                    // Example: if the last out-of-band sample sits at index 249 and HResolution is
                    // 10 µs, arch_end_index is 250 and the result is 2.5 ms. A flat trace (Max
                    // equal to Min) collapses the band onto the mean, so no sample is strictly
                    // outside it and the reading fails. An empty list also ends as a failed
                    // reading.
                    if (arch_end_index > 0)
                    {
                        resultValue = arch_end_index * HResolution;
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                Console.WriteLine(ex.Message);
            }

            if (result)
            {
                if (this.MathUnit != "")
                {
                    this.MathResult = ConvertValueWithUnit(resultValue, this.MathUnit);
                }
                else
                {
                    // Reached only if MathUnit has been cleared; the default is s.
                    this.MathResult = ConvertValueWithUnit(resultValue, units[ch]);
                }
            }
            else
            {
                if (this.MathUnit != "")
                {
                    this.MathResult = "- " + this.MathUnit;
                }
                else
                {
                    this.MathResult = "- " + units[ch];
                }
            }
            return result;
        }
    }
}
