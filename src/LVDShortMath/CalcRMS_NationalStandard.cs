/*
 * Estimates the RMS of a current channel whose amplitude changes over the record by following the
 * positive peak of each cycle rather than squaring every sample. Calculate first finds where the
 * waveform crosses a band of mean ± (Max − Min) × Tolerance. It then uses the stretch between the
 * first downward crossing and the last upward crossing to recentre the band, splits the trace into
 * positive lobes, and takes each lobe's peak value and position. A cubic least-squares fit through
 * those peaks, from CustomArithmetic, gives the peak envelope. Simpson's rule averages the squared
 * envelope divided by √2 over its span, and the square root of that average is written to
 * MathResult in amperes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Statistics;

namespace MelviRix.LVDShortMath
{
    class CalcStableCurrentRMS_NationalStandard : LVDShortMathBase
    {
        public CalcStableCurrentRMS_NationalStandard()
        {
            this.Title = "电流有效值(国标)";
            this.MathName = "电流有效值(国标)";
            this.MathResult = "";
            this.MathComment = "运算指定波形指定数据段的电流有效值(国标)，并给出读数结果。";
            this.MathUnit = "A";
            this.AllData = false;
            this.VoltCh01Index = -1;
            this.VoltCh02Index = -1;
            this.VoltCh03Index = -1;
            this.CurrentCh01Index = 3;
            this.CurrentCh02Index = -1;
            this.CurrentCh03Index = -1;
            this.Tolerance = 0.05;
            this.VoltCh01IndexEnable = false;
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
                    #region Prepare parameters
                    double Mean = data.Mean();
                    double Max = data.Maximum();
                    double Min = data.Minimum();
                    // Example: Max 100, Min −80, mean 2 and Tolerance 0.05 give a band from −7 to
                    // 11.
                    double uplimit = Mean + (Max - Min) * Tolerance;
                    double lowlimit = Mean - (Max - Min) * Tolerance;
                    int index = 0;
                    List<int> Stable_timing_List_start = new List<int>();
                    List<int> Stable_timing_List_end = new List<int>();
                    List<int> Stable_timing_List_start1 = new List<int>();
                    List<int> Stable_timing_List_end1 = new List<int>();

                    #endregion

                    // Forward pass: each round records in start the first index at or above
                    // uplimit, then in end the first later index at or below lowlimit. The lists
                    // therefore hold alternating rising and falling crossings, and a final entry
                    // equal to data.Count marks running off the end.
                    while (index < data.Count)
                    {
                        while (index < data.Count && data[index] < uplimit) index++;
                        Stable_timing_List_start.Add(index);
                        while (index < data.Count && data[index] > lowlimit) index++;
                        Stable_timing_List_end.Add(index);
                    }
                    // Backward pass from the last sample: end1 gets the last index at or below
                    // lowlimit, and start1 gets the last index at or above uplimit before it. This
                    // repeats toward the start, with −1 marking running off the front.
                    index = data.Count - 1;
                    while (index >= 0)
                    {
                        while (index >= 0 && data[index] > lowlimit) index--;
                        Stable_timing_List_end1.Add(index);
                        while (index >= 0 && data[index] < uplimit) index--;
                        Stable_timing_List_start1.Add(index);
                    }

                    // More than two crossings are required in each direction, and the first
                    // downward crossing must come before the last upward one; otherwise result
                    // stays false.
                    if (Stable_timing_List_start.Count > 2 && Stable_timing_List_end1.Count > 2 &&
                        Stable_timing_List_end[0] < Stable_timing_List_start1[0]
                        )
                    {
                        int start_avg = Stable_timing_List_end[0];
                        int end_avg = Stable_timing_List_start1[0];

                        // The window runs from the first downward crossing to the last upward
                        // crossing, inclusive. The loop adds onto the existing Mean and then
                        // divides by the window's sample count, and the result becomes the new
                        // centre of the band.
                        for (int index_ii = start_avg; index_ii < end_avg + 1; index_ii++)
                        {
                            Mean += data[index_ii];
                        }
                        Mean /= (end_avg + 1 - start_avg);

                        uplimit = Mean + (Max - Min) * Tolerance;
                        lowlimit = Mean - (Max - Min) * Tolerance;

                        index = 0;
                        Stable_timing_List_start = new List<int>();
                        Stable_timing_List_end = new List<int>();

                        bool find = false;
                        // This scan uses strict comparisons. start is the first index above
                        // uplimit and end is the first later index below lowlimit, so each
                        // start–end pair spans one positive lobe.
                        while (index < data.Count)
                        {
                            find = false;
                            while (index < data.Count && !find)
                            {
                                if (data[index] > uplimit) find = true;
                                else index++;
                            }
                            Stable_timing_List_start.Add(index);

                            find = false;
                            while (index < data.Count && !find)
                            {
                                if (data[index] < lowlimit) find = true;
                                else index++;
                            }
                            Stable_timing_List_end.Add(index);
                        }

                        #region Calculate arc parameters
                        List<double> archParameter = new List<double>();
                        List<int> archXIndex = new List<int>();
                        // The last pair is skipped. For every other lobe, the maximum over
                        // start..end inclusive is its peak value. Its position is the first index
                        // in the lobe that holds that value and is a local extremum, meaning the
                        // product of its differences to both neighbours is not negative.
                        for (int index_Rect = 0; index_Rect < Stable_timing_List_start.Count - 1; index_Rect++)
                        {
                            Double arch_parameter = data.Skip(Stable_timing_List_start[index_Rect]).Take((Stable_timing_List_end[index_Rect] - Stable_timing_List_start[index_Rect] + 1)).Maximum();
                            archParameter.Add(arch_parameter);
                            int i = Stable_timing_List_start[index_Rect];
                            while (i < Stable_timing_List_end[index_Rect] + 1)
                            {
                                if (i > 0 && i < data.Count
                                    &&
                                    data[i] == arch_parameter
                                    &&
                                    (data[i] - data[i - 1]) * (data[i] - data[i + 1]) >= 0
                                    )
                                {
                                    archXIndex.Add(i);
                                    break;
                                }
                                i++;
                            }
                        }
                        #endregion

                        // A cubic (n = 3) is fitted to the peak positions and values, but only
                        // when there are 3 to 49 peaks; fewer or more leaves result false.
                        int n = 3;
                        int loopNum = archParameter.Count;
                        if (loopNum > 2 && loopNum < 50)
                        {
                            double[,] pArr = new double[loopNum, 2];
                            for (int i = 0; i < loopNum; i++)
                            {
                                pArr[i, 0] = archXIndex[i];
                                pArr[i, 1] = archParameter[i];
                            }
                            CustomArithmetic ca = new CustomArithmetic();
                            DenseVector c_3 = ca.CalcCurveFittingCoefficient(pArr, n);
                            double[] square_value = new double[11];
                            // step is the integer tenth of the span between the first and last
                            // peak positions. Example: peaks at samples 100 and 1105 give a step
                            // of 100, so the envelope is sampled at 100, 200, …, 1100.
                            int step = (archXIndex[loopNum - 1] - archXIndex[0]) / 10;
                            for (int i = 0; i < 11; i++)
                            {
                                int X_value = archXIndex[0] + i * step;
                                double value = ca.CalcMultinomialValue(X_value, c_3, n);
                                // Dividing the fitted peak by √2 gives the RMS of a sine with that
                                // amplitude; the square is stored for averaging.
                                square_value[i] = value / Math.Pow(2, 0.5);
                                square_value[i] = square_value[i] * square_value[i];
                            }
                            // Composite Simpson's rule over 10 intervals of width h gives h/3 ×
                            // the weighted sum, and dividing by the span 10h leaves the weighted
                            // sum / 30, which is the mean squared RMS. Example: a constant 100 A
                            // envelope gives 5000 at each point. The weights 1 + 4×5 + 2×4 + 1 =
                            // 30 return 5000, and its square root is 70.71 A.
                            double finalAverage = ((square_value[0] + 4 * (square_value[1] + square_value[3] + square_value[5] + square_value[7] + square_value[9]) + 2 * (square_value[2] + square_value[4] + square_value[6] + square_value[8]) + square_value[10]) / 30);
                            resultValue = Math.Pow(finalAverage, 0.5);
                            result = true;
                        }
                        else result = false;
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
