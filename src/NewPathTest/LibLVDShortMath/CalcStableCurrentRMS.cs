/*
 * Estimates the RMS of a current channel from one stable cycle as its peak-to-peak swing divided
 * by 2√2, the ratio that holds for a sine wave. Calculate splits the channel into high stretches
 * bounded by a band around the mean and takes each stretch's maximum. It accepts the first pair of
 * neighbouring maxima that agree within Tolerance, and takes the trough as the minimum between the
 * starts of those two stretches. The result goes to MathResult in amperes, or "- A" when no pair
 * qualifies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviRix.LVDShortMath
{
    class CalcStableCurrentRMS : LVDShortMathBase
    {
        public CalcStableCurrentRMS()
        {
            Title = "电流有效值";
            MathName = "电流有效值";
            MathResult = "";
            MathComment = "运算指定波形指定数据段的电流有效值，并给出读数结果。";

            // 这里说明一下其他参数的使用事项：
            // VoltCh01Index～VoltCh03Index是三个电压的索引；CurrentCh01Index～CurrentCh03Index是电流索引
            // 所有的索引都是从0开始的，如果为负数，表示不设置该参数；
            // 但是如果xxxYyyIndex=-1表示不设置，但是Zzz设置为Enable的时候，要么程序代码出错，要么界面设置出错
            // 比如电压通道1，电压通道2，电流通道1都要设置，则索引分别====> VoltCh01Index=n，VoltCh02Index=m，CurrentCh01Index=m+1；
            // 如果加上其他参数，则再顺延
            MathUnit = "A";
            AllData = false;
            VoltCh01Index = -1;
            VoltCh02Index = -1;
            VoltCh03Index = -1;
            CurrentCh01Index = 3;
            CurrentCh02Index = -1;
            CurrentCh03Index = -1;
            Tolerance = 0.05;

            VoltCh01IndexEnable = false;  // VoltCh01Index的索引控制，是否能在界面上设定数值
            VoltCh02IndexEnable = false;
            VoltCh03IndexEnable = false;
            CurrentCh01IndexEnable = true;
            CurrentCh02IndexEnable = false;
            CurrentCh03IndexEnable = false;
            ToleranceEnable = true;

            // 如果是增加的参数， 加在以上的后面。
        }

        public override bool Calculate(List<List<double>> datas, List<string> units, double HResolution, double TrigerTime = 0, double Hoffset = 0)
        {
            bool bCaled = false;

            // 统一获取索引变量值
            int ChIndex = GetMathCurrentCh();


            double CurrentRMS = 0;
            try
            {
                // 参数防护，不能为非法值，检查是否计算范围在0～总数。
                if (ChIndex >= 0 && ChIndex < datas.Count)
                {
                    double deltaT = HResolution;  // 横向分辨率，米娅点时间

                    // 获取数据
                    List<double> chData = datas[ChIndex];

                    double average  = MathNet.Numerics.Statistics.Statistics.Mean(chData);
                    double max      = MathNet.Numerics.Statistics.Statistics.Maximum(chData);
                    double min      = MathNet.Numerics.Statistics.Statistics.Minimum(chData);

                    // With max 20, min -20 and Tolerance 0.05, the band is the mean ± 2.
                    double upEdgeV   = average + (max - min) * Tolerance;
                    double downEdgeV = average - (max - min) * Tolerance;

                    int i = 0;


                    List<int> peakValueIdx      = new List<int>();
                    List<int> peakValueDownEdgeStart   = new List<int>();
                    List<int> peakValueDownEdgeEnd     = new List<int>();

                    // 找到关键时间索引值

                    bool bFoundUpEdge = false;
                    bool bFoundDownEdge = false;
                    
                    // Each pass records where a stretch starts (first sample above upEdge), where
                    // it ends (first sample strictly below downEdge) and how many samples lie
                    // between. When the data runs out the pending entries become chData.Count, so
                    // the final pair is either a stretch cut off at the end or an empty marker.
                    while (i < chData.Count)
                    {
                        // 找到上升边缘
                        bFoundUpEdge = false;
                        while (i < chData.Count && !bFoundUpEdge)
                        {
                            if (chData[i] > upEdgeV)
                            {
                                bFoundUpEdge = true;
                            }
                            else 
                                i++;
                        }

                        // 找到信号大于阈值的索引点
                        peakValueDownEdgeStart.Add(i);
                        int count = 0;

                        bFoundDownEdge = false;
                        while (i < chData.Count && !bFoundDownEdge)
                        {
                            if (chData[i] < downEdgeV)
                            {
                                bFoundDownEdge = true;
                            }
                            else
                            {
                                i++;
                                count++;
                            }
                        }

                        peakValueDownEdgeEnd.Add(i);
                        peakValueIdx.Add(count);
                    }

                    // 根据阈值过滤结果
                    var filteredList = new List<double>();

                    // The final start/end pair is excluded. Skip and Take stop at the end of the
                    // list, so an end equal to chData.Count just yields fewer samples. Example:
                    // start 100 and end 150 take the maximum of samples 100 through 150.
                    for (i = 0; i < peakValueDownEdgeStart.Count - 1; i++)
                    {
                        int nStart = peakValueDownEdgeStart[i];
                        int nEnd = peakValueDownEdgeEnd[i];

                        filteredList.Add(chData.Skip(nStart).Take(nEnd - nStart + 1).Max());
                    }

                    // 过滤，差值太大的被丢弃
                    i = 0;
                    bool bFound = false;
                    // Stops at the first accepted pair. If none is accepted, the last rejection
                    // leaves bCaled false, and fewer than two maxima skip the loop with bCaled
                    // still false.
                    while (!bFound && i < filteredList.Count - 1)
                    {
                        // Neighbouring maxima may differ by at most Tolerance times the later one.
                        // Example: 10.0 and 10.3 with 0.05 differ by 0.3 ≤ 0.515 and pass, while
                        // 10.0 and 11.0 differ by 1.0 > 0.55 and fail.
                        if (Math.Abs(filteredList[i + 1] - filteredList[i]) <= filteredList[i + 1] * this.Tolerance)
                        {
                            // 通过比较，找到一组数据
                            double M = filteredList[i];
                            // The minimum runs from the start of stretch i through the start of
                            // stretch i + 1 inclusive, one cycle holding the trough between the
                            // two peaks. Example: M = 14.14 and m = -14.14 give a swing of 28.28,
                            // and 28.28 / 2^1.5 ≈ 10.
                            double m = chData.Skip(peakValueDownEdgeStart[i]).Take(peakValueDownEdgeStart[i + 1] - peakValueDownEdgeStart[i] + 1).Min();

                            // 公式的方式
                            // 通道信号具体数值也不知道，只好计算两个相邻数据之间的数值
                            // 暂时这样修改吧，这样无论正负信号似乎都可以搞定
                            CurrentRMS = Math.Abs(M - m) / Math.Pow(2, 1.5);

                            bFound = true;
                            bCaled = true;
                        }
                        else
                        {
                            bFound = false;
                            bCaled = false;
                        }

                        i++;
                    }


                }
            }
            catch (Exception ex)
            {
                // Any exception inside the try is logged to the console and turned into a failed
                // reading instead of propagating.
                bCaled = false;
                System.Console.WriteLine(ex.Message); // 输出异常
            }


            if (bCaled)
            {
                // MathUnit is A from the constructor, so the channel's entry in units is used only
                // if MathUnit is emptied.
                if (MathUnit != "")
                {
                    MathResult = ConvertValueWithUnit(CurrentRMS, MathUnit);
                }
                else
                {
                    MathResult = ConvertValueWithUnit(CurrentRMS, units[ChIndex]);
                }
            }
            else
            {
                if (MathUnit != "")
                {
                    MathResult = "- " + MathUnit;
                }
                else
                {
                    MathResult = "- " + units[ChIndex];
                }
            }

            return bCaled;
        }
    }
}
